namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// Buildings are parsed from their names, and each name also names its sound. The order is
    /// that of MainContentView.
    /// </summary>
    public enum BuildingType
    {
        None,
        College,
        Palace,
        Hotel,
        Inn,
        Camp,
        BlacksmithShop,
        TreasureShop,
        CityGate,
        Boatyard,
        Garden,
        Bridge,
        Taoist,
        Temple
    }
}
