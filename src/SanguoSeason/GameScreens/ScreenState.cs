namespace SanguoSeason.GameScreens
{
    public enum ScreenState
    {
        /// <summary>
        /// TransitionOn is zero, the default state of an unset field of this type.
        /// </summary>
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
        // Not drawn, so it covers nothing beneath it.
        Unload = Hidden
    }
}
