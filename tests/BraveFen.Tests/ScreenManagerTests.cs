/*
 * Drives a ScreenManager with 100 ms frames and screens that count their Draw, Hiding and
 * Activating calls. The tests check transition timing, removal on exit, covering by popups and by
 * full screens, and how often the focus hooks run.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace BraveFen.Tests
{
    [Collection("Game")]
    public class ScreenManagerTests
    {
        /// <summary>
        /// Transition times default to zero, so such a screen finishes coming on or going off
        /// within one update.
        /// </summary>
        class CountingScreen : GameScreen
        {
            public int draws, hidings, activatings;

            public CountingScreen(bool popup = false, double onMs = 0, double offMs = 0)
            {
                IsPopup = popup;
                TransitionOnTime = TimeSpan.FromMilliseconds(onMs);
                TransitionOffTime = TimeSpan.FromMilliseconds(offMs);
            }

            public override void Draw(GameTime gameTime) { draws++; }
            protected override void Hiding() { hidings++; }
            protected override void Activating() { activatings++; }
        }

        /// <summary>
        /// Every Update and Draw gets 100 ms elapsed, so a 400 ms transition takes four updates.
        /// </summary>
        static readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100));

        [Fact]
        public void ScreenTransitionsOnOverItsTimeAndBecomesActive()
        {
            ScreenManager manager = new ScreenManager();
            CountingScreen screen = new CountingScreen(onMs: 400);
            manager.AddScreen(screen, PlayerIndex.One);

            manager.Update(frame);
            // Position runs from 1 down to 0 while coming on: 1 - 100/400 = 0.75 after the first
            // frame. After four frames it is 0 and alpha is full.
            Assert.Equal(0.75f, screen.TransitionPosition, 3);
            Assert.Equal(ScreenState.TransitionOn, screen.ScreenState);
            for (int i = 0; i < 3; i++)
                manager.Update(frame);
            Assert.Equal(0f, screen.TransitionPosition);
            Assert.Equal(ScreenState.Active, screen.ScreenState);
            Assert.Equal(1f, screen.TransitionAlpha);
        }

        [Fact]
        public void ExitScreenRemovesAtOnceOrAfterFadingOff()
        {
            ScreenManager manager = new ScreenManager();
            CountingScreen quick = new CountingScreen();
            CountingScreen slow = new CountingScreen(offMs: 200);
            manager.AddScreen(quick, PlayerIndex.One);
            manager.AddScreen(slow, PlayerIndex.One);
            manager.Update(frame);

            // With no off time, the screen is exited at once, without waiting for an update.
            quick.ExitScreen();
            Assert.True(quick.IsExited);

            slow.ExitScreen();
            Assert.False(slow.IsExited);
            manager.Update(frame);
            // Going off raises the position from 0: 100/200 = 0.5 after one frame. The next frame
            // reaches the end and removes the screen, so it is never drawn.
            Assert.Equal(ScreenState.TransitionOff, slow.ScreenState);
            Assert.Equal(0.5f, slow.TransitionPosition, 3);
            manager.Update(frame);
            Assert.True(slow.IsExited);

            manager.Draw(frame);
            Assert.Equal(0, slow.draws);
        }

        [Fact]
        public void CoveredScreenHidesUnlessThePopupIsOnTop()
        {
            ScreenManager manager = new ScreenManager();
            CountingScreen bottom = new CountingScreen();
            CountingScreen popup = new CountingScreen(popup: true);
            manager.AddScreen(bottom, PlayerIndex.One);
            manager.AddScreen(popup, PlayerIndex.One);
            manager.Update(frame);
            manager.Draw(frame);
            // Under a popup, the bottom screen keeps the Active state and is still drawn, but
            // loses IsActive focus to the popup.
            Assert.Equal(ScreenState.Active, bottom.ScreenState);
            Assert.False(bottom.IsActive);
            Assert.True(popup.IsActive);
            Assert.Equal(1, bottom.draws);

            CountingScreen cover = new CountingScreen();
            manager.AddScreen(cover, PlayerIndex.One);
            manager.Update(frame);
            manager.Draw(frame);
            // A full screen on top hides both screens beneath it, popup included, and a hidden
            // screen gets no Draw call.
            Assert.Equal(ScreenState.Hidden, bottom.ScreenState);
            Assert.Equal(ScreenState.Hidden, popup.ScreenState);
            Assert.Equal(1, bottom.draws);
            Assert.Equal(1, cover.draws);
        }

        [Fact]
        public void HidingAndActivatingRunOncePerFocusChange()
        {
            ScreenManager manager = new ScreenManager();
            CountingScreen bottom = new CountingScreen();
            manager.AddScreen(bottom, PlayerIndex.One);
            manager.Update(frame);
            // After two updates, Activating has run only once: the hook fires on a change of
            // focus, not every frame.
            manager.Update(frame);
            Assert.Equal(1, bottom.activatings);
            Assert.Equal(0, bottom.hidings);

            CountingScreen top = new CountingScreen();
            manager.AddScreen(top, PlayerIndex.One);
            manager.Update(frame);
            manager.Update(frame);
            Assert.Equal(1, bottom.hidings);

            // Removing the top screen returns focus to the bottom one, which fires Activating a
            // second time and Hiding no more.
            top.ExitScreen();
            manager.Update(frame);
            manager.Update(frame);
            Assert.Equal(2, bottom.activatings);
            Assert.Equal(1, bottom.hidings);
        }
    }
}
