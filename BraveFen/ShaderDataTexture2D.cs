/*
 * Holds a ring of equal-sized textures used to pass a flat data array to a shader. Texture is the
 * current one and Flip moves to the next, so callers can write to a different texture than the one
 * bound before. Size is the texel count callers use to size their arrays, and Refresh is a flag
 * the caller sets and clears, true after construction.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public class ShaderDataTexture2D : IDisposable
    {
        private Texture2D[] textures;
        private int index;

        public Texture2D Texture
        {
            get
            {
                return textures[index];
            }
        }
        public int TextureNum
        {
            get
            {
                return textures.Length;
            }
        }
        public int Size
        {
            get
            {
                return Texture.Width * Texture.Height;
            }
        }
        public bool Refresh { get; set; }

        /// <summary>
        /// Rounds size to the smallest power of two not below it, with a minimum of 2; for example
        /// 100 becomes 128, which is 128x1, and 5000 becomes 8192, which is 2048x4 because the
        /// width is capped at 2048.
        /// </summary>
        public ShaderDataTexture2D(GraphicsDevice graphicsDevice, int size, SurfaceFormat format, int numberTextures)
        {
            int calcSize = 1;
            while ((float)size / calcSize > 2f)
            {
                calcSize *= 2;
            }
            calcSize *= 2;
            size = calcSize;

            int width = Math.Min(size, 2048);
            int height = (int)Math.Ceiling((float)size / width);

            textures = new Texture2D[numberTextures];
            for (int i = 0; i < textures.Length; i++)
            {
                textures[i] = new Texture2D(graphicsDevice, width, height, false, format);
            }

            Refresh = true;
        }

        public ShaderDataTexture2D(GraphicsDevice graphicsDevice, int size, SurfaceFormat format)
            : this(graphicsDevice, size, format, 2)
        {

        }

        /// <summary>
        /// Moves to the next texture and wraps to the first after the last.
        /// </summary>
        public void Flip()
        {
            index++;
            if (index >= textures.Length)
            {
                index = 0;
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] != null)
                {
                    textures[i].Dispose();
                    textures[i] = null;
                }
            }
        }
    }
}
