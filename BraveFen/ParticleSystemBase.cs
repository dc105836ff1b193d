using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BraveFen
{
    /// <summary>
    /// State and update loop shared by the particle systems. Particles live in a ring buffer:
    /// retired (waiting for the GPU), active (drawn), new (not yet uploaded), then free.
    /// </summary>
    public abstract class ParticleSystemBase
    {
        protected ContentManager content;
        protected string settingsName;
        protected ParticleSettings settings;
        protected Random random;

        protected int firstActiveParticle;
        protected int firstNewParticle;
        protected int firstFreeParticle;
        protected int firstRetiredParticle;

        protected float currentTime;
        protected int drawCounter;

        /// <summary>
        /// Set only for thread-safe systems; while it is null the wait and set do nothing.
        /// </summary>
        protected AutoResetEvent threadEvent;

        protected void ThreadEventWaitOne()
        {
            if (threadEvent != null)
            {
                threadEvent.WaitOne();
            }
        }

        protected void ThreadEventSet()
        {
            if (threadEvent != null)
            {
                threadEvent.Set();
            }
        }

        /// <summary>
        /// Whether any particle is active or waiting to be uploaded.
        /// </summary>
        public bool IsActiveParticle()
        {
            return firstActiveParticle != firstFreeParticle;
        }

        /// <summary>
        /// Advances the particles' clock, then retires those past their duration and frees the
        /// slots the GPU is done with.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            ThreadEventWaitOne();
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            RetireActiveParticles();
            FreeRetiredParticles();
            ThreadEventSet();
        }

        protected abstract void RetireActiveParticles();

        protected abstract void FreeRetiredParticles();

        public abstract void ClearParticle();

        public abstract void Draw(GameTime gameTime, AsCamera camera);
    }
}
