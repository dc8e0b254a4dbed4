namespace SanguoSeason.GameObjects.GameDataExpand
{
    public enum CityStrategy
    {
        /// <summary>
        /// The policy buttons of a city carry these names and are parsed back, ignoring case.
        /// </summary>
        Comprehensive,
        Technology,
        HumanResource,
        Conscription,
        CityDefense
    }
}
