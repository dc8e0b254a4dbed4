/*
 * Default is 0, the enum's default; Two and Three are 1 and 2.
 */
namespace SanguoSeason.GamePanels
{
    public enum ListPageMode
    {
        Default,
        Two,
        Three
    }
}
