/*
 * None is 0, the default; Create and Live are 1 and 2.
 */
namespace SanguoSeason.GameScreens
{
    public enum LearnMode
    {
        None,
        Create,
        Live
    }
}
