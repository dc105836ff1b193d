using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    /// <summary>
    /// Shock waves as rings of screen distortion. Begin draws the live rings into CurrentRT, which
    /// the combine shader samples as ShockWaveTexture: each texel holds its offset in texture
    /// coordinates (of the target's height) times 10, split into non-negative channels,
    /// R = +x, G = -x, B = +y, A = -y. Rings add up, and (0, 0, 0, 0) means no distortion.
    /// </summary>
    public class ShockWave
    {
        public enum Type
        {
            /// <summary>Spreads from pos out to radius, pushing outward.</summary>
            Expand,
            /// <summary>Closes from radius in to pos, pulling inward.</summary>
            Contract,
        }

        private class Wave
        {
            public Type type;
            public Vector2 pos;
            public float stlength;
            public float radius;
            public float distance;
        }

        /// <summary>
        /// The ring's width, as a part of its current radius.
        /// </summary>
        private const float RingWidth = 0.25f;
        private const int RingTextureSize = 128;

        /// <summary>
        /// Adds every channel as it is: additive blending would weigh the colour by A, which is
        /// one of the offsets here.
        /// </summary>
        private static readonly BlendState AddChannels = new BlendState
        {
            ColorSourceBlend = Blend.One,
            AlphaSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
        };

        private List<Wave> waves = new List<Wave>();
        private RenderTarget2D renderTarget;
        private Texture2D ringTexture;
        private float waveReturn = 0.5f;
        private float waveSpeed = 500.0f;

        public RenderTarget2D CurrentRT
        {
            get { return renderTarget; }
        }

        public void SetRenderTargetSize(int width, int height)
        {
            if (renderTarget != null)
            {
                renderTarget.Dispose();
            }
            renderTarget = new RenderTarget2D(BraveFen.game.GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            BraveFen.game.GraphicsDevice.SetRenderTarget(renderTarget);
            BraveFen.game.GraphicsDevice.Clear(Color.Transparent);
            BraveFen.game.GraphicsDevice.SetRenderTarget(null);
            if (ringTexture == null)
            {
                CreateRingTexture();
            }
        }

        /// <summary>
        /// The combine shader tints the rings with waveColor itself; waveReturn is how strongly the
        /// inner half of a ring pulls back against its push; waveSpeed is in pixels per second.
        /// </summary>
        public void SetShockWave(Vector3 waveColor, float waveReturn, float waveSpeed)
        {
            this.waveReturn = waveReturn;
            this.waveSpeed = waveSpeed;
            CreateRingTexture();
        }

        /// <summary>
        /// pos and radius are in pixels of the target; stlength is the largest offset, in texture
        /// coordinates, that the wave gives (at most 0.1).
        /// </summary>
        public void Drop(Type type, Vector2 pos, float stlength, float radius)
        {
            Wave wave = new Wave();
            wave.type = type;
            wave.pos = pos;
            wave.stlength = stlength;
            wave.radius = radius;
            wave.distance = 0;
            waves.Add(wave);
        }

        /// <summary>
        /// Moves each wave on and draws the live ones into CurrentRT. Leaves CurrentRT bound.
        /// </summary>
        public void Begin(GameTime gameTime)
        {
            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            device.SetRenderTarget(renderTarget);
            device.Clear(Color.Transparent);

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, AddChannels);
            foreach (Wave wave in waves)
            {
                wave.distance = Math.Min(wave.distance + waveSpeed * elapsed, wave.radius);
                float progress = wave.radius > 0 ? wave.distance / wave.radius : 1;
                float strength = wave.stlength * 10 * (1 - progress);
                float ring = wave.type == Type.Expand ? wave.distance : wave.radius - wave.distance;
                if (strength <= 0 || ring <= 0)
                {
                    continue;
                }
                // A contracting wave shows the ring turned half round, so its offsets point in.
                SpriteEffects flip = wave.type == Type.Expand ? SpriteEffects.None
                                   : SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                Rectangle destination = new Rectangle((int)(wave.pos.X - ring), (int)(wave.pos.Y - ring),
                                                      (int)(ring * 2), (int)(ring * 2));
                BraveFen.spriteBatch.Draw(ringTexture, destination, null, new Color(new Vector4(Math.Min(strength, 1))),
                                          0, Vector2.Zero, flip, 0);
            }
            BraveFen.spriteBatch.End();
        }

        /// <summary>
        /// Runs after the composite: drops the waves that have run their course.
        /// </summary>
        public void End()
        {
            waves.RemoveAll(wave => wave.distance >= wave.radius);
        }

        /// <summary>
        /// One ring at full strength: outward offsets on its outer half, and the return, inward,
        /// on its inner half, both falling to zero at the ring's edges.
        /// </summary>
        private void CreateRingTexture()
        {
            if (ringTexture == null)
            {
                ringTexture = new Texture2D(BraveFen.game.GraphicsDevice, RingTextureSize, RingTextureSize, false, SurfaceFormat.Color);
            }
            Color[] data = new Color[RingTextureSize * RingTextureSize];
            float half = RingTextureSize / 2.0f;
            for (int y = 0; y < RingTextureSize; y++)
            {
                for (int x = 0; x < RingTextureSize; x++)
                {
                    Vector2 offset = new Vector2(x + 0.5f - half, y + 0.5f - half) / half;
                    float distance = offset.Length();
                    // 0 at the ring's inner edge, 1 at its outer edge.
                    float across = (distance - (1 - RingWidth)) / RingWidth;
                    if (across <= 0 || across >= 1 || distance == 0)
                    {
                        data[y * RingTextureSize + x] = Color.Transparent;
                        continue;
                    }
                    float push = -(float)Math.Sin(across * MathHelper.TwoPi);
                    if (push < 0)
                    {
                        push *= waveReturn;
                    }
                    // Outer half pushes out, inner half pulls back (-sin < 0 before the middle).
                    Vector2 value = -offset / distance * push;
                    data[y * RingTextureSize + x] = new Color(Math.Max(value.X, 0), Math.Max(-value.X, 0),
                                                              Math.Max(value.Y, 0), Math.Max(-value.Y, 0));
                }
            }
            ringTexture.SetData(data);
        }
    }
}
