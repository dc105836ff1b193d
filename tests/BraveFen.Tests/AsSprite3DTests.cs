using Microsoft.Xna.Framework;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// Sprites built from a texture asset or from a width and height, drawn into a render target.
    /// </summary>
    [Collection("Game")]
    public class AsSprite3DTests
    {
        [Fact]
        public void DrawRendersTheQuadAtPos()
        {
            AsSprite3D sprite = new AsSprite3D(100, 20);
            sprite.pos = new Vector3(100, 50, 0);

            RenderCapture capture = new RenderCapture(camera => sprite.Draw(camera));

            // Centre (420, 130), 100 by 20 pixels.
            Assert.Equal(new Rectangle(370, 120, 100, 20), capture.LitBounds());
            Assert.Equal(Color.White, capture.At(420, 130));
        }

        [Fact]
        public void SpriteFromTextureAssetTakesTheTextureSize()
        {
            AsSprite3D sprite = new AsSprite3D("Texture/Sprite");
            sprite.pos = new Vector3(-100, 0, 0);

            RenderCapture capture = new RenderCapture(camera => sprite.Draw(camera));

            // The placeholder is 64 by 64 and white, centred on (220, 180).
            Assert.Equal(new Rectangle(188, 148, 64, 64), capture.LitBounds());
            Assert.Equal(Color.White, capture.At(220, 180));
        }

        [Fact]
        public void DrawScalesThenRotatesAroundTheCentreWithAlpha()
        {
            AsSprite3D sprite = new AsSprite3D(100, 20);
            sprite.pos = new Vector3(100, 50, 0);
            sprite.scale = new Vector3(2, 1, 1);
            sprite.rot = new Vector3(0, 0, MathHelper.PiOver2);
            sprite.alpha = 0.5f;

            RenderCapture capture = new RenderCapture(camera => sprite.Draw(camera));

            // Stretched to 200 by 20, then stood upright about its own centre.
            Rectangle bounds = capture.LitBounds();
            Assert.InRange(bounds.X, 409, 411);
            Assert.InRange(bounds.Width, 19, 21);
            Assert.InRange(bounds.Y, 29, 31);
            Assert.InRange(bounds.Height, 199, 201);
            Assert.InRange(capture.At(420, 130).R, 126, 129);
        }
    }
}
