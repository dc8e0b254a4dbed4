namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// ToRunAway is AllowedToRetreat: the able generals of a fallen city flee to a city nearby.
    /// </summary>
    public enum CityDefenceStrategy
    {
        AllowedToRetreat,
        ToDefendTheCity,
        ToRunAway = AllowedToRetreat
    }
}
