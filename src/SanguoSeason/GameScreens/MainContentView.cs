namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// Members get implicit values from zero in declaration order, so reordering changes their
    /// numbers.
    /// </summary>
    public enum MainContentView
    {
        None,
        // No content view open, as the map screen calls it.
        Blank = None,
        ViewTreasure,
        ViewCredit,
        OneGeneral,
        SelectGeneral,
        OneArmy,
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
