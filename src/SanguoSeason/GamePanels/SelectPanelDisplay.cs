/*
 * Force is 0 and so the default; Distribute and City are 1 and 2.
 */
namespace SanguoSeason.GamePanels
{
    public enum SelectPanelDisplay
    {
        Force,
        Distribute,
        City
    }
}
