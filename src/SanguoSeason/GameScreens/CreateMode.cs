/*
 * None is 0, the default; Story and Person are 1 and 2.
 */
namespace SanguoSeason.GameScreens
{
    public enum CreateMode
    {
        None,
        Story,
        Person
    }
}
