/*
 * Four reasons numbered 0 to 3; an unset value reads as NormalHero.
 */
namespace SanguoSeasonGame.GameManager
{
    public enum QuitReason
    {
        NormalHero,
        NormalBattle,
        QuitHeroMode,
        QuitBattleMode
    }
}
