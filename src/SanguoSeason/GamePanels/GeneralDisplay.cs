/*
 * Three values with no explicit numbers: Basic 0, Weapon 1, Desc 2.
 */
namespace SanguoSeason.GamePanels
{
    public enum GeneralDisplay
    {
        Basic,
        Weapon,
        Desc
    }
}
