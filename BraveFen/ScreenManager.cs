/*
 * Keeps the list of screens and runs them each frame. Update first refreshes all four pads. It
 * then walks a copy of the list from the last screen to the first, telling each screen whether one
 * above already has focus or covers it. The first screen that is coming on or active handles
 * input, and every screen still in the list is updated. Draw goes from first to last, so later
 * screens draw over earlier ones, and it skips hidden screens.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BraveFen
{
    /// <summary>
    /// Holds the stack of screens, the last added on top: moves their transitions, gives input to
    /// the topmost one with focus, and updates and draws them.
    /// </summary>
    public class ScreenManager
    {
        List<GameScreen> screens = new List<GameScreen>();
        List<GameScreen> screensToUpdate = new List<GameScreen>();
        /// <summary>
        /// One AsPad per PlayerIndex; the constructor casts 0 to 3 to PlayerIndex One to Four.
        /// </summary>
        AsPad[] input = new AsPad[4];

        public ScreenManager()
        {
            for (int i = 0; i < input.Length; i++)
            {
                input[i] = new AsPad((PlayerIndex)i);
            }
        }

        /// <summary>
        /// The screen is linked to its player and this manager before LoadContent runs, so its
        /// loading code can already use them; it joins the list only after loading.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;
            screen.LoadContent();
            screens.Add(screen);
        }

        public void RemoveScreen(GameScreen screen)
        {
            screen.UnloadContent();
            screens.Remove(screen);
            // Also taken out of the pending list, so a screen removed during Update is not updated
            // later in the same frame.
            screensToUpdate.Remove(screen);
        }

        public void Update(GameTime gameTime)
        {
            foreach (AsPad pad in input)
            {
                pad.Update();
            }

            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;

            // Top of the stack first: the first screen coming on or active takes focus, and each
            // one that is no popup covers those under it.
            while (screensToUpdate.Count > 0)
            {
                // Example: with [StartScreen, popup], the popup comes first, takes input and
                // focus, and does not cover; StartScreen then transitions with focus taken but
                // uncovered, and gets no input.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Transition(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                // If the screen left the list during its Transition, it gets neither input nor an
                // update.
                if (!screens.Contains(screen))
                    continue;

                if (screen.ScreenState == ScreenState.TransitionOn ||
                    screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(input);
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }

                // Checked again because the list may have changed during HandleInput.
                if (screens.Contains(screen))
                    screen.Update(gameTime);
            }
        }

        public void Draw(GameTime gameTime)
        {
            // Iterates over a copy, so a screen that adds or removes screens while drawing does
            // not break the foreach.
            foreach (GameScreen screen in screens.ToArray())
            {
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;

                screen.DrawBefore(gameTime);
                screen.Draw(gameTime);
                screen.DrawAfter(gameTime);
            }
        }
    }
}
