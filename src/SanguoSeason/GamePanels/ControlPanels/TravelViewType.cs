/*
 * All to Travel are 0 to 4, the first five of CityViewType.
 */
namespace SanguoSeason.GamePanels.ControlPanels
{
    public enum TravelViewType
    {
        All,
        Human,
        Army,
        Strategy,
        Travel
    }
}
