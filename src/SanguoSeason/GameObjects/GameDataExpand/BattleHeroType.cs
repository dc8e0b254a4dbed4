namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// The player's side in a battle; None (also Null) when the player takes no part.
    /// </summary>
    public enum BattleHeroType
    {
        None,
        AttachCity,
        AttachTravel,
        DefendCity,
        DefendTravel,
        Null = None
    }
}
