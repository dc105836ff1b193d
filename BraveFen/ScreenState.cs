namespace BraveFen
{
    /// <summary>
    /// Where a screen is in its transition.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
