/*
 * Checks that AsModel takes its bounding box and sphere from every vertex in a mesh's buffer after
 * the bone transforms. It also checks that AsModel reads each Mq vertex layout through its
 * matching struct, draws at its pos, and refuses any other layout. BuildModel fills a vertex and
 * index buffer by hand and hangs one mesh on a scaled child bone under a translated root.
 * WithPositions fills the Position field of any Mq struct from Corners by reflection, so the
 * single AssertBounds check serves every layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// An AsModel over a Model built in code: its bounds, its vertex layouts and its drawing.
    /// </summary>
    [Collection("Game")]
    public class AsModelTests
    {
        // A triangle in z=0, plus one point at z=20 that no index uses.
        static readonly Vector3[] Corners =
        {
            new Vector3(-50, -50, 0), new Vector3(50, -50, 0), new Vector3(0, 50, 0), new Vector3(0, 0, 20),
        };

        /// <summary>
        /// One mesh on a child bone scaled by 2, under a root bone moved 10 along X, so the
        /// vertices land at 2v + (10,0,0).
        /// </summary>
        static Model BuildModel<T>(T[] vertices, VertexDeclaration declaration) where T : struct
        {
            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            VertexBuffer vertexBuffer = new VertexBuffer(device, declaration, vertices.Length, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            // Only three indices, so the fourth corner is never drawn but still sits in the vertex
            // buffer; the expected bounds reach z=40 only through that vertex.
            IndexBuffer indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, 3, BufferUsage.None);
            indexBuffer.SetData(new short[] { 0, 2, 1 });
#pragma warning disable CS0618
            ModelMeshPart part = new ModelMeshPart();
#pragma warning restore CS0618
            part.VertexBuffer = vertexBuffer;
            part.IndexBuffer = indexBuffer;
            part.NumVertices = vertices.Length;
            part.PrimitiveCount = 1;
            ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
            // The effect is assigned after the ModelMesh is built, once the part has its mesh.
            // This puts the effect in the mesh's Effects list, where the skinned tests read
            // Effects[0].
            part.Effect = new BasicEffect(device);

            // The links run both ways: Parent and AddChild for the bones, AddMesh and ParentBone
            // for the mesh. The child's absolute transform is therefore scale 2, then translate 10
            // along X, so corner (50,-50,0) becomes (110,-100,0).
            ModelBone root = new ModelBone { Index = 0, Transform = Matrix.CreateTranslation(10, 0, 0) };
            ModelBone child = new ModelBone { Index = 1, Parent = root, Transform = Matrix.CreateScale(2) };
            root.AddChild(child);
            child.AddMesh(mesh);
            mesh.ParentBone = child;
            return new Model(device, new List<ModelBone> { root, child }, new List<ModelMesh> { mesh });
        }

        static T[] WithPositions<T>() where T : struct
        {
            T[] vertices = new T[Corners.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                // The struct is boxed so FieldInfo.SetValue changes the copy inside the box; the
                // cast back then stores that changed copy in the array. Setting the field on the
                // array element directly through reflection would only change a temporary copy.
                object vertex = vertices[i];
                typeof(T).GetField("Position").SetValue(vertex, Corners[i]);
                vertices[i] = (T)vertex;
            }
            return vertices;
        }

        static Model BuildModel<T>() where T : struct
        {
            // The Mq structs used here expose a static VertexDeclaration property, so GetValue
            // takes a null target.
            VertexDeclaration declaration = (VertexDeclaration)typeof(T).GetProperty("VertexDeclaration").GetValue(null);
            return BuildModel(WithPositions<T>(), declaration);
        }

        static void AssertBounds(AsModel model)
        {
            // Corners mapped by 2v+(10,0,0) give (-90,-100,0), (110,-100,0), (10,100,0) and
            // (10,0,40). Their minimum and maximum make this box, the sphere's centre is the box's
            // centre, and the radius is the half-diagonal, the length of (100,100,20), checked to
            // three decimals.
            Assert.Equal(new BoundingBox(new Vector3(-90, -100, 0), new Vector3(110, 100, 40)), model.BoundingBox);
            Assert.Equal(new Vector3(10, 0, 20), model.BoundingSphere.Center);
            Assert.Equal(Math.Sqrt(100 * 100 + 100 * 100 + 20 * 20), model.BoundingSphere.Radius, 3);
        }

        [Fact]
        public void BoundsComeFromBoneTransformedVerticesAndDrawRendersThere()
        {
            AsModel model = new AsModel(BuildModel<AsModel.MqVertexPositionNormal>());
            AssertBounds(model);

            // Moving pos 100 along -X shifts every transformed vertex by the same amount, giving
            // the triangle corners in the comment below.
            model.pos = new Vector3(-100, 0, 0);
            RenderCapture capture = new RenderCapture(camera => model.Draw(camera));

            // The triangle (-190,-100) (10,-100) (-90,100) covers pixels 130..329 by 80..279.
            Rectangle bounds = capture.LitBounds();
            Assert.InRange(bounds.Left, 129, 131);
            Assert.InRange(bounds.Right, 329, 331);
            Assert.InRange(bounds.Top, 79, 81);
            Assert.InRange(bounds.Bottom, 279, 281);
            // (230,230) lies well inside the lit triangle, and the plain BasicEffect fills it
            // white.
            Assert.Equal(Color.White, capture.At(230, 230));
        }

        public static IEnumerable<object[]> OtherMqLayouts()
        {
            yield return new object[] { BuildModel<AsModel.MqVertexPositionNormalColor>() };
            yield return new object[] { BuildModel<AsModel.MqVertexPositionNormalTextureCoordinate>() };
            yield return new object[] { BuildModel<AsModel.MqVertexPositionNormalTextureCoordinateColor>() };
            yield return new object[] { BuildModel<AsModel.MqVertexPositionNormalTextureCoordinateTangentBinormal>() };
            yield return new object[] { BuildModel<AsModel.MqVertexPositionNormalTextureCoordinateColorTangentBinormal>() };
            yield return new object[] { BuildModel<AsModel.MqVertexPositionNormalTextureCoordinateBlend>() };
            yield return new object[] { BuildModel<AsModel.MqVertexPositionNormalTextureCoordinateColorBlend>() };
        }

        /// <summary>
        /// DisableDiscoveryEnumeration leaves the models, which need the game's graphics device, to
        /// be built when the theory runs rather than during test discovery.
        /// </summary>
        [Theory]
        [MemberData(nameof(OtherMqLayouts), DisableDiscoveryEnumeration = true)]
        public void EachMqLayoutIsReadThroughItsOwnStruct(Model model)
        {
            AssertBounds(new AsModel(model));
        }

        [Fact]
        public void LayoutOutsideTheMqStructsIsRefused()
        {
            // VertexPositionColor has no normal, so its declaration matches none of the Mq
            // structs. ThrowsAny also accepts any exception derived from ArgumentException.
            VertexPositionColor[] vertices = new VertexPositionColor[Corners.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new VertexPositionColor(Corners[i], Color.White);
            }
            Model model = BuildModel(vertices, VertexPositionColor.VertexDeclaration);

            Assert.ThrowsAny<ArgumentException>(() => new AsModel(model));
        }
    }
}
