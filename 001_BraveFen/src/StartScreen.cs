using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    /// <summary>
    /// The first screen: sets the components going.
    /// </summary>
    public class StartScreen : GameScreen
    {
        public override void HandleInput(AsPad[] input)
        {
            if (input[0].padState.Buttons.Back == ButtonState.Pressed ||
                input[0].keyState.IsKeyDown(Keys.Escape))
            {
                BraveFen.game.Exit();
            }
        }
    }
}
