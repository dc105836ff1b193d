/*
 * Holds the tunable values of a particle system with their defaults, and turns the blend and depth
 * fields into GPU state objects when they are first asked for. Sizes, velocities and colours come
 * as min/max pairs. The blend fields and depth flags are plain values, and the two getters derive
 * their state objects from them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    /// <summary>
    /// A particle system's settings, loaded from XML content. The blend and depth states are kept
    /// as plain fields, since the content pipeline cannot write a state object.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName = null;
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness = 0;
        public float EmitterVelocitySensitivity = 1;
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;
        public Vector3 Gravity = Vector3.Zero;
        public float EndVelocity = 1;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public float MinStartSize = 100;
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;

        /// <summary>
        /// The defaults, SourceAlpha onto One, give additive blending weighted by source alpha. The
        /// depth test stays on while depth writes are off, so particles are hidden behind solid
        /// geometry but do not hide one another.
        /// </summary>
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.One;
        public bool DepthBufferEnable = true;
        public bool DepthBufferWriteEnable = false;

        private BlendState blendState;
        private DepthStencilState depthStencilState;

        /// <summary>
        /// Built once from SourceBlend and DestinationBlend.
        /// </summary>
        public BlendState GetBlendState()
        {
            // The object is cached after the first call, so SourceBlend and DestinationBlend must
            // be set before then; later edits to them are not seen.
            if (blendState == null)
            {
                blendState = new BlendState();
                // Colour and alpha use the same factors, so the target's alpha channel blends the
                // same way as its colour.
                blendState.ColorSourceBlend = SourceBlend;
                blendState.AlphaSourceBlend = SourceBlend;
                blendState.ColorDestinationBlend = DestinationBlend;
                blendState.AlphaDestinationBlend = DestinationBlend;
            }
            return blendState;
        }

        /// <summary>
        /// Built once from DepthBufferEnable and DepthBufferWriteEnable.
        /// </summary>
        public DepthStencilState GetDepthStencilState()
        {
            // Cached like the blend state, so the depth flags must be set before the first call;
            // stencil settings keep DepthStencilState's defaults.
            if (depthStencilState == null)
            {
                depthStencilState = new DepthStencilState();
                depthStencilState.DepthBufferEnable = DepthBufferEnable;
                depthStencilState.DepthBufferWriteEnable = DepthBufferWriteEnable;
            }
            return depthStencilState;
        }
    }
}
