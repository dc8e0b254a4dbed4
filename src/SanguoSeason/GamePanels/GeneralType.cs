namespace SanguoSeason.GamePanels
{
    public enum GeneralType
    {
        /// <summary>
        /// The name prefixes the general's animation sheets ("General-Stand").
        /// </summary>
        General
    }
}
