/*
 * Ten status values, numbered 0 to 9 in order; an unset field holds None.
 */
namespace SanguoSeason.GameScreens
{
    public enum MarketBaseStatus
    {
        None,
        Del,
        Free,
        AlreadyHave,
        MayUnlock,
        AlreadyUnlock,
        MayBuy,
        MayDown,
        MayUpdate,
        AlreadyUpdate
    }
}
