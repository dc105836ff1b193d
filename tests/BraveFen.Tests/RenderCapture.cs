using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen.Tests
{
    /// <summary>
    /// Draws into a fresh 640x360 render target, cleared black, through a camera placed so that
    /// one world unit on the z=0 plane is one pixel: world (x, y) lands on pixel (320 + x, 180 - y).
    /// </summary>
    public class RenderCapture
    {
        public const int Width = 640;
        public const int Height = 360;
        public Color[] Pixels = new Color[Width * Height];

        public RenderCapture(Action<AsCamera> draw)
        {
            GraphicsDevice device = BraveFen.game.GraphicsDevice;
            AsCamera camera = new AsCamera();
            camera.pos = new Vector3(0, 0, Height / 2 / (float)Math.Tan(camera.fieldOfView / 2));
            using (RenderTarget2D target = new RenderTarget2D(device, Width, Height))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                draw(camera);
                device.SetRenderTarget(null);
                target.GetData(Pixels);
            }
        }

        public Color At(int x, int y)
        {
            return Pixels[y * Width + x];
        }

        /// <summary>
        /// The smallest rectangle holding every pixel that is not black.
        /// </summary>
        public Rectangle LitBounds()
        {
            int minX = Width, minY = Height, maxX = -1, maxY = -1;
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    if (At(x, y) != Color.Black)
                    {
                        minX = Math.Min(minX, x);
                        maxX = Math.Max(maxX, x);
                        minY = Math.Min(minY, y);
                        maxY = Math.Max(maxY, y);
                    }
                }
            }
            return new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        }
    }
}
