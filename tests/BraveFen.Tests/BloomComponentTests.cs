/*
 * Exercises the BloomComponent family by drawing test scenes between Begin and End and reading
 * back a 1280 x 720 result, mostly along row 360. Scene holds the shared helpers. Rect draws
 * opaque rectangles with the game's SpriteBatch into whatever target is bound. Filled makes and
 * binds a target that later Rect calls draw into, and Pixels unbinds, reads and disposes a target.
 * The tests cover bloom, ShowBuffer, preset lookup, blur weights, depth of field by alpha or by a
 * caller's texture, FXAA, motion blur, and Dispose of an instance whose constructor never ran.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// Draws test scenes with the game's SpriteBatch and reads back what the components give.
    /// </summary>
    internal static class Scene
    {
        public const int Width = 1280;
        public static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
        // Below the 0.7 threshold of "Avatar Running", so no bloom is added to it.
        public static readonly Color Grey = new Color(150, 150, 150, 255);
        // RG = 0.5 + velocity * 5, A = 1: 0.05 (64 pixels) a frame to the right.
        public static readonly Color Rightward = new Color(191, 128, 0, 255);

        /// <summary>
        /// Made on the first read of White and reused by every later draw.
        /// </summary>
        private static Texture2D white;

        public static GraphicsDevice Device
        {
            get { return BraveFen.game.GraphicsDevice; }
        }

        public static Texture2D White
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(Device, 1, 1);
                    white.SetData(new[] { Color.White });
                }
                return white;
            }
        }

        public static void Rect(Rectangle rectangle, Color color)
        {
            // BlendState.Opaque writes the colour, alpha included, over what is already there. So
            // Color.Transparent and the alpha-0 grey really set alpha to 0 in the target; under
            // alpha blending they would leave it unchanged.
            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            BraveFen.spriteBatch.Draw(White, rectangle, color);
            BraveFen.spriteBatch.End();
        }

        public static RenderTarget2D Filled(int width, int height, Color color)
        {
            RenderTarget2D target = new RenderTarget2D(Device, width, height);
            // The target stays bound on return, so Rect calls that follow draw into it, as the
            // deferred tests rely on.
            Device.SetRenderTarget(target);
            Device.Clear(color);
            return target;
        }

        /// <summary>
        /// Reads the target's pixels and disposes it.
        /// </summary>
        public static Color[] Pixels(RenderTarget2D target)
        {
            // Unbinding first lets GetData read the target, which cannot be read while bound.
            Device.SetRenderTarget(null);
            Color[] pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            target.Dispose();
            return pixels;
        }

        /// <summary>
        /// Red of the pixel at x on row 360.
        /// </summary>
        public static int At(Color[] pixels, int x)
        {
            // Row 360 crosses the middle of a 720-high image. The index is row × Width + x, so
            // Width must match the 1280-wide targets these tests read.
            return pixels[360 * Width + x].R;
        }
    }

    [Collection("Game")]
    public class BloomComponentTests
    {
        private class BlurWeights : BloomComponent
        {
            public BlurWeights() : base("Default") { }

            public float[] Weights()
            {
                // This sets up a horizontal blur, with dx = 1/640 and dy = 0. The call fills
                // sampleWeights, so it must run before the weights are read.
                SetBlurEffectParameters(1.0f / 640, 0);
                return sampleWeights;
            }
        }

        private static Color[] Frame(BloomComponent bloom, Action scene)
        {
            RenderTarget2D target = new RenderTarget2D(Scene.Device, 1280, 720);
            // The scene draws between Begin and End, and End writes the processed frame into
            // target, which Scene.Pixels disposes after reading.
            bloom.Begin(Scene.Frame);
            scene();
            bloom.End(target);
            return Scene.Pixels(target);
        }

        [Fact]
        public void BloomBrightensAroundABrightSpotAndLeavesADarkSceneDark()
        {
            BloomComponent bloom = new BloomComponent("Default");
            // White is above the threshold of 0.25, the grey (about 0.2) below it.
            Color[] pixels = Frame(bloom, () =>
            {
                Scene.Rect(new Rectangle(200, 300, 80, 120), Color.White);
                Scene.Rect(new Rectangle(900, 300, 80, 120), new Color(50, 50, 50));
            });
            // Row 360 crosses both rectangles. x=240 is inside the white one (x 200..279) and
            // x=290 lies ten pixels past it, where only glow reaches. x=940 is inside the dark
            // one, which keeps its 50, and x=990 is past it with no glow; (640,100) is far from
            // both.
            Assert.True(Scene.At(pixels, 240) > 240);
            Assert.True(Scene.At(pixels, 290) > 20);
            Assert.InRange(Scene.At(pixels, 940), 48, 52);
            Assert.Equal(0, Scene.At(pixels, 990));
            Assert.Equal(0, pixels[100 * 1280 + 640].R);

            // The same component renders a second frame. A flat 40-grey scene, below the
            // threshold, must come out flat and unchanged.
            pixels = Frame(bloom, () => Scene.Rect(new Rectangle(0, 0, 1280, 720), new Color(40, 40, 40)));
            Assert.InRange(pixels.Min(pixel => pixel.R), 38, 42);
            Assert.InRange(pixels.Max(pixel => pixel.R), 38, 42);
            bloom.Dispose();
        }

        [Fact]
        public void ShowBufferBelowFinalResultGivesTheSceneUnbloomed()
        {
            BloomComponent bloom = new BloomComponent("Default");
            bloom.ShowBuffer = BloomComponent.IntermediateBuffer.BlurredBothWays;
            Color[] pixels = Frame(bloom, () => Scene.Rect(new Rectangle(200, 300, 80, 120), Color.White));
            // Full white inside the rectangle, yet 0 at x=290 where the final result had glow
            // above 20.
            Assert.Equal(255, Scene.At(pixels, 240));
            Assert.Equal(0, Scene.At(pixels, 290));
            bloom.Dispose();
        }

        [Fact]
        public void ChangeSettingPicksThePresetByNameOrIndexAndRejectsAnUnknownName()
        {
            // Preset 0 by index is "Avatar Dairansen". The name "Desaturated" is found at index 5,
            // and index 9 gives "WeakSoft".
            BloomComponent bloom = new BloomComponent(0);
            Assert.Equal("Avatar Dairansen", bloom.settings.Name);
            bloom.ChangeSetting("Desaturated");
            Assert.Equal(BloomComponent.BloomSettings.PresetSettings[5], bloom.settings);
            bloom.ChangeSetting(9);
            Assert.Equal("WeakSoft", bloom.settings.Name);

            // An unknown name throws IndexOutOfRangeException and leaves the previous setting in
            // place; the constructor throws the same way.
            Assert.Throws<IndexOutOfRangeException>(() => bloom.ChangeSetting("Glow"));
            Assert.Equal("WeakSoft", bloom.settings.Name);
            Assert.Throws<IndexOutOfRangeException>(() => new BloomComponent("Glow"));
            bloom.Dispose();
        }

        [Fact]
        public void BlurWeightsSumToOneAndFallOffSymmetrically()
        {
            BlurWeights bloom = new BlurWeights();
            float[] weights = bloom.Weights();
            float sum = 0;
            foreach (float weight in weights)
            {
                sum += weight;
            }
            Assert.Equal(1, sum, 5);
            // There are 15 taps: index 0 is the centre, then pairs (1,2), (3,4) and so on with
            // equal weights. Each pair is lighter than the one before it, and pair 1 is compared
            // with the centre through Math.Max.
            Assert.Equal(15, weights.Length);
            for (int i = 1; i < weights.Length; i += 2)
            {
                Assert.Equal(weights[i], weights[i + 1]);
                Assert.True(weights[i] < weights[Math.Max(i - 2, 0)]);
            }
            bloom.Dispose();
        }

        /// <summary>
        /// A grey stripe (x 900..939) sits in an area of alpha 0, which the depth of field blurs;
        /// another (x 300..339) in alpha 1, which stays sharp. (tapX, tapY) is TwelveKernel[0] in
        /// pixels at blurConst 16; the taps lie symmetrically about the centre.
        /// </summary>
        [Theory]
        [InlineData(typeof(BloomComponent_DepthOfField), 16, 0)]
        [InlineData(typeof(BloomComponent_LowDepthOfField), 16, 16)]
        [InlineData(typeof(BloomComponent_DepthOfField_MotionBlur), 16, 16)]
        public void DepthOfFieldBlursWhereAlphaIsLowOverItsKernel(Type type, float tapX, float tapY)
        {
            // Created by reflection with the preset name as the only constructor argument, so one
            // theory covers all three classes.
            BloomComponent bloom = (BloomComponent)Activator.CreateInstance(type, "Avatar Running");
            Action scene = () =>
            {
                Scene.Rect(new Rectangle(300, 200, 40, 320), Scene.Grey);
                // Transparent writes 0 to colour and alpha over x 700..1279, so the grey stripe
                // drawn next keeps alpha 0 there.
                Scene.Rect(new Rectangle(700, 0, 580, 720), Color.Transparent);
                Scene.Rect(new Rectangle(900, 200, 40, 320), new Color(150, 150, 150, 0));
            };
            Color[] pixels = Frame(bloom, scene);
            // At default settings, x=320 stays 150 (sharp, with no bloom) and x=341, just past the
            // sharp stripe, stays 0. x=941, just past the alpha-0 stripe, gets blur, but x=950 is
            // still beyond its reach.
            Assert.Equal(150, Scene.At(pixels, 320));
            Assert.Equal(0, Scene.At(pixels, 341));
            Assert.True(Scene.At(pixels, 941) > 10);
            Assert.Equal(0, Scene.At(pixels, 950));

            // The kernel's reach, in pixels of the 1280x720 target, grows with blurConst.
            dynamic kernel = bloom;
            // dynamic binds SetDepthOfField and TwelveKernel on the runtime type; the first
            // argument is the blurConst of 16.
            kernel.SetDepthOfField(16.0f, 300.0f, 0.01f);
            // Taps are in texture coordinates, so multiplying by 1280 and 720 gives pixels: (16,0)
            // for the plain class and (16,16) for the other two.
            Assert.Equal(tapX, kernel.TwelveKernel[0].X * 1280, 3);
            Assert.Equal(tapY, kernel.TwelveKernel[0].Y * 720, 3);
            Vector2[] taps = kernel.TwelveKernel;
            Assert.True(taps.Aggregate(Vector2.Zero, (sum, tap) => sum + tap).Length() < 1e-6f);
            pixels = Frame(bloom, scene);
            // With blurConst 16 the blur now reaches x=950, ten pixels past the stripe, while
            // x=341 beside the sharp stripe stays 0.
            Assert.True(Scene.At(pixels, 950) > 10);
            Assert.Equal(0, Scene.At(pixels, 341));
            bloom.Dispose();
        }

        [Fact]
        public void FxaaSmoothsAHardEdge()
        {
            BloomComponent bloom = new BloomComponent_LowDepthOfField_FXAA("Avatar Running");
            Color[] pixels = Frame(bloom, () =>
            {
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                // The 1×1 white texture is scaled to 400 × 300 about its centre (origin 0.5) and
                // turned 0.3 radians around (640,360), so its edges cross the pixel grid at a
                // slant.
                BraveFen.spriteBatch.Draw(Scene.White, new Vector2(640, 360), null, Scene.Grey, 0.3f,
                                          new Vector2(0.5f), new Vector2(400, 300), SpriteEffects.None, 0);
                BraveFen.spriteBatch.End();
            });
            // The scene holds only 0 and 150; the edge gets the values between.
            int between = 0;
            foreach (Color pixel in pixels)
            {
                // Counts pixels strictly between dark and the grey's 150, keeping a margin of 10
                // at each end for rounding.
                between += pixel.R > 10 && pixel.R < 140 ? 1 : 0;
            }
            Assert.True(between > 500, between.ToString());
            // The rectangle's centre and a far-off pixel are left untouched.
            Assert.Equal(150, Scene.At(pixels, 640));
            Assert.Equal(0, Scene.At(pixels, 100));
            bloom.Dispose();
        }

        /// <summary>
        /// A grey stripe at x 600..639 with a velocity of 64 pixels a frame to the right, drawn
        /// only in the first frame: the blur follows the mean of this frame's and last frame's
        /// velocity (32 pixels in the first two frames), then stops.
        /// </summary>
        [Theory]
        [InlineData(typeof(BloomComponent_MotionBlur))]
        [InlineData(typeof(BloomComponent_DepthOfField_MotionBlur))]
        public void MotionBlurFollowsTheVelocityOfThisAndTheLastFrame(Type type)
        {
            BloomComponent bloom = (BloomComponent)Activator.CreateInstance(type, "Avatar Running");
            int[] right = new int[3];
            // Three frames run on one component, so the velocity of each frame is still held when
            // the next one runs.
            for (int frame = 0; frame < 3; frame++)
            {
                Color[] pixels = Frame(bloom, () =>
                {
                    Scene.Rect(new Rectangle(600, 0, 40, 720), Scene.Grey);
                    ((dynamic)bloom).ChangePass(1);
                    // The lambda runs inside Frame during this same iteration, so frame holds its
                    // current value. Only frame 0 writes Rightward, after ChangePass(1) has moved
                    // drawing to the velocity pass.
                    if (frame == 0)
                    {
                        Scene.Rect(new Rectangle(0, 0, 256, 256), Scene.Rightward);
                    }
                });
                // x=650 is ten pixels past the stripe's right edge at 639, inside a 32-pixel
                // streak. x=590 on the left side and x=700, 61 pixels past the edge, must stay 0.
                right[frame] = Scene.At(pixels, 650);
                Assert.Equal(0, Scene.At(pixels, 590));
                Assert.Equal(0, Scene.At(pixels, 700));
            }
            // Frame 0 averages 64 with no earlier velocity, and frame 1 averages 0 with frame 0's
            // 64, both giving 32. Frame 2 has zero in both.
            Assert.True(right[0] > 40 && right[1] > 40, right[0] + " " + right[1]);
            Assert.Equal(0, right[2]);

            // Pass numbers 2 and -1 are refused with an ArgumentException or a subclass of it.
            Assert.ThrowsAny<ArgumentException>(() => { ((dynamic)bloom).ChangePass(2); });
            Assert.ThrowsAny<ArgumentException>(() => { ((dynamic)bloom).ChangePass(-1); });
            bloom.Dispose();
        }

        /// <summary>
        /// An unknown setting name throws from the constructor; the finalizer of the half-built
        /// object still runs Dispose, which must not throw there.
        /// </summary>
        [Theory]
        [InlineData(typeof(BloomComponent_MotionBlur))]
        [InlineData(typeof(BloomComponent_DepthOfField_MotionBlur))]
        public void DisposeOfAHalfBuiltMotionBlurThrowsNothing(Type type)
        {
            // GetUninitializedObject allocates without running any constructor, leaving every
            // field at its default.
            BloomComponent bloom = (BloomComponent)RuntimeHelpers.GetUninitializedObject(type);
            // Stops the finalizer from running Dispose again later on the finalizer thread,
            // outside this test.
            GC.SuppressFinalize(bloom);
            bloom.Dispose();
        }

        [Fact]
        public void DeferredDepthOfFieldBlursWhereTheCallersDofTextureSays()
        {
            // Filled leaves dof bound, so the red rectangle goes into dof: x 700..1279 is red and
            // the rest transparent.
            RenderTarget2D dof = Scene.Filled(1280, 720, Color.Transparent);
            Scene.Rect(new Rectangle(700, 0, 580, 720), Color.Red);
            // Both grey stripes have alpha 255 here, so any blur has to come from the dof texture
            // given to the constructor.
            BloomComponent bloom = new BloomComponent_DS_DepthOfField("Avatar Running", dof);
            Color[] pixels = Frame(bloom, () =>
            {
                Scene.Rect(new Rectangle(300, 200, 40, 320), Scene.Grey);
                Scene.Rect(new Rectangle(900, 200, 40, 320), Scene.Grey);
            });
            // x=341 beside the left stripe stays 0, while x=941 beside the right stripe, in dof's
            // red area, gets blur.
            Assert.Equal(0, Scene.At(pixels, 341));
            Assert.True(Scene.At(pixels, 941) > 10);
            bloom.Dispose();
            dof.Dispose();
        }

        [Fact]
        public void DeferredMotionBlurFollowsTheCallersVelocityTextures()
        {
            RenderTarget2D dof = Scene.Filled(1280, 720, Color.Transparent);
            // Zero velocity this frame and Rightward last frame, as in frame 1 of the non-deferred
            // test, so the mean gives a 32-pixel streak.
            RenderTarget2D current = Scene.Filled(256, 256, new Color(0, 0, 0, 0));
            RenderTarget2D last = Scene.Filled(256, 256, Scene.Rightward);
            BloomComponent_DS_DepthOfField_MotionBlur bloom = new BloomComponent_DS_DepthOfField_MotionBlur("Avatar Running", dof);
            bloom.Begin(Scene.Frame);
            Scene.Rect(new Rectangle(600, 0, 40, 720), Scene.Grey);
            // This End draws to the back buffer.
            bloom.End(current, last);
            // No target stays bound while GetBackBufferData reads the back buffer.
            Scene.Device.SetRenderTarget(null);
            Color[] pixels = new Color[1280 * 720];
            Scene.Device.GetBackBufferData(pixels);
            Assert.True(Scene.At(pixels, 650) > 40);
            Assert.Equal(0, Scene.At(pixels, 590));
            Assert.Equal(0, Scene.At(pixels, 700));
            bloom.Dispose();
            dof.Dispose();
            current.Dispose();
            last.Dispose();
        }
    }
}
