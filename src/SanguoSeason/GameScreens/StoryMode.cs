/*
 * Three modes numbered 0 to 2, with None as the default value.
 */
namespace SanguoSeason.GameScreens
{
    public enum StoryMode
    {
        None,
        Hero,
        Battle
    }
}
