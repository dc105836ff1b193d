using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Content;

namespace BraveFen {
    /// <summary>
    /// Custom particle system for drawing trajectory.
    /// For each particle, hold 4 vertices(4 corner of plane).
    /// </summary>
    public class ParticleSystemTrajectory : ParticleSystemBase {
        private const float CornerRate = 100f;

        #region Effect

        protected Effect particleEffect;
        protected EffectParameter effectViewParameter;
        protected EffectParameter effectProjectionParameter;
        protected EffectParameter effectTimeParameter;

        #endregion

        #region Buffer

        protected ParticleSystemTrajectoryVertex[] particles;
        protected DynamicVertexBuffer vertexBuffer;
        protected IndexBuffer indexBuffer;

        #endregion

        #region Initialize

        /// <summary>
        /// use BraveFen.game.Content
        /// </summary>
        public ParticleSystemTrajectory(string settingsName)
            : this(settingsName, BraveFen.game.Content) {
        }

        public ParticleSystemTrajectory(string settingsName, ContentManager content)
            : this(settingsName, content, false) {
        }

        /// <summary>
        /// create particle system.
        /// </summary>
        /// <param name="settingsName">ParticleSettings</param>
        /// <param name="content">content manager to getting effect and ParticleSettings</param>
        /// <param name="threadSafe">use AutoResetEvent for multi thread</param>
        public ParticleSystemTrajectory(string settingsName, ContentManager content, bool threadSafe) {
            this.content = content;
            this.settingsName = settingsName;

            random = new Random();
            settings = content.Load<ParticleSettings>(settingsName);

            // Allocate the particle array, and fill in the corner fields.
            particles = new ParticleSystemTrajectoryVertex[settings.MaxParticles * 4];

            // These defaults are replaced by AddParticle for every slot actually used. Index (i,
            // j) gives the shader the particle slot and the corner number.
            for (int i = 0; i < settings.MaxParticles; i++) {
                particles[i * 4 + 0].Corner = new Short2(-CornerRate, -CornerRate);
                particles[i * 4 + 1].Corner = new Short2(CornerRate, -CornerRate);
                particles[i * 4 + 2].Corner = new Short2(CornerRate, CornerRate);
                particles[i * 4 + 3].Corner = new Short2(-CornerRate, CornerRate);
                for (int j = 0; j < 4; j++) {
                    particles[i * 4 + j].Index = new Short2(i, j);
                }
                particles[i * 4 + 0].TexCood = new Short2(0, -1);
                particles[i * 4 + 1].TexCood = new Short2(0, -1);
                particles[i * 4 + 2].TexCood = new Short2(0, 1);
                particles[i * 4 + 3].TexCood = new Short2(0, 1);
            }

            string effectPath = "";
            // Texture paths are resolved relative to the settings file's folder. Example:
            // "Particle/Trail" gives "Particle/", and a name without a slash gives "".
            int index = settingsName.LastIndexOf("/");
            if (index >= 0)// use particle effect in settings file folder 
            {
                effectPath = settingsName.Remove(index + 1);
            }
            
            LoadParticleEffect(effectPath);


            // Create a dynamic vertex buffer.
            vertexBuffer = new DynamicVertexBuffer(BraveFen.game.GraphicsDevice, ParticleSystemTrajectoryVertex.VertexDecl,
                                            settings.MaxParticles * 4, BufferUsage.WriteOnly);

            // Create and populate the index buffer.
            ushort[] indices = new ushort[settings.MaxParticles * 6];

            // Six indices make two triangles per quad (0-1-2 and 0-2-3). The indices are ushort,
            // so MaxParticles * 4 must stay at or below 65536.
            for (int i = 0; i < settings.MaxParticles; i++) {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(BraveFen.game.GraphicsDevice, IndexElementSize.SixteenBits,
                                          indices.Length, BufferUsage.WriteOnly);

            indexBuffer.SetData(indices);
            if (threadSafe) {
                // Starts signaled, so the first wait does not block.
                threadEvent = new System.Threading.AutoResetEvent(true);
            }

        }

        /// <summary>
        /// initialize effect parameter
        /// </summary>
        protected virtual void LoadParticleEffect(string path) {
            particleEffect = CreateEffect();

            // Look up shortcuts for parameters that change every frame.
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectTimeParameter = parameters["CurrentTime"];

            // Set the values of parameters that do not change.
            parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());

            parameters["StartSize"].SetValue(new Vector2(
                                                settings.MinStartSize,
                                                settings.MaxStartSize));

            parameters["EndSize"].SetValue(new Vector2(
                                                settings.MinEndSize,
                                                settings.MaxEndSize));

            // Load the particle texture, and set it onto the effect.
            Texture2D texture = content.Load<Texture2D>(path + settings.TextureName);

            parameters["Texture"].SetValue(texture);
        }
        /// <summary>
        /// create copy of effect.
        /// override this function if you want to use your effect
        /// </summary>
        /// <returns>effect copy</returns>
        protected virtual Effect CreateEffect() {
            // Cloned, so each system's parameter values do not change a shared Effect loaded by
            // the same ContentManager.
            return content.Load<Effect>("Shader/ParticleTrajectoryEffect").Clone();

        }

        #endregion

        #region Update and Draw
        /// <summary>
        /// check all active particles, and remove any that have reached
        /// the end of their lifespan.
        /// </summary>
        protected override void RetireActiveParticles() {
            float particleDuration = (float)settings.Duration.TotalSeconds;
            

            // Retire in queue order and stop at the first particle that is still young. Particles
            // in this range were added in time order, so later ones cannot be older.
            while (firstActiveParticle != firstNewParticle) {
                // Is this particle old enough to retire?
                // We multiply the active particle index by four, because each 
                // particle consists of a quad that is made up of four vertices.
                float particleTime = particles[firstActiveParticle * 4].Time;
                // Use the latest Time among the four vertices. Only vertex 0's Time is overwritten
                // with the retire frame count, so the max keeps a retired-marked vertex from
                // shortening the age check.
                for (int i = 1; i < 4; i++) {
                    particleTime = Math.Max(particleTime, particles[firstActiveParticle * 4 + i].Time);
                }
                float particleAge = currentTime - particleTime;

                if (particleAge < particleDuration) {
                    break;
                }

                // Remember the time at which we retired this particle.
                particles[firstActiveParticle * 4].Time = drawCounter;

                // Move the particle from the active to the retired queue.
                firstActiveParticle++;

                if (firstActiveParticle >= settings.MaxParticles) {
                    firstActiveParticle = 0;
                }
            }
        }

        /// <summary>
        /// check all retired particles, and free the ones that have
        /// been that way long enough.
        /// </summary>
        protected override void FreeRetiredParticles() {
            while (firstRetiredParticle != firstActiveParticle) {
                // Has this particle been unused long enough that
                // the GPU is sure to be finished with it?
                // We multiply the retired particle index by four, because each 
                // particle consists of a quad that is made up of four vertices.
                int age = drawCounter - (int)particles[firstRetiredParticle * 4].Time;

                // The GPU is never supposed to get more than 2 frames behind the CPU.
                // We add 1 to that, just to be safe in case of buggy drivers that
                // might bend the rules and let the GPU get further behind.
                if (age < 3) {
                    break;
                }

                // Move the particle from the retired to the free queue.
                firstRetiredParticle++;

                if (firstRetiredParticle >= settings.MaxParticles) {
                    firstRetiredParticle = 0;
                }
            }
        }

        public override void Draw(GameTime gameTime, AsCamera camera) {
            if (firstRetiredParticle == firstFreeParticle) {
                return;
            }
            // Blocks AddParticleThread for the whole upload and draw. Every return after this
            // point must reach ThreadEventSet.
            ThreadEventWaitOne();

            // If the vertex buffer content was lost, upload the whole array again.
            if (vertexBuffer.IsContentLost) {
                // After a device loss the whole array is re-uploaded. This includes stale slots,
                // which is harmless because only the active range is drawn.
                vertexBuffer.SetData(particles);
            }


            // Upload only the new segment. It must happen before the draw below so the new quads
            // are visible this frame.
            if (firstNewParticle != firstFreeParticle) {
                AddNewParticlesToVertexBuffer();
            }


            // If there are any active particles, draw them now!
            if (firstActiveParticle != firstFreeParticle) {
                BraveFen.game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                BraveFen.game.GraphicsDevice.BlendState = settings.GetBlendState();
                BraveFen.game.GraphicsDevice.DepthStencilState = settings.GetDepthStencilState();

                // All 16 sampler slots are reset, so textures and sampler states left by other
                // draws do not affect this effect.
                for (int i = 0; i < 16; i++) {
                    BraveFen.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                    BraveFen.game.GraphicsDevice.Textures[i] = null;
                }
                effectViewParameter.SetValue(camera.ViewMatrix());
                effectProjectionParameter.SetValue(camera.ProjectionMatrix());
                effectTimeParameter.SetValue(currentTime);
                BraveFen.game.GraphicsDevice.SetVertexBuffer(vertexBuffer);
                BraveFen.game.GraphicsDevice.Indices = indexBuffer;
                foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes) {
                    pass.Apply();
                    // firstActiveParticle == firstFreeParticle means there is nothing to draw, and
                    // that case is excluded above. So the else branch here always means a wrapped
                    // range.
                    if (firstActiveParticle < firstFreeParticle) {
                        // If the active particles are all in one consecutive range,
                        // we can draw them all in a single call.
                        BraveFen.game.GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList, 0,
                            firstActiveParticle * 4, (firstFreeParticle - firstActiveParticle) * 4,
                            firstActiveParticle * 6, (firstFreeParticle - firstActiveParticle) * 2);
                    }
                    else {
                        // If the active particle range wraps past the end of the queue
                        // back to the start, we must split them over two draw calls.
                        BraveFen.game.GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList, 0,
                            firstActiveParticle * 4, (settings.MaxParticles - firstActiveParticle) * 4,
                            firstActiveParticle * 6, (settings.MaxParticles - firstActiveParticle) * 2);
                        // When the range ends exactly at the array end, firstFreeParticle is 0 and
                        // the second call is skipped; a zero-count draw call is not valid.
                        if (firstFreeParticle > 0) {
                            BraveFen.game.GraphicsDevice.DrawIndexedPrimitives(
                                PrimitiveType.TriangleList, 0,
                                0, firstFreeParticle * 4,
                                0, firstFreeParticle * 2);
                        }
                    }

                }
                // Restores the states this draw changed. BlendState is left as the settings set
                // it.
                BraveFen.game.GraphicsDevice.SetVertexBuffer(null);
                BraveFen.game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                BraveFen.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            // Increment the draw counter.
            drawCounter++;


            ThreadEventSet();
        }

        /// <summary>
        /// Helper for uploading new particles from our managed
        /// array to the GPU vertex buffer.
        /// </summary>
        protected void AddNewParticlesToVertexBuffer() {
            int stride = ParticleSystemTrajectoryVertex.VertexDecl.VertexStride;


            // If there are any particles waiting in the newly added queue,
            // we'd better upload them to the GPU ready for drawing.
            if (firstNewParticle < firstFreeParticle) {
                // If the new particles are all in one consecutive range,
                // we can upload them all in a single call.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                         firstNewParticle * 4,
                                         (firstFreeParticle - firstNewParticle) * 4,
                                         stride, SetDataOptions.NoOverwrite);
            }
            else {
                // If the new particle range wraps past the end of the queue
                // back to the start, we must split them over two upload calls.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                         firstNewParticle * 4,
                                         (settings.MaxParticles - firstNewParticle) * 4,
                                         stride, SetDataOptions.NoOverwrite);
                if (firstFreeParticle > 0) {
                    vertexBuffer.SetData(0, particles,
                                             0, firstFreeParticle * 4,
                                             stride, SetDataOptions.NoOverwrite);
                }
            }

            // Move the particles we just uploaded from the new to the active queue.
            firstNewParticle = firstFreeParticle;
        }
        #endregion

        #region Particle Control

        public int AddParticle(Vector3 position, Vector3 velocity, Vector3 front, Vector3 planeNormal, int connectIndex) {
            return AddParticle(position, velocity, front, planeNormal, 1f, connectIndex);
        }
        public int AddParticle(Vector3 position, Vector3 velocity, Vector3 front, Vector3 planeNormal, float scale, int connectIndex) {
            return AddParticle(position, velocity, front, planeNormal, scale, connectIndex, true);
        }
        /// <summary>
        /// create a particle
        /// </summary>
        /// <param name="position">position</param>
        /// <param name="velocity">velocity</param>
        /// <param name="front">front of trajectory plane</param>
        /// <param name="planeNormal">normal of trajectory plane</param>
        /// <returns>particle index, or -1 if there is no free particle</returns>
        public int AddParticle(Vector3 position, Vector3 velocity, Vector3 front, 
            Vector3 planeNormal, float scale, int connectIndex, bool addFrontList) {


            // Figure out where in the circular queue to allocate the new particle.
            int nextFreeParticle = firstFreeParticle + 1;

            // One slot always stays unused, so a full queue (next == retired) can be told apart
            // from an empty one. The usable capacity is MaxParticles - 1.
            if (nextFreeParticle >= settings.MaxParticles)
                nextFreeParticle = 0;

            // If there are no free particles, we just have to give up.
            if (nextFreeParticle == firstRetiredParticle)
                return -1;

            // Adjust the input velocity based on how fast the emitter is moving.
            velocity *= settings.EmitterVelocitySensitivity;

            // Corner moving direction velocity
            // Horizontal velocity
            if (settings.MinHorizontalVelocity != settings.MaxHorizontalVelocity) {
                float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity,
                                                        settings.MaxHorizontalVelocity,
                                                        (float)random.NextDouble());
                double horizontalPosition = random.NextDouble() * MathHelper.TwoPi;
                velocity.X += horizontalVelocity * (float)Math.Cos(horizontalPosition);
                velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalPosition);
            }
            // Vertical velocity
            if (settings.MinVerticalVelocity != settings.MaxVerticalVelocity) {
                velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity,
                                           settings.MaxVerticalVelocity,
                                           (float)random.NextDouble());
            }


            float velocityW = 0;


            // Four vertices per particle. For example, particle 7 owns vertices 28..31 and indices
            // 42..47.
            int vertexIndex = firstFreeParticle * 4;


            // Fill in the particle vertex structure.
            HalfVector4 tPosition_Scale = new HalfVector4(position.X, position.Y, position.Z, scale);
            HalfVector4 velocity_Random = new HalfVector4(velocity.X, velocity.Y, velocity.Z,velocityW);
            HalfVector4 planeNormalHalf = new HalfVector4(planeNormal.X,planeNormal.Y,planeNormal.Z,1);
            for (int i = 0; i < 4; i++) {
                particles[vertexIndex + i].Position_Scale = tPosition_Scale;
                particles[vertexIndex + i].Velocity_Random = velocity_Random;
                particles[vertexIndex + i].PlaneNormal = planeNormalHalf;
                particles[vertexIndex + i].Time = currentTime;
                particles[vertexIndex + i].IndexBufferIndex = vertexIndex + i;
            }

            Vector3 planeFront = front;
            // A zero-length front cannot be normalized, so the quad falls back to zero rotation
            // around Z.
            if (planeFront.LengthSquared() > 0) {
                planeFront.Normalize();
                Vector3 axis;
                float rotate;
                AsCollision.GetA2BRotate(Vector3.UnitX, planeFront, out axis, out rotate);
                HalfVector4 axisRotateHalf = new HalfVector4(axis.X, axis.Y, axis.Z, rotate);
                for (int i = 0; i < 4; i++) {
                    particles[vertexIndex + i].Axis_Rotate = axisRotateHalf;
                }
            }
            else {
                HalfVector4 axisRotateHalf = new HalfVector4(Vector3.UnitZ.X, Vector3.UnitZ.Y, Vector3.UnitZ.Z, 0);
                for (int i = 0; i < 4; i++) {
                    particles[vertexIndex + i].Axis_Rotate = axisRotateHalf;
                }
            }

            bool isAvailableIndex = false;

            // The link is honored only if connectIndex lies in the live range
            // [firstActiveParticle, firstFreeParticle), with the wrapped case split in two. A
            // retired or freed slot may already hold an unrelated particle. Example: with active
            // 90, free 5 and MaxParticles 100, the indices 90..99 and 0..4 are valid.
            if (connectIndex >= 0) {
                if (firstActiveParticle <= firstFreeParticle) {
                    isAvailableIndex = (connectIndex >= firstActiveParticle) && (connectIndex < firstFreeParticle);
                }
                else {
                    isAvailableIndex = ((connectIndex >= firstActiveParticle) && (connectIndex < settings.MaxParticles)) ||
                                        ((connectIndex >= 0) && (connectIndex < firstFreeParticle));
                }
            }
            // An unconnected particle starts a new strip. Its corners have Y = 0, so it has no
            // height, and the later connection test recognizes it by that.
            if ((connectIndex < 0) || !isAvailableIndex) {
                particles[vertexIndex + 0].Corner = new Short2(-25, 0);
                particles[vertexIndex + 1].Corner = new Short2(25, 0);
                particles[vertexIndex + 2].Corner = new Short2(25, 0);
                particles[vertexIndex + 3].Corner = new Short2(-25, 0);

                particles[vertexIndex + 0].TexCood = new Short2(0, -1);
                particles[vertexIndex + 1].TexCood = new Short2(0, -1);
                particles[vertexIndex + 2].TexCood = new Short2(0, 1);
                particles[vertexIndex + 3].TexCood = new Short2(0, 1);
            }
            else {
                // Connected quads extend from the previous edge (x = -25) to their own position (x
                // = 0). These corner values replace the ±CornerRate defaults set in the
                // constructor.
                particles[vertexIndex + 0].Corner = new Short2(-25, -50);
                particles[vertexIndex + 1].Corner = new Short2(0, -50);
                particles[vertexIndex + 2].Corner = new Short2(0, 50);
                particles[vertexIndex + 3].Corner = new Short2(-25, 50);

                int connectVertexIndex = connectIndex * 4;
                // A quad whose four corners all have Y == 0 is a collapsed start quad. Any other
                // quad is already a strip segment, so the new quad continues its texture and
                // shares its edge; otherwise the texture restarts at u = 1 on the left edge.
                if (!((particles[connectVertexIndex + 0].Corner.ToVector2().Y == 0) &&
                    (particles[connectVertexIndex + 1].Corner.ToVector2().Y == 0) &&
                    (particles[connectVertexIndex + 2].Corner.ToVector2().Y == 0) &&
                    (particles[connectVertexIndex + 3].Corner.ToVector2().Y == 0))) {// connect index is strip edge
                    particles[vertexIndex + 0].TexCood = new Short2(0, -1);
                    particles[vertexIndex + 1].TexCood = new Short2(0, -1);
                    particles[vertexIndex + 2].TexCood = new Short2(0, 1);
                    particles[vertexIndex + 3].TexCood = new Short2(0, 1);

                    // Joining to a strip reuses the connected quad's right-edge vertex ids as this
                    // quad's left edge, so the shader can place the two quads edge to edge and the
                    // ribbon has no gap.
                    particles[vertexIndex + 0].IndexBufferIndex = particles[connectVertexIndex + 1].IndexBufferIndex;
                    particles[vertexIndex + 3].IndexBufferIndex = particles[connectVertexIndex + 2].IndexBufferIndex;

                }
                else {
                    particles[vertexIndex + 0].TexCood = new Short2(1, -1);
                    particles[vertexIndex + 1].TexCood = new Short2(0, -1);
                    particles[vertexIndex + 2].TexCood = new Short2(0, 1);
                    particles[vertexIndex + 3].TexCood = new Short2(1, 1);
                }
            }

            // Move the particle from the free to the new queue.
            int ret = firstFreeParticle;
            // The particle becomes visible to Draw only after this, when every vertex field above
            // has been written.
            firstFreeParticle = nextFreeParticle;
            return ret;
        }

        /// <summary>
        /// use thread event
        /// </summary>
        /// <returns>particle index</returns>
        public int AddParticleThread(Vector3 position, Vector3 velocity, Vector3 front, Vector3 planeNormal, int connectIndex) {
            return AddParticleThread(position, velocity, front, planeNormal, 1f, connectIndex);
        }
        public int AddParticleThread(Vector3 position, Vector3 velocity, Vector3 front, Vector3 planeNormal, float scale, int connectIndex) {
            return AddParticleThread(position, velocity, front, planeNormal, scale, connectIndex, true);
        }
        /// <summary>
        /// Holds the thread event while adding, so counters and the array do not change during
        /// Draw's upload. Without threadSafe, the wait and set do nothing.
        /// </summary>
        public int AddParticleThread(Vector3 position, Vector3 velocity, Vector3 front, Vector3 planeNormal, float scale, int connectIndex, bool addFrontList) {
            ThreadEventWaitOne();
            int ret = AddParticle(position, velocity, front, planeNormal, scale, connectIndex, addFrontList);
            ThreadEventSet();
            return ret;
        }

        public override void ClearParticle() {
            ThreadEventWaitOne();
            // Every unretired particle goes straight back to the free range; retired ones still
            // wait the frame delay before their slots are reused.
            firstFreeParticle = firstNewParticle = firstActiveParticle;
            ThreadEventSet();
        }
        #endregion

        #region Vertex Struct Data

        /// <summary>
        /// Custom vertex structure for drawing particles.
        /// </summary>
        public struct ParticleSystemTrajectoryVertex : IVertexType {
            /// <summary>
            /// position(xyz) and scale(w)
            /// </summary>
            public HalfVector4 Position_Scale;
            /// <summary>
            /// velocity(xyz) and random(w)
            /// </summary>
            public HalfVector4 Velocity_Random;
            /// <summary>
            /// rotate axis(xyz) and radians(w)
            /// </summary>
            public HalfVector4 Axis_Rotate;
            public HalfVector4 PlaneNormal;
            /// <summary>
            /// start time of particle
            /// </summary>
            public float Time;// 4
            public Short2 Corner;//4

            public Short2 TexCood;//4
            public Short2 Index;//4
            public float IndexBufferIndex; //4


            /// <summary>
            /// Byte offsets must match the field order and sizes above: four HalfVector4 fields of
            /// 8 bytes (0, 8, 16, 24), Time at 32, then three Short2 fields at 36, 40, 44, and
            /// IndexBufferIndex at 48, for a 52-byte stride. Reordering or resizing a field without
            /// moving these offsets feeds the shader the wrong data.
            /// </summary>
            public static readonly VertexDeclaration VertexDecl = new VertexDeclaration(
                Marshal.SizeOf(typeof(ParticleSystemTrajectoryVertex)),
                new VertexElement(0, VertexElementFormat.HalfVector4, VertexElementUsage.Position, 0),
                new VertexElement(8, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 0),
                new VertexElement(16, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 1),
                new VertexElement(24, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 2),
                new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(36, VertexElementFormat.Short2, VertexElementUsage.Position, 1),
                new VertexElement(40, VertexElementFormat.Short2, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(44, VertexElementFormat.Short2, VertexElementUsage.Color, 0),
                new VertexElement(48, VertexElementFormat.Single, VertexElementUsage.BlendIndices, 0)
                            );

            /// <summary>
            /// Gets the particle vertex delaration.
            /// </summary>
            public VertexDeclaration VertexDeclaration {
                get { return VertexDecl; }
            }
        }

        #endregion


    }
}
