/*
 * Sets up the game window and the shared graphics objects, then runs every frame through the
 * ScreenManager. The constructor stores the instance in the static game field and asks for a 1280
 * by 720 back buffer. LoadContent runs once the device exists; it fills the static sprite batch,
 * effect, presentation parameters, viewport and bloom targets, then creates the ScreenManager and
 * pushes a StartScreen for player one. Update forwards to the manager, and Draw does the same
 * after clearing to bgColor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    /// <summary>
    /// The game. It holds the objects every component shares and hands Update and Draw on to its
    /// ScreenManager.
    /// </summary>
    public class BraveFen : Game
    {
        /// <summary>
        /// Set in the constructor so other classes can reach the device, Exit and the rest of the
        /// Game instance through BraveFen.game.
        /// </summary>
        public static BraveFen game;
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static BasicEffect basicEffect;
        /// <summary>
        /// The bloom passes' intermediates: half the back buffer's width and height, in its
        /// format.
        /// </summary>
        public static RenderTarget2D renderTarget1;
        public static RenderTarget2D renderTarget2;
        public static PresentationParameters presentationParameters;
        /// <summary>
        /// A copy taken once in LoadContent; StartScreen takes its aspect ratio from it and
        /// projects world points to screen pixels with it.
        /// </summary>
        public static Viewport viewport;
        public static Color bgColor = Color.Black;

        public ScreenManager screenManager;

        public BraveFen()
        {
            game = this;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            basicEffect = new BasicEffect(GraphicsDevice);
            presentationParameters = GraphicsDevice.PresentationParameters;
            viewport = GraphicsDevice.Viewport;

            // With the preferred 1280 by 720 back buffer these are 640 by 360; integer division
            // drops an odd pixel.
            int width = presentationParameters.BackBufferWidth / 2;
            int height = presentationParameters.BackBufferHeight / 2;
            SurfaceFormat format = presentationParameters.BackBufferFormat;
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.None);

            // Created only after the statics above are set, because AddScreen calls the screen's
            // LoadContent at once, and StartScreen's reads BraveFen.viewport.
            screenManager = new ScreenManager();
            screenManager.AddScreen(new StartScreen(), PlayerIndex.One);
        }

        protected override void Update(GameTime gameTime)
        {
            screenManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(bgColor);
            screenManager.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
