namespace SanguoSeason.GameObjects.GameData
{
    public enum DegreeCategory
    {
        /// <summary>
        /// Civil ranks are given without merit; General ranks need Credit of the rank's
        /// SoldierNumber.
        /// </summary>
        Civil,
        General
    }
}
