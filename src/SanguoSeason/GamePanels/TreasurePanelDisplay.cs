/*
 * No members, so its only default value is the unnamed 0.
 */
namespace SanguoSeason.GamePanels
{
    public enum TreasurePanelDisplay
    {
    }
}
