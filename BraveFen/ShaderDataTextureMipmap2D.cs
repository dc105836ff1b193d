/*
 * Holds a chain of texture sets of decreasing size so a shader data array can go into the smallest
 * texture that fits. Each level holds numberTextures textures of one size, and each level halves
 * the height first, then the width, until it reaches 1x1. Flip(size) picks the level and advances
 * the texture index; Texture, TextureNum and Size then refer to that level's current texture. One
 * index is shared by every level, and LevelSize reads it at the level asked for. Refresh is a flag
 * the caller sets and clears, true after construction.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public class ShaderDataTextureMipmap2D : IDisposable
    {
        private Texture2D[][] textures;
        private int level;
        private int index;

        public Texture2D Texture
        {
            get
            {
                return textures[level][index];
            }
        }
        public int TextureNum
        {
            get
            {
                return textures[level].Length;
            }
        }
        public int Size
        {
            get
            {
                return Texture.Width * Texture.Height;
            }
        }
        public int LevelSize(int mipmapLevel)
        {
            return textures[mipmapLevel][index].Width * textures[mipmapLevel][index].Height;
        }
        public bool Refresh { get; set; }
        public int MipmapLevel
        {
            get
            {
                return level;
            }
        }
        public int MipmapNum
        {
            get
            {
                return textures.Length;
            }
        }
        
        /// <summary>
        /// Size is rounded exactly as in ShaderDataTexture2D: to the smallest power of two not
        /// below it, with a minimum of 2 and the width capped at 2048.
        /// </summary>
        public ShaderDataTextureMipmap2D(GraphicsDevice graphicsDevice, int size, SurfaceFormat format, int numberTextures)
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

            // calc mipmap level num
            int mipmapLevelNum = 1;
            if (width * height > 1)
            {
                int tmpWidth = width;
                int tmpHeight = height;
                while (tmpWidth * tmpHeight > 1)
                {
                    if (tmpHeight > 1)
                    {
                        tmpHeight = Math.Max(tmpHeight / 2, 1);
                    }
                    else
                    {
                        tmpWidth = Math.Max(tmpWidth / 2, 1);
                    }
                    mipmapLevelNum++;
                }
            }

            textures = new Texture2D[mipmapLevelNum][];
            for (int i = 0; i < mipmapLevelNum; i++)
            {
                textures[i] = new Texture2D[numberTextures];

                for (int j = 0; j < numberTextures; j++)
                {
                    textures[i][j] = new Texture2D(graphicsDevice, width, height, false, format);
                }

                // Halves in the same order as the counting loop above, so the last level built is
                // 1x1.
                if (height > 1)
                {
                    height = Math.Max(height / 2, 1);
                }
                else
                {
                    width = Math.Max(width / 2, 1);
                }
            }

            Refresh = true;
        }

        public ShaderDataTextureMipmap2D(GraphicsDevice graphicsDevice, int size, SurfaceFormat format)
            : this(graphicsDevice, size, format, 2)
        {

        }

        /// <summary>
        /// Searches from the smallest level up and picks the first whose texel count is strictly
        /// above size, or level 0 when none is. With levels of 128, 64, 32, 16, ... texels, a size
        /// of 20 picks 32, and a size of 32 picks 64.
        /// </summary>
        public void Flip(int size)
        {
            level = 0;
            for (int i = textures.Length - 1; i >= 0; i--)
            {
                int textureSize = textures[i][index].Width * textures[i][index].Height;
                if (size < textureSize)
                {
                    level = i;
                    break;
                }
            }

            // All levels hold the same number of textures, so the shared index wraps at that same
            // count whichever level was picked.
            index++;
            if (index >= textures[level].Length)
            {
                index = 0;
            }
        }

        public void Dispose()
        {
            for (int j = 0; j < textures.Length; j++)
            {
                for (int i = 0; i < textures[j].Length; i++)
                {
                    if (textures[j][i] != null)
                    {
                        textures[j][i].Dispose();
                        textures[j][i] = null;
                    }
                }
            }
        }
    }
}
