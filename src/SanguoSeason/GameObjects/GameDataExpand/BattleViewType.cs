namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// Default (also Common) becomes Detail when the player takes part, else Simple.
    /// </summary>
    public enum BattleViewType
    {
        Default,
        Detail,
        Simple,
        Common = Default
    }
}
