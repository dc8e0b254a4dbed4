namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// Where an army sets out from and goes to; a camp is another army. The 2-names and Water are
    /// the same values under the names the control panels use.
    /// </summary>
    public enum TravelCategory
    {
        CityToCity,
        CityToCamp,
        CampToCity,
        CampToCamp,
        GoBoat,
        City2City = CityToCity,
        City2General = CityToCamp,
        General2City = CampToCity,
        General2General = CampToCamp,
        City2Sea = GoBoat,
        Water = GoBoat
    }
}
