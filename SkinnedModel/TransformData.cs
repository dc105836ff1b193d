using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// One bone's local pose, kept as translation and rotation so poses can be lerped and
    /// slerped.
    /// </summary>
    public struct TransformData
    {
        public Vector3 Translation;
        public Quaternion Rotation;

        public TransformData(Vector3 translation, Quaternion rotation)
        {
            Translation = translation;
            Rotation = rotation;
        }

        /// <summary>
        /// The bone's local matrix: rotation, then translation.
        /// </summary>
        public Matrix Transform
        {
            get { return Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Translation); }
        }
    }
}
