/*
 * Checks that AsSkinnedModel starts the first clip of the skinning data held in the Model's Tag
 * and switches clips on StartClip. It also checks that EndMotionRate reports progress, that
 * drawing places the quad at its animated pose, and that a Model without a Tag is refused.
 * MakeModel writes the vertex data as raw floats laid out to match the declaration. MakeSkinned
 * supplies the Tag through the Skeleton, Clip, Key and Pose helpers of AnimationPlayerTests.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Xunit;
using static BraveFen.Tests.AnimationPlayerTests;

namespace BraveFen.Tests
{
    /// <summary>
    /// AsSkinnedModel on a Model built in code: one 400 x 400 quad facing +Z, skinned wholly to
    /// bone 0, with clips "idle" (in place) and "walk" (moved 400 to -X).
    /// </summary>
    [Collection("Game")]
    public class AsSkinnedModelTests
    {
        /// <summary>
        /// The offsets add up to a 52-byte stride: 12 + 12 + 8 for position, normal and texture, 4
        /// for the four blend-index bytes and 16 for the weights. MakeModel writes exactly 13
        /// floats per vertex to match.
        /// </summary>
        private static readonly VertexDeclaration declaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(32, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
            new VertexElement(36, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0));

        private static Model MakeModel(object tag)
        {
            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            // Corners clockwise as seen from +Z; blend indices 0 (a zero float), weight 1 on bone 0.
            float[] corners = { -200, 200, 200, 200, 200, -200, -200, -200 };
            List<float> data = new List<float>();
            for (int i = 0; i < corners.Length; i += 2)
            {
                // Each corner gets position (x, y, 0), normal (0,0,1) toward +Z, texture (0,0),
                // then the blend-index float and the weights (1,0,0,0).
                data.AddRange(new float[] { corners[i], corners[i + 1], 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 });
            }
            VertexBuffer vertices = new VertexBuffer(device, declaration, 4, BufferUsage.None);
            // SetData takes the floats as raw bytes, so 4 vertices of 13 floats fill the buffer's
            // 4 × 52 bytes.
            vertices.SetData(data.ToArray());
            IndexBuffer indices = new IndexBuffer(device, IndexElementSize.SixteenBits, 6, BufferUsage.None);
            // Two triangles, (0,1,2) and (0,2,3), share the 0-2 diagonal and keep the corners'
            // clockwise order.
            indices.SetData(new short[] { 0, 1, 2, 0, 2, 3 });

            ModelMeshPart part = new ModelMeshPart { VertexBuffer = vertices, IndexBuffer = indices, NumVertices = 4, PrimitiveCount = 2 };
            ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
            // Radius 300 encloses every corner, each of which lies 200√2, about 283, from the
            // origin.
            mesh.BoundingSphere = new BoundingSphere(Vector3.Zero, 300);
            part.Effect = new SkinnedEffect(device);
            ModelBone bone = new ModelBone { Index = 0, Name = "root", Transform = Matrix.Identity };
            bone.AddMesh(mesh);
            mesh.ParentBone = bone;
            // Tag carries the skinning data the AsSkinnedModel constructor reads; MakeModel(null)
            // leaves it empty.
            return new Model(device, new List<ModelBone> { bone }, new List<ModelMesh> { mesh }) { Root = bone, Tag = tag };
        }

        private static AsSkinnedModel MakeSkinned()
        {
            return new AsSkinnedModel(MakeModel(Skeleton(new Dictionary<string, AnimationClip>
            {
                { "idle", Clip(Key(0, 0, Pose(0, 0, 0))) },
                { "walk", Clip(Key(0, 0, Pose(-400, 0, 0))) },
            })));
        }

        private static GameTime Frame(int ms)
        {
            // Only the elapsed part is nonzero, so each call models a single frame of the given
            // length.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
        }

        [Fact]
        public void StartsFirstClipAndFollowsStartedClip()
        {
            AsSkinnedModel skinned = MakeSkinned();
            Assert.True(skinned.CheckClip("idle"));
            // The untextured part gets the blank placeholder.
            Assert.NotNull(((SkinnedEffect)skinned.model.Meshes[0].Effects[0]).Texture);

            skinned.StartClip("walk");
            // After StartClip("walk"), a 250 ms update gives the EndMotionRate of 0.25 asserted
            // below.
            skinned.Update(Frame(250));

            Assert.True(skinned.CheckClip("walk"));
            Assert.False(skinned.CheckClip("idle"));
            Assert.Equal(0.25, skinned.EndMotionRate, 6);
        }

        [Fact]
        public void UpdateThenDrawRendersMeshAtItsAnimatedPose()
        {
            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            AsSkinnedModel skinned = MakeSkinned();
            skinned.StartClip("walk");
            skinned.Update(Frame(100));

            // Depth24 gives DepthStencilState.Default a depth buffer to test against, and 64 × 36
            // keeps the readback small.
            using (RenderTarget2D target = new RenderTarget2D(device, 64, 36, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;
                // CullCounterClockwise drops faces that appear counterclockwise, so the quad's
                // winding as the camera sees it decides whether anything is drawn at all.
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                skinned.Draw(new AsCamera());
                // The target is unbound before GetData, since a render target cannot be read while
                // it is set on the device.
                device.SetRenderTarget(null);

                Color[] pixels = new Color[64 * 36];
                target.GetData(pixels);
                int left = 0, right = 0;
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (pixels[i] != Color.Black)
                    {
                        // i % 64 is the pixel's column within a 64-wide row, so columns 0..31 form
                        // the left half.
                        if (i % 64 < 32) left++; else right++;
                    }
                }
                // The walk pose carries the quad wholly into the left half.
                Assert.True(left > 0);
                Assert.Equal(0, right);
            }
        }

        [Fact]
        public void ModelWithoutSkinningDataThrows()
        {
            // Without a Tag the model carries no skinning data, and the constructor throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new AsSkinnedModel(MakeModel(null)));
        }
    }
}
