namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// GoAhead (also Prepare) walks a general to the duel and Move walks one aside; only GoAhead
    /// ends in battle.
    /// </summary>
    public enum GeneralBattleStatus
    {
        PrepareMove,
        GoAhead,
        Move,
        Battle,
        Victory,
        Defeated,
        Deuce,
        Prepare = GoAhead
    }
}
