/*
 * Two views numbered 0 and 1; an unset value reads as List.
 */
namespace SanguoSeason.GameScreens
{
    public enum MarketView
    {
        List,
        One
    }
}
