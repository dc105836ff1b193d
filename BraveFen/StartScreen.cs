/*
 * Builds and runs the start scene. LoadContent creates the camera, the bloom and shock wave
 * component, the sprite and two particle systems. HandleInput exits on Back or Escape. Update
 * moves the sprite round a circle of radius 200 at one radian per second of game time, feeds the
 * ribbon and the beam, and every two seconds drops an expanding shock wave at the sprite's screen
 * position. Draw renders the sprite, ribbon and beam between bloom.Begin and bloom.End.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    /// <summary>
    /// The first screen: a sprite circling under bloom, trailed by a trajectory ribbon, a laser
    /// beam sweeping across, and a shock wave dropped where the sprite is now and then.
    /// </summary>
    public class StartScreen : GameScreen
    {
        private const float OrbitRadius = 200.0f;
        private const float ShockWaveInterval = 2.0f;

        private AsCamera camera;
        private BloomComponent_LowDepthOfField_ShockWave bloom;
        private AsSprite3D sprite;
        private ParticleSystemLaser laser;
        private ParticleSystemTrajectory trajectory;

        private float time;
        private float nextShockWave;
        /// <summary>
        /// -1 until the first AddParticle; each later call passes the index the previous call
        /// returned, and laserIndex goes back to -1 whenever the sweep wraps round.
        /// </summary>
        private int laserIndex = -1;
        private int trajectoryIndex = -1;

        public override void LoadContent()
        {
            base.LoadContent();

            camera = new AsCamera();
            // Matches the projection to the viewport: 1280 / 720 = 1.78 at the preferred size.
            camera.aspectRatio = BraveFen.viewport.AspectRatio;

            bloom = new BloomComponent_LowDepthOfField_ShockWave("Default");
            bloom.SetShockWave(new Vector3(0.3f, 0.5f, 1.0f), 0.5f, 400.0f);
            sprite = new AsSprite3D("Texture/Sprite");
            laser = new ParticleSystemLaser("Particles/Laser");
            trajectory = new ParticleSystemTrajectory("Particles/Trajectory");
        }

        public override void HandleInput(AsPad[] input)
        {
            // Only player one's pad and the keyboard are checked, and AsPad reads the keyboard for
            // player one only.
            if (input[0].padState.Buttons.Back == ButtonState.Pressed ||
                input[0].keyState.IsKeyDown(Keys.Escape))
            {
                BraveFen.game.Exit();
            }
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            time += elapsed;

            // The sprite circles the origin; the ribbon follows it.
            Vector3 last = sprite.pos;
            sprite.pos = new Vector3((float)Math.Cos(time) * OrbitRadius, (float)Math.Sin(time) * OrbitRadius, 0);
            sprite.rot.Z = time;
            // front is this frame's movement; on a frame with no elapsed time it is zero, and no
            // ribbon point is added.
            Vector3 front = sprite.pos - last;
            if (front.LengthSquared() > 0)
            {
                trajectoryIndex = trajectory.AddParticle(sprite.pos, Vector3.Zero, front, Vector3.UnitZ, trajectoryIndex);
            }

            // The beam sweeps from left to right across the lower half, one segment a frame.
            float sweep = time % 3.0f;
            // time % 3 runs from 0 to 3 and is below elapsed only on the frame where it wraps;
            // e.g. time 2.99 then 3.01 gives sweep 0.01 < 0.02, which starts a new beam.
            if (sweep < elapsed)
            {
                laserIndex = -1;
            }
            // x moves 300 units a second, from -400 at sweep 0 to 500 at sweep 3, with y fixed at
            // -250.
            Vector3 beam = new Vector3(-400 + sweep * 300, -250, 0);
            laserIndex = laser.AddParticle(beam, Vector3.Zero, Vector3.UnitX, laserIndex);

            laser.Update(gameTime);
            trajectory.Update(gameTime);

            // nextShockWave starts at 0, so the first wave drops on the first frame.
            if (time >= nextShockWave)
            {
                nextShockWave = time + ShockWaveInterval;
                // Maps the sprite's world position to viewport pixels with the camera's matrices;
                // only X and Y are used.
                Vector3 screen = BraveFen.viewport.Project(sprite.pos, camera.ProjectionMatrix(), camera.ViewMatrix(), Matrix.Identity);
                // An offset of 0.05 in texture coordinates, half the 0.1 that ShockWave allows,
                // spreading out to a radius of 300 pixels.
                bloom.DropShockWave(ShockWave.Type.Expand, new Vector2(screen.X, screen.Y), 0.05f, 300.0f);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            bloom.Begin(gameTime);
            sprite.Draw(camera);
            trajectory.Draw(gameTime, camera);
            laser.Draw(gameTime, camera);
            bloom.End();
        }
    }
}
