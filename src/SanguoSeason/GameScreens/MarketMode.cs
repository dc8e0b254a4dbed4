/*
 * Five modes numbered 0 to 4, from None to Person; an unset value is None.
 */
namespace SanguoSeason.GameScreens
{
    public enum MarketMode
    {
        None,
        Hero,
        Battle,
        Map,
        Person
    }
}
