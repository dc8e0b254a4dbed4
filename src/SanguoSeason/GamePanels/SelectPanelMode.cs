/*
 * Classic is 0, the default; One, Multiple and SingleSelect are 1 to 3.
 */
namespace SanguoSeason.GamePanels
{
    public enum SelectPanelMode
    {
        Classic,
        One,
        Multiple,
        SingleSelect
    }
}
