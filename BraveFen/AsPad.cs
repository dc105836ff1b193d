using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    /// <summary>
    /// One player's input for HandleInput: this frame's and the last frame's pad state, and for
    /// player one the keyboard too, as desktops have no pad.
    /// </summary>
    public class AsPad
    {
        public readonly PlayerIndex playerIndex;
        public GamePadState padState;
        public GamePadState padStateOld;
        public KeyboardState keyState;
        public KeyboardState keyStateOld;

        public AsPad(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        public void Update()
        {
            padStateOld = padState;
            padState = GamePad.GetState(playerIndex);
            keyStateOld = keyState;
            if (playerIndex == PlayerIndex.One)
            {
                keyState = Keyboard.GetState();
            }
        }
    }
}
