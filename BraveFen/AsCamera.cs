using Microsoft.Xna.Framework;

namespace BraveFen
{
    /// <summary>
    /// Perspective camera: view and projection come from its own position, target and lens.
    /// </summary>
    public class AsCamera
    {
        public Vector3 pos = new Vector3(0, 0, 1000);
        public Vector3 target = Vector3.Zero;
        public Vector3 up = Vector3.Up;
        public float fieldOfView = MathHelper.PiOver4;
        public float aspectRatio = 16.0f / 9.0f;
        public float nearPlane = 1.0f;
        public float farPlane = 10000.0f;

        public Matrix ViewMatrix()
        {
            return Matrix.CreateLookAt(pos, target, up);
        }

        public Matrix ProjectionMatrix()
        {
            return Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane);
        }
    }
}
