using System;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// Starts the game once for the whole run, so every test has its GraphicsDevice and shared
    /// objects, and disposes it at the end.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public BraveFen Game { get; private set; }

        public GameFixture()
        {
            Game = new BraveFen();
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
