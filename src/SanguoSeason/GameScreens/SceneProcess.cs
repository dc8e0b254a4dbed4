/*
 * Fifteen scene steps numbered 0 to 14 in declaration order, so later-declared steps hold larger
 * values; None is the default.
 */
namespace SanguoSeason.GameScreens
{
    public enum SceneProcess
    {
        None,
        Starting,
        CaptainTalk,
        CaptainTalking,
        Round1,
        Round1Start,
        Round1Talking,
        Round1ing,
        Fighting,
        FightingSkill,
        AfterFight,
        AfterFighting,
        BattleEnd,
        BattleEnding,
        BattleExit
    }
}
