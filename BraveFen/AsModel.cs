/*
 * Wraps an XNA Model for drawing without animation and computes its bounding volumes from vertex
 * data. The Model constructor copies the absolute bone transforms first. It then reads every mesh
 * part's positions through GetVertexPositionList, which matches the vertex buffer's declaration
 * against the nested vertex structs and moves the positions into model space with the mesh's
 * parent bone. A running min/max over those positions gives BoundingBox and BoundingSphere. Every
 * Draw overload ends in Draw(world, view, projection), which sets matrices on each mesh effect
 * before DrawMeshPart issues the draw calls, and pos, rot and scale feed WorldMatrix when no world
 * matrix is passed.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
  /// <summary>
  /// Class for XNA3D model object.
  /// The class doesn't support for model animation.
  /// </summary>
  public class AsModel
  {
    /// <summary>
    /// Set by the Model constructor from bone-transformed vertex positions, so it is in model space
    /// and ignores pos, rot and scale.
    /// </summary>
    public BoundingSphere BoundingSphere { get; protected set; }
    public BoundingBox BoundingBox { get; protected set; }
    public Model model;
    /// <summary>
    /// One entry per bone, indexed by Bone.Index; both Draw and GetVertexPositionList read the
    /// entry of each mesh's parent bone.
    /// </summary>
    public Matrix[] absoluteBoneTransforms;
    // buffers for calculations
    public Vector3 pos;
    /// <summary>
    /// pos, rot and scale are combined only by WorldMatrix, so changing them affects only the Draw
    /// overloads that take no world matrix.
    /// </summary>
    public Quaternion rot;
    public Vector3 scale;

    /// <summary>
    /// Leaves model and absoluteBoneTransforms null, so a model must be assigned before any Draw
    /// call, and both bounding properties stay at their default values.
    /// </summary>
    public AsModel()
    {
      pos = Vector3.Zero;
      rot = Quaternion.Identity;
      scale = Vector3.One;
    }

    public AsModel(Model m)
    {
      model = m;
      // The array must be filled before the vertex loop below, because GetVertexPositionList
      // applies these transforms only when the array is non-null.
      absoluteBoneTransforms = new Matrix[model.Bones.Count];
      model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
      // バウンディングボックスからバウンディングスフィアを生成
      BoundingSphere = new BoundingSphere();
      // Starting min at float.MaxValue and max at float.MinValue lets the first vertex replace
      // every component; if the model has no vertices these start values are kept.
      Vector3 minVertex = new Vector3(float.MaxValue);
      Vector3 maxVertex = new Vector3(float.MinValue);
      foreach (ModelMesh mesh in model.Meshes)
      {
        foreach (ModelMeshPart part in mesh.MeshParts)
        {
          Vector3[] vertexList = GetVertexPositionList(mesh, part);
          foreach (Vector3 vertex in vertexList)
          {
            if (minVertex.X > vertex.X) minVertex.X = vertex.X;
            if (minVertex.Y > vertex.Y) minVertex.Y = vertex.Y;
            if (minVertex.Z > vertex.Z) minVertex.Z = vertex.Z;
            if (maxVertex.X < vertex.X) maxVertex.X = vertex.X;
            if (maxVertex.Y < vertex.Y) maxVertex.Y = vertex.Y;
            if (maxVertex.Z < vertex.Z) maxVertex.Z = vertex.Z;
          }
        }
      }
      {
        // r is half the box diagonal, so the sphere is centred on the box and passes through its
        // corners; for min (0,0,0) and max (2,2,2), r is (1,1,1), the centre is (1,1,1) and the
        // radius is √3 ≈ 1.732.
        Vector3 r = (maxVertex - minVertex) / 2.0f;
        BoundingSphere = new BoundingSphere(minVertex + r, r.Length());
        BoundingBox = new BoundingBox(minVertex, maxVertex);
        // Resets the placement fields, because this constructor does not chain to the
        // parameterless one.
        pos = Vector3.Zero;
        rot = Quaternion.Identity;
        scale = Vector3.One;
      }
    }

    /// <summary>
    /// XNA uses row vectors, so this product scales first, then rotates, then translates; with
    /// scale 2, no rotation and pos (10,0,0), the point (1,0,0) becomes (2,0,0) and then (12,0,0).
    /// </summary>
    public Matrix WorldMatrix()
    {
      return Matrix.CreateScale(scale)
        * Matrix.CreateFromQuaternion(rot)
        * Matrix.CreateTranslation(pos);
    }

    // draw a single mesh part using its own effect
    public virtual void DrawMeshPart(ModelMeshPart meshPart)
    {
      // The device is taken from the part's effect, so every part must have an effect bound to a
      // device.
      GraphicsDevice device = meshPart.Effect.GraphicsDevice;
      device.Indices = meshPart.IndexBuffer;
      // The vertex buffer is bound at VertexOffset, so the index values are relative to that
      // offset and the base vertex passed below is 0.
      device.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
      // Each pass of the current technique is applied and followed by its own draw call, so a
      // multi-pass effect draws the part once per pass.
      foreach (EffectPass pass in meshPart.Effect.CurrentTechnique.Passes)
      {
        pass.Apply();
        // Draws PrimitiveCount triangles, reading indices from StartIndex and spanning NumVertices
        // vertices from the bound offset.
        device.DrawIndexedPrimitives(
          PrimitiveType.TriangleList, 0, 0,
          meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
      }
    }

    public virtual void Draw(AsCamera camera)
    {
      // Uses the model's own placement and the camera's current view and projection.
      Draw(WorldMatrix(), camera.ViewMatrix(), camera.ProjectionMatrix());
    }

    /// <summary>
    /// The caller's world matrix replaces WorldMatrix, so pos, rot and scale are ignored here.
    /// </summary>
    public virtual void Draw(Matrix world, AsCamera camera)
    {
      Draw(world, camera.ViewMatrix(), camera.ProjectionMatrix());
    }

    /// <summary>
    /// Lets callers supply view and projection without a camera while still using pos, rot and
    /// scale.
    /// </summary>
    public virtual void Draw(Matrix view, Matrix projection)
    {
      Draw(WorldMatrix(), view, projection);
    }

    public virtual void Draw(Matrix world, Matrix view, Matrix projection)
    {
      // Draw the model, using the specified matrices.
      foreach (ModelMesh mesh in model.Meshes)
      {
        // The cast below throws InvalidCastException for any effect that does not implement
        // IEffectMatrices, so every effect on the model must provide World, View and Projection.
        foreach (Effect effect in mesh.Effects)
        {
          // Let's use matrices from the typical effect set.
          IEffectMatrices matrices = (IEffectMatrices)effect;
          // The bone transform comes first, so the mesh is placed within the model and then the
          // whole model is placed in the world.
          matrices.World = absoluteBoneTransforms[mesh.ParentBone.Index] * world;
          matrices.View = view;
          matrices.Projection = projection;
        }

        // Then draw the mesh with this effect.
        foreach (ModelMeshPart part in mesh.MeshParts)
        {
          // All effects of the mesh have their matrices set before its first part is drawn;
          // DrawMeshPart is virtual, so subclasses can change how each part is drawn.
          DrawMeshPart(part);
        }
      }
    }

    // 頂点構成を比較するメソッド
    public static bool VertexDeclarationCheck(
      VertexDeclaration a, VertexDeclaration b)
    {
      // Two declarations match only when they have the same number of elements and each pair is
      // equal in the same position, so the element order matters as much as the offsets, formats
      // and usages.
      VertexElement[] ae = a.GetVertexElements();
      VertexElement[] be = b.GetVertexElements();
      if (ae.Length != be.Length) return false;
      for (int i = 0; i < ae.Length; i++)
      {
        if (ae[i] != be[i]) return false;
      }
      return true;
    }

    // 頂点リストを返すメソッド
    public Vector3[] GetVertexPositionList(ModelMesh mesh, ModelMeshPart meshPart)
    {
      // Each branch below tries one layout and the first match wins; it reads the whole vertex
      // buffer, not only the range the part draws, so parts that share a buffer each return every
      // vertex in it.
      Vector3[] vertexPositionList = null;
      if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormal.VertexDeclaration))
      {
        // GetData fills the struct array byte for byte, so the struct's field order and sizes must
        // agree with the offsets in its VertexDeclaration.
        MqVertexPositionNormal[] vertexList =
          new MqVertexPositionNormal[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormal>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormalColor.VertexDeclaration))
      {
        MqVertexPositionNormalColor[] vertexList =
          new MqVertexPositionNormalColor[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormalColor>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormalTextureCoordinate.VertexDeclaration))
      {
        MqVertexPositionNormalTextureCoordinate[] vertexList =
          new MqVertexPositionNormalTextureCoordinate[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormalTextureCoordinate>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormalTextureCoordinateColor.VertexDeclaration))
      {
        MqVertexPositionNormalTextureCoordinateColor[] vertexList =
          new MqVertexPositionNormalTextureCoordinateColor[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormalTextureCoordinateColor>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormalTextureCoordinateTangentBinormal.VertexDeclaration))
      {
        MqVertexPositionNormalTextureCoordinateTangentBinormal[] vertexList =
          new MqVertexPositionNormalTextureCoordinateTangentBinormal[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormalTextureCoordinateTangentBinormal>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormalTextureCoordinateColorTangentBinormal.VertexDeclaration))
      {
        MqVertexPositionNormalTextureCoordinateColorTangentBinormal[] vertexList =
          new MqVertexPositionNormalTextureCoordinateColorTangentBinormal[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormalTextureCoordinateColorTangentBinormal>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormalTextureCoordinateBlend.VertexDeclaration))
      {
        MqVertexPositionNormalTextureCoordinateBlend[] vertexList =
          new MqVertexPositionNormalTextureCoordinateBlend[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormalTextureCoordinateBlend>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else if (VertexDeclarationCheck(
        meshPart.VertexBuffer.VertexDeclaration,
        MqVertexPositionNormalTextureCoordinateColorBlend.VertexDeclaration))
      {
        MqVertexPositionNormalTextureCoordinateColorBlend[] vertexList =
          new MqVertexPositionNormalTextureCoordinateColorBlend[meshPart.VertexBuffer.VertexCount];
        meshPart.VertexBuffer.GetData<MqVertexPositionNormalTextureCoordinateColorBlend>(vertexList);
        vertexPositionList = new Vector3[meshPart.VertexBuffer.VertexCount];
        for (int i = 0; i < meshPart.VertexBuffer.VertexCount; i++)
          vertexPositionList[i] = vertexList[i].Position;
      }
      else
      {
        // Reached when the buffer matches none of the eight layouts; the exception stops the
        // constructor, so a model with any other vertex format cannot be wrapped.
        throw new System.ArgumentNullException("頂点構造が一致しませんでした");
      }

      // In the Model constructor this array is already filled, so the returned positions are in
      // model space; when it is null they stay in mesh-local space.
      if (absoluteBoneTransforms != null)
      {
        // Every position in one part uses the same parent-bone transform, because the transform
        // belongs to the mesh, not to single vertices.
        for (int i = 0; i < vertexPositionList.Length; i++)
          vertexPositionList[i] = Vector3.Transform(
            vertexPositionList[i], absoluteBoneTransforms[mesh.ParentBone.Index]);
      }
      return vertexPositionList;
    } // end GetVertexPositionList

    #region プリミティブ構造体宣言文
    /// <summary>
    /// Every layout starts with Position at offset 0 and Normal at offset 12; the offsets are in
    /// bytes, so sizeof(float) * 3 is 12.
    /// </summary>
    public struct MqVertexPositionNormal
    {
      public Vector3 Position;
      public Vector3 Normal;
      /// <summary>
      /// The getter builds a new declaration on each read, which works with VertexDeclarationCheck
      /// because it compares elements by value.
      /// </summary>
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[2];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    public struct MqVertexPositionNormalColor
    {
      public Vector3 Position;
      public Vector3 Normal;
      public Color Color;
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[3];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          // Color is packed into 4 bytes at offset 24, so this layout is 28 bytes long.
          elem[2] = new VertexElement(
            sizeof(float) * 6,
            VertexElementFormat.Color,
            VertexElementUsage.Color, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    public struct MqVertexPositionNormalTextureCoordinate
    {
      public Vector3 Position;
      public Vector3 Normal;
      public Vector2 TextureCoordinate;
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[3];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          // The texture coordinate fills bytes 24 to 31, so the fields after it start at offset
          // 32.
          elem[2] = new VertexElement(
            sizeof(float) * 6,
            VertexElementFormat.Vector2,
            VertexElementUsage.TextureCoordinate, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    public struct MqVertexPositionNormalTextureCoordinateColor
    {
      public Vector3 Position;
      public Vector3 Normal;
      public Vector2 TextureCoordinate;
      public Color Color;
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[4];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          elem[2] = new VertexElement(
            sizeof(float) * 6,
            VertexElementFormat.Vector2,
            VertexElementUsage.TextureCoordinate, 0);
          // Color sits at offset 32 and ends the 36-byte layout.
          elem[3] = new VertexElement(
            sizeof(float) * 8,
            VertexElementFormat.Color,
            VertexElementUsage.Color, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    public struct MqVertexPositionNormalTextureCoordinateTangentBinormal
    {
      public Vector3 Position;
      public Vector3 Normal;
      public Vector2 TextureCoordinate;
      public Vector3 Tangent;
      public Vector3 Binormal;
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[5];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          elem[2] = new VertexElement(
            sizeof(float) * 6,
            VertexElementFormat.Vector2,
            VertexElementUsage.TextureCoordinate, 0);
          // Tangent starts right after the 8-byte texture coordinate, at offset 32, and Binormal
          // follows 12 bytes later at offset 44.
          elem[3] = new VertexElement(
            sizeof(float) * 8,
            VertexElementFormat.Vector3,
            VertexElementUsage.Tangent, 0);
          elem[4] = new VertexElement(
            sizeof(float) * 11,
            VertexElementFormat.Vector3,
            VertexElementUsage.Binormal, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    public struct MqVertexPositionNormalTextureCoordinateColorTangentBinormal
    {
      public Vector3 Position;
      public Vector3 Normal;
      public Vector2 TextureCoordinate;
      public Color Color;
      public Vector3 Tangent;
      public Vector3 Binormal;
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[6];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          elem[2] = new VertexElement(
            sizeof(float) * 6,
            VertexElementFormat.Vector2,
            VertexElementUsage.TextureCoordinate, 0);
          // Color takes only 4 bytes at offset 32, so Tangent starts at offset 36 (nine floats)
          // and Binormal at offset 48.
          elem[3] = new VertexElement(
            sizeof(float) * 8,
            VertexElementFormat.Color,
            VertexElementUsage.Color, 0);
          elem[4] = new VertexElement(
            sizeof(float) * 9,
            VertexElementFormat.Vector3,
            VertexElementUsage.Tangent, 0);
          elem[5] = new VertexElement(
            sizeof(float) * 12,
            VertexElementFormat.Vector3,
            VertexElementUsage.Binormal, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    public struct MqVertexPositionNormalTextureCoordinateBlend
    {
      public Vector3 Position;
      public Vector3 Normal;
      public Vector2 TextureCoordinate;
      public Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 BlendIndices;
      public Vector4 BlendWeight;
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[5];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          elem[2] = new VertexElement(
            sizeof(float) * 6,
            VertexElementFormat.Vector2,
            VertexElementUsage.TextureCoordinate, 0);
          // The Byte4 blend indices take 4 bytes at offset 32, which puts BlendWeight at offset
          // 36, for a 52-byte layout.
          elem[3] = new VertexElement(
            sizeof(float) * 8,
            VertexElementFormat.Byte4,
            VertexElementUsage.BlendIndices, 0);
          elem[4] = new VertexElement(
            sizeof(float) * 9,
            VertexElementFormat.Vector4,
            VertexElementUsage.BlendWeight, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    public struct MqVertexPositionNormalTextureCoordinateColorBlend
    {
      public Vector3 Position;
      public Vector3 Normal;
      public Vector2 TextureCoordinate;
      public Color Color;
      public Microsoft.Xna.Framework.Graphics.PackedVector.Byte4 BlendIndices;
      public Vector4 BlendWeight;
      public static VertexDeclaration VertexDeclaration
      {
        get
        {
          VertexElement[] elem = new VertexElement[6];
          elem[0] = new VertexElement(
            0,
            VertexElementFormat.Vector3,
            VertexElementUsage.Position, 0);
          elem[1] = new VertexElement(
            sizeof(float) * 3,
            VertexElementFormat.Vector3,
            VertexElementUsage.Normal, 0);
          elem[2] = new VertexElement(
            sizeof(float) * 6,
            VertexElementFormat.Vector2,
            VertexElementUsage.TextureCoordinate, 0);
          // Color at offset 32 and Byte4 at offset 36 each take 4 bytes, so BlendWeight starts at
          // offset 40 (ten floats).
          elem[3] = new VertexElement(
            sizeof(float) * 8,
            VertexElementFormat.Color,
            VertexElementUsage.Color, 0);
          elem[4] = new VertexElement(
            sizeof(float) * 9,
            VertexElementFormat.Byte4,
            VertexElementUsage.BlendIndices, 0);
          elem[5] = new VertexElement(
            sizeof(float) * 10,
            VertexElementFormat.Vector4,
            VertexElementUsage.BlendWeight, 0);
          return new VertexDeclaration(elem);
        }
      }
    }
    #endregion
  }
}
