using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// The compiled effects load and draw: a pixel-shader-only chain through BloomComponent and
    /// the full-screen quad of MotionBlur.
    /// </summary>
    [Collection("Game")]
    public class EffectTests
    {
        private static GraphicsDevice Device
        {
            get { return BraveFen.game.GraphicsDevice; }
        }

        private static void DrawRectangle(Rectangle rectangle, Color color)
        {
            Texture2D white = new Texture2D(Device, 1, 1);
            white.SetData(new[] { Color.White });
            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            BraveFen.spriteBatch.Draw(white, rectangle, color);
            BraveFen.spriteBatch.End();
        }

        private static Color[] Pixels(RenderTarget2D target)
        {
            Device.SetRenderTarget(null);
            Color[] pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void BloomSpreadsOnlyWhatIsBrighterThanTheThreshold()
        {
            BloomComponent bloom = new BloomComponent("Default");
            RenderTarget2D target = new RenderTarget2D(Device, 1280, 720);

            bloom.Begin(new GameTime());
            // White is above the threshold of 0.25, the grey (about 0.2) below it.
            DrawRectangle(new Rectangle(200, 300, 80, 120), Color.White);
            DrawRectangle(new Rectangle(900, 300, 80, 120), new Color(50, 50, 50));
            bloom.End(target);
            Color[] pixels = Pixels(target);

            Assert.True(pixels[360 * 1280 + 240].R > 240);
            Assert.True(pixels[360 * 1280 + 290].R > 20);
            Assert.InRange(pixels[360 * 1280 + 940].R, 48, 52);
            Assert.Equal(0, pixels[360 * 1280 + 990].R);
            Assert.Equal(0, pixels[100 * 1280 + 640].R);
            target.Dispose();
            bloom.Dispose();
        }

        [Fact]
        public void MotionBlurWithoutVelocityGivesTheScene()
        {
            MotionBlur motionBlur = new MotionBlur();
            RenderTarget2D target = new RenderTarget2D(Device, 1280, 720);

            motionBlur.Begin();
            motionBlur.ChangePass(0);
            DrawRectangle(new Rectangle(100, 100, 200, 100), new Color(200, 100, 50));
            motionBlur.End(target);
            Color[] pixels = Pixels(target);

            Assert.Equal(new Color(200, 100, 50), pixels[150 * 1280 + 200]);
            Assert.Equal(0, pixels[150 * 1280 + 400].R);
            Assert.Equal(0, pixels[570 * 1280 + 200].R);
            target.Dispose();
        }
    }
}
