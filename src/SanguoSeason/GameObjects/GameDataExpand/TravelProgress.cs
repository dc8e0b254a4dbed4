namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// The point of a march at which a story event is checked.
    /// </summary>
    public enum TravelProgress
    {
        None,
        First,
        Start,
        Medium,
        RiverVision,
        SeaVision
    }
}
