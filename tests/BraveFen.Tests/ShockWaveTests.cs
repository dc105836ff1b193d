using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    [Collection("Game")]
    public class ShockWaveTests
    {
        private static Texture2D ramp;

        /// <summary>
        /// A grey ramp, one level a pixel: x - 600 between x 600 and 750, 0 left of it and 150
        /// right of it. Where the scene is moved, a pixel's level less its x tells by how much.
        /// </summary>
        private static void Ramp()
        {
            if (ramp == null)
            {
                Color[] data = new Color[1280];
                for (int x = 0; x < 1280; x++)
                {
                    int level = Math.Clamp(x - 600, 0, 150);
                    data[x] = new Color(level, level, level);
                }
                ramp = new Texture2D(Scene.Device, 1280, 1);
                ramp.SetData(data);
            }
            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            BraveFen.spriteBatch.Draw(ramp, new Rectangle(0, 0, 1280, 720), Color.White);
            BraveFen.spriteBatch.End();
        }

        private static Color[] Frame(dynamic bloom, double seconds)
        {
            RenderTarget2D target = new RenderTarget2D(Scene.Device, 1280, 720);
            bloom.Begin(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
            Ramp();
            bloom.End(target);
            return Scene.Pixels(target);
        }

        /// <summary>
        /// A wave dropped at the centre (radius 300, speed 500 pixels a second) has spread to 100
        /// pixels after 0.2 seconds. On its ring, 75 to 100 pixels out, the scene is tinted, pushed
        /// outward on the outer half and pulled back on the inner half; elsewhere it is unchanged.
        /// Once the wave has reached its radius the scene comes out as drawn.
        /// </summary>
        [Theory]
        [InlineData(typeof(BloomComponent_ShockWave))]
        [InlineData(typeof(BloomComponent_LowDepthOfField_ShockWave))]
        public void ShockWaveMovesTheSceneOnItsRingUntilItRunsOut(Type type)
        {
            dynamic bloom = Activator.CreateInstance(type, "Avatar Running");
            bloom.SetShockWave(new Vector3(0, 0, 0.5f), 0.5f, 500.0f);
            Color[] still = Frame(bloom, 0.2);
            bloom.DropShockWave(ShockWave.Type.Expand, new Vector2(640, 360), 0.05f, 300.0f);
            Color[] wave = Frame(bloom, 0.2);

            int outward = 0, back = 0, tinted = 0;
            for (int x = 0; x < 1280; x++)
            {
                int distance = Math.Abs(x - 640);
                Color expected = still[360 * 1280 + x], actual = wave[360 * 1280 + x];
                if (distance < 73 || distance > 102)
                {
                    Assert.Equal(expected, actual);
                    continue;
                }
                int moved = actual.R - expected.R;
                outward = distance > 88 && x > 640 ? Math.Min(outward, moved) : outward;
                back = distance < 87 && x > 640 ? Math.Max(back, moved) : back;
                tinted += actual.B > actual.R ? 1 : 0;
            }
            Assert.True(outward < -8 && back > 3, "outward " + outward + " back " + back);
            Assert.True(tinted > 20, "tinted " + tinted);

            Frame(bloom, 1.0);
            Assert.Equal(still, Frame(bloom, 0.2));
            bloom.Dispose();
        }
    }
}
