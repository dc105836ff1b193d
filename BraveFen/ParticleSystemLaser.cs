/*
 * Keeps laser particles in a ring of quad slots: each particle owns four vertices in a CPU array
 * that a dynamic vertex buffer mirrors, and a fixed index buffer turns every group of four into
 * two triangles. AddParticle fills the slot at firstFreeParticle and can join it to an earlier
 * live particle to form a chain. Draw uploads the slots between firstNewParticle and
 * firstFreeParticle, then draws from firstActiveParticle to firstFreeParticle, splitting the draw
 * where the ring wraps. RetireActiveParticles and FreeRetiredParticles move the active and retired
 * markers forward as particles age. A list of chain-end slot indices is kept in a float array and
 * uploaded to a double-buffered data texture for the shader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace BraveFen
{
    public class ParticleSystemLaser : ParticleSystemBase
    {
        /// <summary>
        /// Corner offsets are stored as Short2 integers, so they are scaled by this value to keep
        /// the halves and quarters used in AddParticle (-50 and 25) whole.
        /// </summary>
        private const float CornerRate = 100f;

        protected Effect particleEffect;
        protected EffectParameter effectViewParameter;
        protected EffectParameter effectProjectionParameter;
        protected EffectParameter effectTimeParameter;
        protected EffectParameter effectFrontListParameter;
        protected EffectParameter effectFrontListNumParameter;
        protected EffectParameter effectFrontListTextureParameter;

        /// <summary>
        /// Four vertices per particle: slot i uses entries 4i to 4i+3, and the vertex buffer
        /// mirrors this array entry for entry.
        /// </summary>
        protected ParticleSystemLaserVertex[] particles;
        protected DynamicVertexBuffer vertexBuffer;
        protected IndexBuffer indexBuffer;

        /// <summary>
        /// Holds the front list for the shader; Flip moves between its buffers so a new upload goes
        /// to a different texture than the one bound last.
        /// </summary>
        protected ShaderDataTexture2D frontListTexture;
        /// <summary>
        /// The first frontListNum entries are particle slot indices stored as floats; every entry
        /// is -1 at start and after ClearFrontList.
        /// </summary>
        protected float[] frontListData;
        protected int frontListNum;

        public ParticleSystemLaser(string settingsName)
            : this(settingsName, BraveFen.game.Content) { }

        public ParticleSystemLaser(string settingsName, ContentManager content)
            : this(settingsName, content, false) { }

        /// <summary>
        /// Settings must load first because they size every array and buffer, and the front list
        /// texture must exist before LoadParticleEffect reads its dimensions.
        /// </summary>
        public ParticleSystemLaser(string settingsName, ContentManager content, bool threadSafe)
        {
            this.content = content;
            this.settingsName = settingsName;

            random = new Random();
            settings = content.Load<ParticleSettings>(settingsName);

            // 初期化
            particles = new ParticleSystemLaserVertex[settings.MaxParticles * 4];
            // Fills defaults for every slot; AddParticle later overwrites Corner and TexCood for
            // each slot it uses, while Index stays fixed.
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4].Corner = new Short2(-CornerRate, -CornerRate);
                particles[i * 4 + 1].Corner = new Short2(CornerRate, -CornerRate);
                particles[i * 4 + 2].Corner = new Short2(CornerRate, CornerRate);
                particles[i * 4 + 3].Corner = new Short2(-CornerRate, CornerRate);

                for (int j = 0; j < 4; j++)
                {
                    // Tags each vertex with its slot number and its corner number 0 to 3.
                    particles[i * 4 + j].Index = new Short2(i, j);
                }

                particles[i * 4].TexCood = new Short2(0f, -1f);
                particles[i * 4 + 1].TexCood = new Short2(0f, -1f);
                particles[i * 4 + 2].TexCood = new Short2(0f, 1f);
                particles[i * 4 + 3].TexCood = new Short2(0f, 1f);
            }

            // ShaderDataTexture2D rounds 128 to 128 texels in a 128x1 texture, so frontListData
            // gets 128 entries.
            frontListTexture = new ShaderDataTexture2D(BraveFen.game.GraphicsDevice, 128, SurfaceFormat.Single);
            frontListData = new float[frontListTexture.Size];
            for (int i = 0; i < frontListData.Length; i++)
            {
                frontListData[i] = -1f;
            }
            frontListNum = 0;

            // Takes the directory part of settingsName with its trailing slash, for example
            // "Particles/Laser" gives "Particles/"; with no slash it stays empty, and the texture
            // name is loaded relative to it.
            string dir = "";
            int last = settingsName.LastIndexOf("/");
            if (last >= 0)
            {
                dir = settingsName.Remove(last + 1);
            }
            LoadParticleEffect(dir);

            // Create a vertex buffer.
            vertexBuffer = new DynamicVertexBuffer(BraveFen.game.GraphicsDevice,
                                  ParticleSystemLaserVertex.VertexDecl,
                                  settings.MaxParticles * 4, BufferUsage.WriteOnly);
            // Create and populate the index buffer.
            ushort[] indices = new ushort[settings.MaxParticles * 6];
            // Each quad becomes triangles (0,1,2) and (0,2,3); the values are cast to ushort, so
            // they stay correct only while MaxParticles * 4 is at most 65536.
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6] = (ushort)(i * 4);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            indexBuffer = new IndexBuffer(BraveFen.game.GraphicsDevice, IndexElementSize.SixteenBits,
                                  indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices); 

            // Without threadSafe the event stays null and the wait/set helpers do nothing.
            if (threadSafe)
            {
                threadEvent = new System.Threading.AutoResetEvent(true);
            }
        }

        /// <summary>
        /// Caches the parameter handles that Draw sets every frame and writes the values that stay
        /// fixed for this system's life.
        /// </summary>
        protected virtual void LoadParticleEffect(string path)
        {
            particleEffect = CreateEffect();
            EffectParameterCollection effectParameters = particleEffect.Parameters;
            effectViewParameter = effectParameters["View"];
            effectProjectionParameter = effectParameters["Projection"];
            effectTimeParameter = effectParameters["CurrentTime"];
            effectFrontListParameter = effectParameters["FrontList"];
            effectFrontListNumParameter = effectParameters["FrontListNum"];
            effectFrontListTextureParameter = effectParameters["FrontListTexture"];

            effectParameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            effectParameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            effectParameters["Gravity"].SetValue(settings.Gravity);
            effectParameters["EndVelocity"].SetValue(settings.EndVelocity);
            effectParameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            effectParameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            // The shader receives the texture dimensions to address the list, for example (128, 1)
            // for the texture built in the constructor.
            effectParameters["FrontListTextureSize"].SetValue(new Vector2(frontListTexture.Texture.Width, frontListTexture.Texture.Height));
            effectParameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            effectParameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            Texture2D texture = content.Load<Texture2D>(path + settings.TextureName);
            effectParameters["Texture"].SetValue(texture);
        }

        /// <summary>
        /// Clone gives this system its own parameter values, so other systems that load the same
        /// effect asset don't overwrite its settings.
        /// </summary>
        protected virtual Effect CreateEffect()
        {
            return content.Load<Effect>("Shader/ParticleLaserEffect").Clone();
        }

        /// <summary>
        /// Retires from the oldest active slot forward and stops at the first one still younger
        /// than Duration, so later slots are not checked. Example: Duration 2 s, currentTime 5.0,
        /// newest vertex Time 3.5 gives age 1.5, which stops the loop.
        /// </summary>
        protected override void RetireActiveParticles()
        {
            float particleDuration = (float)settings.Duration.TotalSeconds;

            while (firstActiveParticle != firstNewParticle)
            {
                float particleTime = particles[firstActiveParticle * 4].Time;
                for (int i = 1; i < 4; i++)
                {
                    particleTime = Math.Max(particleTime, particles[firstActiveParticle * 4 + i].Time);
                }
                float particleAge = currentTime - particleTime;

                if (particleAge < particleDuration)
                {
                    break;
                }

                // Vertex 0's Time now records the draw count at retirement; FreeRetiredParticles
                // reads it back as an integer.
                particles[firstActiveParticle * 4].Time = drawCounter;
                // A retired particle must leave the front list, otherwise the shader would still
                // see its slot as a chain end.
                RemoveFrontList(firstActiveParticle);

                firstActiveParticle++;

                if (firstActiveParticle >= settings.MaxParticles)
                {
                    firstActiveParticle = 0;
                }
            }
        }

        /// <summary>
        /// A retired slot becomes free only after three Draw calls since retirement, for example
        /// retired at count 10 and freed once the count reaches 13; uploads use NoOverwrite, so a
        /// slot is held back a few draws before it can be rewritten.
        /// </summary>
        protected override void FreeRetiredParticles()
        {
            while (firstRetiredParticle != firstActiveParticle)
            {
                int age = drawCounter - (int)particles[firstRetiredParticle * 4].Time;
                
                if (age < 3)
                {
                    break;
                }

                firstRetiredParticle++;

                if (firstRetiredParticle >= settings.MaxParticles)
                {
                    firstRetiredParticle = 0;
                }
            }
        }

        /// <summary>
        /// The event is held for the whole draw, so AddParticleThread cannot move the ring markers
        /// while buffers are uploaded and drawn.
        /// </summary>
        public override void Draw(GameTime gameTime, AsCamera camera)
        {
            ThreadEventWaitOne();
            // After a device reset the whole CPU array is uploaded again, which covers every slot
            // whatever its state.
            if (vertexBuffer.IsContentLost)
            {
                vertexBuffer.SetData(particles);
            }

            if (firstNewParticle != firstFreeParticle)
            {
                AddNewParticlesToVertexBuffer();
            }

            // With no active particles no render state is touched, but drawCounter below still
            // advances.
            if (firstActiveParticle != firstFreeParticle)
            {
                BraveFen.game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                BraveFen.game.GraphicsDevice.BlendState = settings.GetBlendState();
                BraveFen.game.GraphicsDevice.DepthStencilState = settings.GetDepthStencilState();
                // Every sampler gets LinearClamp and every texture slot is unbound, so state left
                // by earlier draws doesn't reach this effect.
                for (int i = 0; i < 16; i++)
                {
                    BraveFen.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                    BraveFen.game.GraphicsDevice.Textures[i] = null;
                }

                effectViewParameter.SetValue(camera.ViewMatrix());
                effectProjectionParameter.SetValue(camera.ProjectionMatrix());
                effectTimeParameter.SetValue(currentTime);

                // ShaderDataTexture設定
                if (frontListTexture.Refresh)
                {
                    // The texture is rewritten only when the list changed and is not empty; with
                    // an empty list the count of 0 sent below is what the shader gets.
                    if (frontListNum > 0)
                    {
                        // Flipping first keeps the write off the texture bound last frame; if
                        // SetData throws, the next buffer is tried, up to TextureNum attempts.
                        frontListTexture.Flip();
                        for (int i = 0; i < frontListTexture.TextureNum; i++)
                        {
                            try
                            {
                                frontListTexture.Texture.SetData(frontListData);
                            }
                            catch (Exception)
                            {
                                frontListTexture.Flip();
                                continue;
                            }
                            break;
                        }
                    }
                    frontListTexture.Refresh = false;
                }
                // Binds whichever buffer is current after any flips, so the shader reads the
                // texture just written.
                effectFrontListTextureParameter.SetValue(frontListTexture.Texture);
                effectFrontListNumParameter.SetValue(frontListNum);

                BraveFen.game.GraphicsDevice.SetVertexBuffer(vertexBuffer);
                BraveFen.game.GraphicsDevice.Indices = indexBuffer;

                foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    // Example with MaxParticles 100, active 90 and free 5: the wrap branch draws
                    // slots 90 to 99 (40 vertices, 20 triangles, from index 540), then slots 0 to
                    // 4 (20 vertices, 10 triangles).
                    if (firstActiveParticle < firstFreeParticle)
                    {
                        BraveFen.game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                         0, firstActiveParticle * 4,
                                         (firstFreeParticle - firstActiveParticle) * 4,
                                         firstActiveParticle * 6,
                                         (firstFreeParticle - firstActiveParticle) * 2);
                    }
                    else
                    {
                        BraveFen.game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                         0, firstActiveParticle * 4,
                                         (settings.MaxParticles - firstActiveParticle) * 4,
                                         firstActiveParticle * 6,
                                         (settings.MaxParticles - firstActiveParticle) * 2);

                        if (firstFreeParticle > 0)
                        {
                            BraveFen.game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                             0, 0,
                                             firstFreeParticle * 4,
                                             0,
                                             firstFreeParticle * 2);
                        }
                    }
                }

                // Unbinds the vertex buffer and puts back the default cull and depth states; the
                // blend state set above is left as it is.
                BraveFen.game.GraphicsDevice.SetVertexBuffer(null);
                BraveFen.game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                BraveFen.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }

            // Counts every Draw call, drawn or not; FreeRetiredParticles measures its delay with
            // it.
            drawCounter++;
            ThreadEventSet();
        }

        /// <summary>
        /// Each slot is four vertices, so slot n starts at byte n * 4 * stride; a range that wraps
        /// past the last slot is split into two uploads.
        /// </summary>
        protected void AddNewParticlesToVertexBuffer()
        {

            int stride = ParticleSystemLaserVertex.VertexDecl.VertexStride;
            // If the new particles are all in one consecutive range,
            // we can upload them all in a single call.
            if (firstNewParticle < firstFreeParticle)
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                              firstNewParticle * 4,
                                              (firstFreeParticle - firstNewParticle) * 4,
                                              stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                // If the new particle range wraps past the end of the queue
                // back to the start, we must split them over two upload calls.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                        firstNewParticle * 4,
                                        (settings.MaxParticles - firstNewParticle) * 4,
                                        stride, SetDataOptions.NoOverwrite);

                if (firstFreeParticle > 0)
                {
                    vertexBuffer.SetData(0, particles,
                                              0, firstFreeParticle * 4,
                                              stride, SetDataOptions.NoOverwrite);
                }
            }
            // Marks every new slot as uploaded, so the next Draw does not send it again.
            firstNewParticle = firstFreeParticle;
        }

        /// <summary>
        /// Scale defaults to 1 and addFrontList to true in the shorter overloads.
        /// </summary>
        public int AddParticle(Vector3 position, Vector3 velocity, Vector3 front, int connectIndex)
        {
            return AddParticle(position, velocity, front, 1f, connectIndex);
        }

        public int AddParticle(Vector3 position, Vector3 velocity, Vector3 front, float scale, int connectIndex)
        {
            return AddParticle(position, velocity, front, scale, connectIndex, true);
        }

        /// <summary>
        /// Returns the slot used, or -1 when the ring is full. One slot always stays empty: with
        /// MaxParticles 100, free 99 and retired 0, the next index 0 equals retired, so the call
        /// fails.
        /// </summary>
        public int AddParticle(Vector3 position, Vector3 velocity, Vector3 front, float scale, int connectIndex, bool addFrontList)
        {
            int nextFreeParticle = firstFreeParticle + 1;
            if (nextFreeParticle >= settings.MaxParticles)
                nextFreeParticle = 0;
            if (nextFreeParticle == firstRetiredParticle)
                return -1;

            // The random speed is uniform between the min and max, added at a random angle in the
            // XZ plane; when min equals max nothing is added, even if both are nonzero.
            velocity *= settings.EmitterVelocitySensitivity;
            if (settings.MinHorizontalVelocity != settings.MaxHorizontalVelocity)
            {
                float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
                double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
                velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
                velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            }
            if (settings.MinVerticalVelocity != settings.MaxVerticalVelocity)
                velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            float randomValue = 0f;

            int vertexIndex = firstFreeParticle * 4;
            // Position and scale, and velocity and random value, are packed into half floats and
            // copied to all four vertices, so each corner carries the full particle state.
            HalfVector4 positionScale = new HalfVector4(position.X, position.Y, position.Z, scale);
            HalfVector4 velocityRandom = new HalfVector4(velocity.X, velocity.Y, velocity.Z, randomValue);
            for (int i = 0; i < 4; i++)
            {
                particles[vertexIndex + i].Position_Scale = positionScale;
                particles[vertexIndex + i].Velocity_Random = velocityRandom;
                particles[vertexIndex + i].Time = currentTime;
                // By default each vertex points at its own vertex index; a joined quad overrides
                // vertices 0 and 3 below.
                particles[vertexIndex + i].IndexBufferIndex = vertexIndex + i;
            }

            // 軸と回転
            Vector3 nFront = front;

            // A zero front vector is not normalized, because dividing by a zero length would give
            // NaN; such particles get axis UnitZ with angle 0 instead.
            if (nFront.LengthSquared() > 0)
            {
                nFront.Normalize();
                Vector3 rotateAxis;
                float rotate;
                // Stores the axis and angle that AsCollision.GetA2BRotate returns for turning
                // UnitX onto the normalized front direction.
                AsCollision.GetA2BRotate(Vector3.UnitX, nFront, out rotateAxis, out rotate);
                HalfVector4 rotateValue = new HalfVector4(rotateAxis.X, rotateAxis.Y, rotateAxis.Z, rotate);
                for (int i = 0; i < 4; i++)
                {
                    particles[vertexIndex + i].Axis_Rotate = rotateValue;
                }
            }
            else
            {
                HalfVector4 rotateValue = new HalfVector4(Vector3.UnitZ.X, Vector3.UnitZ.Y, Vector3.UnitZ.Z, 0f);
                for (int i = 0; i < 4; i++)
                {
                    particles[vertexIndex + i].Axis_Rotate = rotateValue;
                }
            }

            // 連結
            bool enableConnect = false;
            // A join is allowed only when connectIndex is a live slot from active up to free, wrap
            // included, which also covers new slots not yet uploaded. Example: MaxParticles 100,
            // active 90, free 5 accepts 90 to 99 and 0 to 4.
            if (connectIndex >= 0)
            {
                if (firstActiveParticle <= firstFreeParticle)
                {
                    enableConnect = (connectIndex >= firstActiveParticle && connectIndex < firstFreeParticle);
                }
                else
                {
                    enableConnect = (connectIndex >= firstActiveParticle && connectIndex < settings.MaxParticles || connectIndex >= 0 && connectIndex < firstFreeParticle);
                }
            }
            // An unjoined quad gets Y corners of 0; the test at the joined-slot check reads that
            // zero Y to tell a chain start from a joined quad.
            if (connectIndex < 0 || !enableConnect)
            {
                particles[vertexIndex].Corner = new Short2(-CornerRate / 2f, 0f);
                particles[vertexIndex + 1].Corner = new Short2(CornerRate / 4f, 0f);
                particles[vertexIndex + 2].Corner = new Short2(CornerRate / 4f, 0f);
                particles[vertexIndex + 3].Corner = new Short2(-CornerRate / 2f, 0f);

                particles[vertexIndex].TexCood = new Short2(0f, -1f);
                particles[vertexIndex + 1].TexCood = new Short2(0f, -1f);
                particles[vertexIndex + 2].TexCood = new Short2(0f, 1f);
                particles[vertexIndex + 3].TexCood = new Short2(0f, 1f);

                if (addFrontList)
                {
                    AddFrontList(firstFreeParticle);
                }
            }
            else
            {
                // A joined quad keeps full-height Y corners, which marks it as joined for any
                // later particle that joins onto it.
                particles[vertexIndex].Corner = new Short2(-CornerRate / 2f, -CornerRate / 2f);
                particles[vertexIndex + 1].Corner = new Short2(CornerRate / 4f, -CornerRate / 2f);
                particles[vertexIndex + 2].Corner = new Short2(CornerRate / 4f, CornerRate / 2f);
                particles[vertexIndex + 3].Corner = new Short2(-CornerRate / 2f, CornerRate / 2f);

                int connect = connectIndex * 4;
                // When the joined particle is itself joined (any nonzero Y corner), this quad's
                // vertices 0 and 3 take the IndexBufferIndex of its vertices 1 and 2; when it is a
                // chain start, vertices 0 and 3 get texture X of 1 instead.
                if (particles[connect].Corner.ToVector2().Y != 0 ||
                    particles[connect + 1].Corner.ToVector2().Y != 0 ||
                    particles[connect + 2].Corner.ToVector2().Y != 0 ||
                    particles[connect + 3].Corner.ToVector2().Y != 0)
                {
                    particles[vertexIndex].TexCood = new Short2(0f, -1f);
                    particles[vertexIndex + 1].TexCood = new Short2(0f, -1f);
                    particles[vertexIndex + 2].TexCood = new Short2(0f, 1f);
                    particles[vertexIndex + 3].TexCood = new Short2(0f, 1f);

                    particles[vertexIndex].IndexBufferIndex = particles[connect + 1].IndexBufferIndex;
                    particles[vertexIndex + 3].IndexBufferIndex = particles[connect + 2].IndexBufferIndex;
                }
                else
                {
                    particles[vertexIndex].TexCood = new Short2(1f, -1f);
                    particles[vertexIndex + 1].TexCood = new Short2(0f, -1f);
                    particles[vertexIndex + 2].TexCood = new Short2(0f, 1f);
                    particles[vertexIndex + 3].TexCood = new Short2(1f, 1f);
                }

                // The joined particle is no longer a chain end, so the new slot takes its place in
                // the front list.
                if (addFrontList)
                {
                    RemoveFrontList(connectIndex);
                    AddFrontList(firstFreeParticle);
                }
            }

            // The slot is captured before firstFreeParticle moves, so the caller gets the index
            // that was just filled.
            int pIndex = firstFreeParticle;
            firstFreeParticle = nextFreeParticle;

            return pIndex;
        }

        public int AddParticleThread(Vector3 position, Vector3 velocity, Vector3 front, int connectIndex)
        {
            return AddParticleThread(position, velocity, front, 1f, connectIndex);
        }

        public int AddParticleThread(Vector3 position, Vector3 velocity, Vector3 front, float scale, int connectIndex)
        {
            return AddParticleThread(position, velocity, front, scale, connectIndex, true);
        }

        /// <summary>
        /// Runs AddParticle under the same event Draw holds, so the ring markers don't change
        /// during a draw.
        /// </summary>
        public int AddParticleThread(Vector3 position, Vector3 velocity, Vector3 front, float scale, int connectIndex, bool addFrontList)
        {
            ThreadEventWaitOne();
            int retIndex = AddParticle(position, velocity, front, scale, connectIndex, addFrontList);
            ThreadEventSet();
            return retIndex;
        }

        public override void ClearParticle()
        {
            ThreadEventWaitOne();
            // Active and unuploaded particles go straight back to the free range; retired ones
            // still wait the retirement delay before their slots are reused.
            firstFreeParticle = firstNewParticle = firstActiveParticle;
            ClearFrontList();
            ThreadEventSet();
        }

        /// <summary>
        /// Adds nothing once the list is nearly full: with 128 entries a count of 127 gives 128
        /// &gt;= 128, so at most 127 indices are kept.
        /// </summary>
        private void AddFrontList(int index)
        {
            if (frontListNum + 1 >= frontListData.Length)
            {
                return;
            }

            frontListData[frontListNum++] = index;

            frontListTexture.Refresh = true;
        }

        /// <summary>
        /// Removes the first match by moving the last entry into its place, so the order of the
        /// list changes; only the first frontListNum entries are meaningful afterwards.
        /// </summary>
        private void RemoveFrontList(int index)
        {
            for (int i = 0; i < frontListNum; i++)
            {
                if (frontListData[i] == index)
                {
                    if (i < frontListNum - 1)
                    {
                        frontListData[i] = frontListData[frontListNum - 1];
                    }
                    else
                    {
                        frontListData[i] = -1f;
                    }
                    frontListNum--;
                    frontListTexture.Refresh = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Resets every entry to -1 and the count to 0.
        /// </summary>
        private void ClearFrontList()
        {
            for (int i = 0; i < frontListData.Length; i++)
            {
                frontListData[i] = -1f;
            }
            frontListNum = 0;
        }

        /// <summary>
        /// Vertex layout for one laser corner; the element offsets assume the fields stay in this
        /// order, and the stride comes from Marshal.SizeOf, so it includes any padding the runtime
        /// adds after the last field.
        /// </summary>
        public struct ParticleSystemLaserVertex : IVertexType
        {
            public HalfVector4 Position_Scale;
            public HalfVector4 Velocity_Random;
            public HalfVector4 Axis_Rotate;
            public float Time;
            public Short2 Corner;
            public Short2 TexCood;
            public Short2 Index;
            public float IndexBufferIndex;

            public static readonly VertexDeclaration VertexDecl = new VertexDeclaration
                (
                    System.Runtime.InteropServices.Marshal.SizeOf(typeof(ParticleSystemLaserVertex)),
                    new VertexElement(0, VertexElementFormat.HalfVector4, VertexElementUsage.Position, 0),
                    new VertexElement(8, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 0),
                    new VertexElement(16, VertexElementFormat.HalfVector4, VertexElementUsage.Normal, 1),
                    new VertexElement(24, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0),
                    new VertexElement(28, VertexElementFormat.Short2, VertexElementUsage.Position, 1),
                    new VertexElement(32, VertexElementFormat.Short2, VertexElementUsage.TextureCoordinate, 1),
                    new VertexElement(36, VertexElementFormat.Short2, VertexElementUsage.Color, 0),
                    new VertexElement(40, VertexElementFormat.Single, VertexElementUsage.BlendIndices, 0)
                );

            public VertexDeclaration VertexDeclaration
            {
                get { return VertexDecl; }
            }
        }
    }
}
