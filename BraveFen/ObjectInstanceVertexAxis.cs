/*
 * Per-instance vertex data that packs a position with a scale and a rotation axis with an angle
 * into two float4 values, which the declaration exposes as texture coordinate channels 1 and 2.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public struct ObjectInstanceVertexAxis : IVertexType
    {
        public Vector3 Position;
        public float Scale;
        public Vector3 RotateAxis;
        public float Rotation;

        /// <summary>
        /// Position and Scale fill bytes 0 to 15 and RotateAxis and Rotation fill 16 to 31, so each
        /// element offset depends on the field order above.
        /// </summary>
        public static readonly VertexDeclaration VertexDecl =
        new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 2)
        );

        public VertexDeclaration VertexDeclaration
        {
            get { return VertexDecl; }
        }
    }
}
