/*
 * Left1, Left2, Right1 and Right2 take 0 to 3 in that order.
 */
namespace SanguoSeason.GamePanels
{
    public enum TalkMode
    {
        Left1,
        Left2,
        Right1,
        Right2
    }
}
