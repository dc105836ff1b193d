/*
 * Each test builds a fresh particle system from the shipped content settings, drives it with the
 * helpers below, and checks either the slot bookkeeping or the pixels rendered through one shared
 * camera. Add hides the laser and trajectory AddParticle overloads behind one call; its result is
 * the slot taken, or -1 when the ring refuses. Step advances time only through elapsed time. Draw
 * is the call the tests count while waiting for retired slots to come free. Render and PixelAt use
 * the same camera object that Draw passes to the system, so a projected world point lands on the
 * pixel the system drew.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// The laser and trajectory particle systems, loaded from the shipped settings: the ring of
    /// particle slots, retiring and freeing, clearing, the laser's beam front, and drawing.
    /// </summary>
    [Collection("Game")]
    public class ParticleSystemTests
    {
        private static readonly AsCamera camera = new AsCamera();

        /// <summary>
        /// Only the exact laser settings name selects the laser system; every other name builds a
        /// trajectory system.
        /// </summary>
        private static ParticleSystemBase Create(string settingsName)
        {
            if (settingsName == "Particles/Laser")
            {
                return new ParticleSystemLaser(settingsName);
            }
            return new ParticleSystemTrajectory(settingsName);
        }

        /// <summary>
        /// Both overloads get zero velocity and a +X direction. The trajectory also gets +Z as its
        /// ribbon plane normal, which the ribbon test shows faces the camera. A connectIndex of -1
        /// starts a new chain.
        /// </summary>
        private static int Add(ParticleSystemBase system, Vector3 position, float scale, int connectIndex)
        {
            ParticleSystemLaser laser = system as ParticleSystemLaser;
            if (laser != null)
            {
                return laser.AddParticle(position, Vector3.Zero, Vector3.UnitX, scale, connectIndex);
            }
            return ((ParticleSystemTrajectory)system).AddParticle(position, Vector3.Zero, Vector3.UnitX, Vector3.UnitZ, scale, connectIndex);
        }

        /// <summary>
        /// Reads the capacity from the same content asset the system is built from, so the tests
        /// follow the shipped numbers rather than fixed ones.
        /// </summary>
        private static int MaxParticles(string settingsName)
        {
            return BraveFen.game.Content.Load<ParticleSettings>(settingsName).MaxParticles;
        }

        private static float Duration(string settingsName)
        {
            return (float)BraveFen.game.Content.Load<ParticleSettings>(settingsName).Duration.TotalSeconds;
        }

        /// <summary>
        /// Total time stays zero and only the elapsed time carries the step, so Step(system, 0f)
        /// runs an update in which no particle ages.
        /// </summary>
        private static void Step(ParticleSystemBase system, float seconds)
        {
            system.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        /// <summary>
        /// A default GameTime has zero times, so any effect a Draw has on freeing slots in these
        /// tests comes from the call itself, not from time passing.
        /// </summary>
        private static void Draw(ParticleSystemBase system)
        {
            system.Draw(new GameTime(), camera);
        }

        /// <summary>
        /// Allows three levels either way. The byte operands widen to int, so the range does not
        /// wrap near 0 or 255.
        /// </summary>
        private static void AssertNear(byte expected, byte actual)
        {
            Assert.InRange((int)actual, expected - 3, expected + 3);
        }

        private static void Fill(ParticleSystemBase system, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Assert.NotEqual(-1, Add(system, Vector3.Zero, 1f, -1));
            }
        }

        [Theory]
        [InlineData("Particles/Laser")]
        [InlineData("Particles/Trajectory")]
        public void FullRingRefusesUntilRetiredSlotsFreeThreeDrawsLater(string settingsName)
        {
            ParticleSystemBase system = Create(settingsName);
            float duration = Duration(settingsName);
            // The ring accepts MaxParticles - 1 particles: the next add is refused.
            Fill(system, MaxParticles(settingsName) - 1);
            Assert.Equal(-1, Add(system, Vector3.Zero, 1f, -1));
            Draw(system);

            // Half the lifetime in, the particles are still live. Another 0.6 takes them to 1.1
            // lifetimes, so every one has retired.
            Step(system, duration * 0.5f);
            Assert.True(system.IsActiveParticle());
            Step(system, duration * 0.6f);
            Assert.False(system.IsActiveParticle());

            // Retired is not free: after one and after two further Draw-then-Update rounds with no
            // time passing, the ring still refuses. The delay is counted in draws, not seconds.
            for (int i = 0; i < 2; i++)
            {
                Draw(system);
                Step(system, 0f);
                Assert.Equal(-1, Add(system, Vector3.Zero, 1f, -1));
            }
            // The third round frees the slots, and the ring takes its full MaxParticles - 1 again.
            Draw(system);
            Step(system, 0f);
            Fill(system, MaxParticles(settingsName) - 1);
        }

        /// <summary>
        /// Adds one segment a frame at 60 frames a second, updating and drawing each frame, and
        /// returns how many were taken.
        /// </summary>
        private static int Stream(ParticleSystemBase system, int frames)
        {
            int taken = 0;
            for (int i = 0; i < frames; i++)
            {
                // A refused add is skipped, not retried, so only accepted adds are counted.
                if (Add(system, Vector3.Zero, 1f, -1) != -1)
                {
                    taken++;
                }
                // One sixtieth of a second per frame, so 120 frames are two seconds of simulated
                // time.
                Step(system, 1f / 60f);
                Draw(system);
            }
            return taken;
        }

        [Theory]
        [InlineData("Particles/Laser")]
        [InlineData("Particles/Trajectory")]
        public void ClearParticleInARunningStreamDropsItAndFreesEverySlot(string settingsName)
        {
            // Two seconds in, some particles are active and some are retired, waiting their delay.
            ParticleSystemBase system = Create(settingsName);
            Stream(system, 120);
            // Clearing drops the live particles at once, with no draw in between.
            system.ClearParticle();
            Assert.False(system.IsActiveParticle());
            // After the clear, every one of 600 frames, ten seconds of streaming, gets its
            // segment.
            Assert.Equal(600, Stream(system, 600));

            // A second clear, then the same three Draw-then-Update rounds as for retired slots,
            // frees every slot: the ring again takes exactly MaxParticles - 1 and refuses the
            // next.
            system.ClearParticle();
            for (int i = 0; i < 3; i++)
            {
                Draw(system);
                Step(system, 0f);
            }
            Fill(system, MaxParticles(settingsName) - 1);
            Assert.Equal(-1, Add(system, Vector3.Zero, 1f, -1));
        }

        /// <summary>
        /// Draws the system into a cleared render target and returns the pixels.
        /// </summary>
        private static Color[] Render(ParticleSystemBase system, RenderTarget2D target)
        {
            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            Draw(system);
            // Unbinds the target so its contents can be read back with GetData.
            device.SetRenderTarget(null);
            Color[] pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return pixels;
        }

        private static Color PixelAt(Color[] pixels, RenderTarget2D target, Vector3 world)
        {
            // The viewport matches the target size. With the same camera matrices Draw uses and an
            // identity world, it maps a world point to its screen pixel. X and Y are truncated and
            // not range-checked, so the point must project inside the target.
            Viewport viewport = new Viewport(0, 0, target.Width, target.Height);
            Vector3 screen = viewport.Project(world, camera.ProjectionMatrix(), camera.ViewMatrix(), Matrix.Identity);
            return pixels[(int)screen.Y * target.Width + (int)screen.X];
        }

        [Fact]
        public void TrajectoryDrawsOnlySegmentsJoinedToLiveParticles()
        {
            using (RenderTarget2D target = new RenderTarget2D(BraveFen.game.GraphicsDevice, 320, 180, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                // A start piece is flat; only a segment joined to a live particle has height. Slot 5
                // is not live yet, so the second particle is another flat start.
                ParticleSystemBase system = Create("Particles/Trajectory");
                Add(system, new Vector3(-50, 0, 0), 10f, -1);
                Add(system, Vector3.Zero, 10f, 5);
                // Every pixel must stay black, so neither flat start piece draws anything.
                Assert.DoesNotContain(Render(system, target), p => p != Color.Black);

                // This time the second particle joins the slot actually returned for its start, so
                // the segment between them has height and covers the start position.
                int start = Add(system, new Vector3(-50, 0, 0), 10f, -1);
                Add(system, Vector3.Zero, 10f, start);
                Color[] pixels = Render(system, target);
                Assert.NotEqual(Color.Black, PixelAt(pixels, target, new Vector3(-50, 0, 0)));
            }
        }

        [Fact]
        public void TrajectoryRibbonLiesInItsPlane()
        {
            using (RenderTarget2D target = new RenderTarget2D(BraveFen.game.GraphicsDevice, 320, 180, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                // The camera looks down the Z axis: a ribbon in the XY plane faces it, one in the
                // XZ plane is edge-on.
                foreach (Vector3 planeNormal in new[] { Vector3.UnitZ, Vector3.UnitY })
                {
                    ParticleSystemTrajectory system = new ParticleSystemTrajectory("Particles/Trajectory");
                    int start = system.AddParticle(new Vector3(-50, 0, 0), Vector3.Zero, Vector3.UnitX, planeNormal, 10f, -1);
                    system.AddParticle(Vector3.Zero, Vector3.Zero, Vector3.UnitX, planeNormal, 10f, start);
                    Color[] pixels = Render(system, target);
                    // Only the UnitZ pass may light any pixel; the UnitY ribbon, seen edge-on,
                    // leaves the target black.
                    Assert.Equal(planeNormal == Vector3.UnitZ, pixels.Any(p => p != Color.Black));
                }
            }
        }

        [Fact]
        public void LaserFrontFollowsTheNewestSegment()
        {
            using (RenderTarget2D target = new RenderTarget2D(BraveFen.game.GraphicsDevice, 320, 180, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                // The front segment is drawn in MaxColor, the others in MinColor; the two differ
                // in red in the shipped settings.
                ParticleSettings settings = BraveFen.game.Content.Load<ParticleSettings>("Particles/Laser");
                ParticleSystemBase system = Create("Particles/Laser");
                Vector3 second = new Vector3(-200, 0, 0);
                Vector3 third = new Vector3(200, 0, 0);
                // Sample points inside each segment's quad, which spans -0.5 to 0.25 of its size
                // along the beam.
                Vector3 inside = new Vector3(-30, 0, 0);
                // Each Add returns the slot that the next particle joins, building a three-segment
                // beam from -400 to 200 along X.
                int index = Add(system, new Vector3(-400, 0, 0), 5f, -1);
                index = Add(system, second, 5f, index);
                index = Add(system, third, 5f, index);

                Color[] pixels = Render(system, target);
                // Sampled 30 units behind each particle along the beam, inside its own quad: the
                // older segment shows MinColor red and the newest shows MaxColor red.
                AssertNear(settings.MinColor.R, PixelAt(pixels, target, second + inside).R);
                AssertNear(settings.MaxColor.R, PixelAt(pixels, target, third + inside).R);

                // Joining a fourth particle to the third makes the fourth the front, so the third
                // falls back to MinColor; the front moves to each newest segment.
                Add(system, new Vector3(400, 0, 0), 5f, index);
                pixels = Render(system, target);
                AssertNear(settings.MinColor.R, PixelAt(pixels, target, third + inside).R);
            }
        }
    }
}
