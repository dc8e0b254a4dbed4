namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// A battle decided outright: GamerWin is FullBattleWin and ComputerWin is FullBattleDefeated.
    /// </summary>
    public enum BossMode
    {
        Normal,
        FullBattleWin,
        FullBattleDefeated,
        GamerWin = FullBattleWin,
        ComputerWin = FullBattleDefeated
    }
}
