namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// Only NormalSpeed armies move. Fighting is BattleField and Pause is Residence, under the
    /// names the story code uses.
    /// </summary>
    public enum TravelState
    {
        NormalSpeed,
        Residence,
        FarmStation,
        Arrived,
        BattleField,
        SurviveOrDead,
        Fighting = BattleField,
        Pause = Residence
    }
}
