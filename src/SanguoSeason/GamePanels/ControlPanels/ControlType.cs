/*
 * Six values with no explicit numbers: Common is 0, Blank is 5.
 */
namespace SanguoSeason.GamePanels.ControlPanels
{
    public enum ControlType
    {
        Common,
        City,
        Travel,
        Info,
        Map,
        Blank
    }
}
