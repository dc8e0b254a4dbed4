namespace SanguoSeason.GameObjects.GameDataExpand
{
    public enum TravelStrategy
    {
        /// <summary>
        /// The policy buttons of an army carry these names and are parsed back, ignoring case.
        /// </summary>
        Peace,
        Happy,
        Borrow,
        Expedition
    }
}
