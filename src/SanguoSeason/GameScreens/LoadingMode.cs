/*
 * None is 0, the default; AutoClose and FlyAway are 1 and 2.
 */
namespace SanguoSeason.GameScreens
{
    public enum LoadingMode
    {
        None,
        AutoClose,
        FlyAway
    }
}
