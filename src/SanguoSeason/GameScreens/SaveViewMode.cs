/*
 * Three views numbered 0 to 2; an unset value reads as List.
 */
namespace SanguoSeason.GameScreens
{
    public enum SaveViewMode
    {
        List,
        OneHero,
        OneBattle
    }
}
