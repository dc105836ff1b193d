/*
 * Runs a new start screen through the screen manager for ten fixed frames, draws once, then counts
 * back-buffer pixels with a bright red channel.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BraveFen.Tests
{
    [Collection("Game")]
    public class StartScreenTests
    {
        [Fact]
        public void StartScreenDrawsItsSceneThroughTheBloom()
        {
            ScreenManager manager = new ScreenManager();
            manager.AddScreen(new StartScreen(), PlayerIndex.One);
            // Each update advances 1/60 second of elapsed time, so the ten updates cover one sixth
            // of a second.
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
            for (int i = 0; i < 10; i++)
            {
                manager.Update(frame);
            }
            manager.Draw(frame);

            Color[] pixels = new Color[BraveFen.presentationParameters.BackBufferWidth * BraveFen.presentationParameters.BackBufferHeight];
            BraveFen.game.GraphicsDevice.GetBackBufferData(pixels);
            // The white sprite, bloomed, and the particle trails light part of the frame.
            int lit = pixels.Count(pixel => pixel.R > 128);
            // The lower bound fails a blank frame, and the upper bound of a quarter of all pixels
            // fails a mostly bright one.
            Assert.InRange(lit, 1000, pixels.Length / 4);
        }
    }
}
