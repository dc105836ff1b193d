using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    [Collection("Game")]
    public class MotionBlurTests
    {
        /// <summary>
        /// A grey stripe at x 600..639 moving 64 pixels a frame to the right: with the last frame
        /// still, the blur reaches 32 pixels back, to the right of the stripe only. A stripe at
        /// x 1000..1039, outside the drawn velocity, and the background (bgColor) stay as drawn.
        /// </summary>
        [Theory]
        [InlineData(typeof(MotionBlur))]
        [InlineData(typeof(MotionBlur_DepthofField))]
        public void MotionBlurSmearsAlongTheVelocityDrawnInPassOne(Type type)
        {
            MotionBlur motionBlur = (MotionBlur)Activator.CreateInstance(type);
            RenderTarget2D target = new RenderTarget2D(Scene.Device, 1280, 720);
            Color background = BraveFen.bgColor;
            BraveFen.bgColor = new Color(0, 0, 60);
            try
            {
                motionBlur.Begin();
                motionBlur.ChangePass(0);
                Scene.Rect(new Rectangle(600, 0, 40, 720), Scene.Grey);
                Scene.Rect(new Rectangle(1000, 0, 40, 720), Scene.Grey);
                motionBlur.ChangePass(1);
                Scene.Rect(new Rectangle(0, 0, 150, 256), Scene.Rightward);
                motionBlur.End(target);
            }
            finally
            {
                BraveFen.bgColor = background;
            }
            Color[] pixels = Scene.Pixels(target);

            Assert.InRange(Scene.At(pixels, 650), 70, 80);
            Assert.Equal(0, Scene.At(pixels, 597));
            Assert.Equal(0, Scene.At(pixels, 680));
            Assert.Equal(0, Scene.At(pixels, 970));
            Assert.Equal(150, Scene.At(pixels, 1020));
            Assert.Equal(new Color(0, 0, 60), pixels[100 * 1280 + 100]);
            Assert.ThrowsAny<ArgumentException>(() => motionBlur.ChangePass(2));
            // The depth-of-field taps lie symmetrically about the centre.
            Vector2[] taps = (motionBlur as MotionBlur_DepthofField)?.TwelveKernel ?? new Vector2[0];
            Assert.True(taps.Aggregate(Vector2.Zero, (sum, tap) => sum + tap).Length() < 1e-6f);
        }
    }
}
