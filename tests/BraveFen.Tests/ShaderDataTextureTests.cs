/*
 * Builds shader data textures on the game's device. The tests check how a requested texel count
 * becomes a texture size, how Flip rotates through several textures, and which mipmap level a
 * given data size selects.
 */
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// Sizes, levels and texture rotation of the shader data textures.
    /// </summary>
    [Collection("Game")]
    public class ShaderDataTextureTests
    {
        [Theory]
        [InlineData(128, 128, 1)]
        [InlineData(129, 256, 1)]
        [InlineData(5000, 2048, 4)]
        public void SizeRoundsUpToPowerOfTwoWithWidthCapped(int size, int width, int height)
        {
            using (var data = new ShaderDataTexture2D(BraveFen.game.GraphicsDevice, size, SurfaceFormat.Single))
            {
                // 5000 rounds up to 8192 texels. With the width capped at 2048, the rest goes to
                // height, giving 2048 x 4, and Size reports the whole 8192 capacity.
                Assert.Equal(width, data.Texture.Width);
                Assert.Equal(height, data.Texture.Height);
                Assert.Equal(width * height, data.Size);
            }
        }

        [Fact]
        public void FlipCyclesTheTextures()
        {
            using (var data = new ShaderDataTexture2D(BraveFen.game.GraphicsDevice, 16, SurfaceFormat.Single, 3))
            {
                Texture2D first = data.Texture;
                data.Flip();
                Texture2D second = data.Texture;
                data.Flip();
                Texture2D third = data.Texture;
                // Three flips over three textures return to the first: the textures are used in a
                // fixed cycle.
                data.Flip();

                Assert.Equal(3, data.TextureNum);
                Assert.NotSame(first, second);
                Assert.NotSame(second, third);
                Assert.NotSame(first, third);
                Assert.Same(first, data.Texture);
            }
        }

        [Theory]
        // 100 rounds to 128x1: levels of 128, 64, 32, ... 1 texels.
        [InlineData(100, 20, 2, 32, 1)]
        [InlineData(100, 32, 1, 64, 1)]
        [InlineData(100, 1000, 0, 128, 1)]
        // 5000 rounds to 2048x4: the height halves before the width.
        [InlineData(5000, 3000, 1, 2048, 2)]
        public void MipmapFlipPicksSmallestLevelThatHoldsTheData(int size, int dataSize, int level, int width, int height)
        {
            using (var data = new ShaderDataTextureMipmap2D(BraveFen.game.GraphicsDevice, size, SurfaceFormat.Single))
            {
                // The chosen level must hold more texels than the data. 20 picks the 32-texel
                // level 2, while 32 skips its equal-sized level and picks 64 at level 1. 1000
                // exceeds every level and keeps level 0.
                data.Flip(dataSize);

                Assert.Equal(level, data.MipmapLevel);
                Assert.Equal(width, data.Texture.Width);
                Assert.Equal(height, data.Texture.Height);
            }
        }

        [Fact]
        public void MipmapLevelsHalveDownToOneTexel()
        {
            using (var data = new ShaderDataTextureMipmap2D(BraveFen.game.GraphicsDevice, 4096, SurfaceFormat.Single))
            {
                // 4096 texels is 2048 x 2. Halving height first, then width, gives sizes from 4096
                // down to 1: thirteen levels, numbered 0 to 12.
                Assert.Equal(13, data.MipmapNum);
                Assert.Equal(4096, data.LevelSize(0));
                Assert.Equal(2048, data.LevelSize(1));
                Assert.Equal(1, data.LevelSize(12));
            }
        }
    }
}
