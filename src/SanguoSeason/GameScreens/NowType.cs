/*
 * Internal to its assembly, with ten values numbered 0 to 9 from Prepare.
 */
namespace SanguoSeason.GameScreens
{
    enum NowType
    {
        Prepare,
        Entry,
        Title1,
        Title2,
        Ready,
        Slide,
        Start,
        Select,
        Load,
        Load2
    }
}
