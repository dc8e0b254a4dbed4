namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// Big, Castle and CityLevel1 are one value, the cities drawn with the large icon.
    /// </summary>
    public enum CityType
    {
        Common,
        Big,
        Capital,
        Castle = Big,
        CityLevel1 = Big
    }
}
