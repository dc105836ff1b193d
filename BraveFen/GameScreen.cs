/*
 * Base class for screens owned by a ScreenManager, tracking a fade position that runs from 1
 * (fully hidden) to 0 (fully shown). Transition takes focus and coverage flags and fires the
 * Hiding and Activating hooks when focus changes. It then advances the fade through
 * UpdateTransition and sets the screen state to match. ExitScreen either removes the screen at
 * once or marks it as exiting, so that later Transition calls fade it out before removal.
 * Subclasses override the input, update and three draw hooks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    public abstract class GameScreen
    {
	    /// <summary>
	    /// Shared by every screen and created by the first LoadContent call, so assets loaded
	    /// through it outlive individual screens.
	    /// </summary>
	    protected static ContentManager contentStatic;		//	staticコンテンツ（静的コンテンツ）

	    public bool IsPopup { get; protected set; }

	    private TimeSpan transitionOnTime = TimeSpan.Zero;
	    public TimeSpan TransitionOnTime
	    {
	        get { return transitionOnTime; }
	        set { transitionOnTime = value; }
	    }

	    private TimeSpan transitionOffTime = TimeSpan.Zero;
	    public TimeSpan TransitionOffTime
	    {
	        get { return transitionOffTime; }
	        set { transitionOffTime = value; }
	    }
	
	    /// <summary>
	    /// Starts at 1, so a new screen begins fully transitioned off and fades in.
	    /// </summary>
	    private float transitionPosition = 1;

	    public float TransitionPosition
	    {
	        get { return transitionPosition; }
	        protected set { transitionPosition = value; }
	    }
	
	    public float TransitionAlpha
	    {
	        // Halfway through a fade, position 0.5 gives alpha 0.5; a fully active screen has
	        // alpha 1.
	        get { return 1 - TransitionPosition; }
	    }

	    protected ScreenState screenState;

	    public ScreenState ScreenState
	    {
	        get { return screenState; }
	        protected set { screenState = value; }
	    }

	    bool isExiting = false;

	    public bool IsExiting
	    {
	        get { return isExiting; }
	        protected internal set { isExiting = value; }
	    }

	    bool isExited = false;

	    public bool IsExited
	    {
	        get { return isExited; }
	        protected internal set { isExited = value; }
	    }

	    public virtual bool IsActive
	    {
	        get
	        {
	            return !otherScreenHasFocus &&
	                   (screenState == ScreenState.TransitionOn ||
	                    screenState == ScreenState.Active);
	        }
	    }

	    /// <summary>
	    /// True until the first Transition call, which forces Hiding or Activating to run once even
	    /// if the focus flag has not changed.
	    /// </summary>
	    bool firstScreenHasFocus = true;

	    bool otherScreenHasFocus = false;

	    ScreenManager screenManager;

	    public ScreenManager ScreenManager
	    {
	        get { return screenManager; }
	        internal set { screenManager = value; }
	    }
	
	    protected PlayerIndex? controllingPlayer;

	    public PlayerIndex? ControllingPlayer
	    {
	        get { return controllingPlayer; }
	        internal set { controllingPlayer = value; }
	    }

	    /// <summary>
	    /// Set during the Transition call right after Activating and cleared at the start of the
	    /// next one, so other hooks see it for one frame.
	    /// </summary>
	    protected bool firstScreenHasActive = false;

	    public virtual void LoadContent()
	    {
            // Only the first call across all screens creates the manager; later calls reuse it.
            if (contentStatic == null)
                contentStatic = new ContentManager(BraveFen.game.Content.ServiceProvider, BraveFen.game.Content.RootDirectory);
	    }
	
	    public virtual void UnloadContent()
	    {
		    isExited = true;
	    }
	
	    public virtual void Transition(GameTime gameTime, bool otherScreenHasFocus,bool coveredByOtherScreen)
	    {
		    if(firstScreenHasActive == true)
		    {
			    firstScreenHasActive = false;
		    }
		    if (firstScreenHasFocus || this.otherScreenHasFocus != otherScreenHasFocus)
		    {
			    if (otherScreenHasFocus)
				    Hiding();
			    else
			    {
				    Activating();
                    firstScreenHasActive = true;
			    }
		    }

		    firstScreenHasFocus = false;
		
		    this.otherScreenHasFocus = otherScreenHasFocus;

		    if (isExiting)
		    {
			    // If the screen is going away, to it should transition off.
			    screenState = ScreenState.TransitionOff;

                // UpdateTransition returns false once the position reaches 1; only then does the
                // Hiding hook run and the screen go to ScreenManager.RemoveScreen.
                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // When the transition finishes, remove the screen.
                    Hiding();
                    ScreenManager.RemoveScreen(this);
    		        return;
                }
		    }

            else if(coveredByOtherScreen)
            {
                // If the screen is covered by another, it should transition off.
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOff;
		        }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise the screen should transition on and become active.
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    // Still busy transitioning.
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    // Transition finished!
                    screenState = ScreenState.Active;
                }
            }
        }

	    protected virtual void Hiding() {}

	    protected virtual void Activating() {}

	    /// <summary>
	    /// Helper for updating the screen transition position.
	    /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
	    {
		    // How much should we move by?
		    float transitionDelta;

		    // A zero duration makes the step 1, so a single call completes the fade. Otherwise the
		    // step is frame time over duration: 16.7 ms frames with a 500 ms fade step by about
		    // 0.033, taking roughly 30 calls.
		    if (time == TimeSpan.Zero)
			    transitionDelta = 1;
		    else
			    transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds /
			                              time.TotalMilliseconds);

		    // Update the transition position.
		    transitionPosition += transitionDelta * direction;

		    // Did we reach the end of the transition?
		    if (((direction < 0) && (transitionPosition <= 0)) ||
			    ((direction > 0) && (transitionPosition >= 1)))
		    {
			    // Clamping removes any overshoot, so a finished fade rests at exactly 0 or 1.
			    transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
		    }

		    // Otherwise we are still busy transitioning.
            return true;
        }

	    public virtual void HandleInput(AsPad[] input) { }

	    public virtual void Update(GameTime gameTime) { }

	    public virtual void DrawBefore(GameTime gameTime) { }

	    public virtual void Draw(GameTime gameTime) { }

	    public virtual void DrawAfter(GameTime gameTime) { }

	    public virtual void ExitScreen()
	    {
		    // With no fade-out time the screen is removed immediately; otherwise isExiting makes
		    // later Transition calls fade it out and then remove it.
		    if (TransitionOffTime == TimeSpan.Zero)
		    {
			    ScreenManager.RemoveScreen(this);
		    }
		    else
		    {
			    isExiting = true;
		    }
	    }
    }
}
