/*
 * None is 0, so an unset field is None; LineByLine is 1.
 */
namespace SanguoSeason.GamePanels
{
    public enum TextPanelMode
    {
        None,
        LineByLine
    }
}
