using Xunit;

namespace BraveFen.Tests
{
    [Collection("Game")]
    public class SmokeTests
    {
        [Fact]
        public void GameStarts()
        {
            Assert.NotNull(BraveFen.game.GraphicsDevice);
            Assert.Equal(640, BraveFen.renderTarget1.Width);
        }
    }
}
