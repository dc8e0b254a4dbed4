namespace SanguoSeason.GameObjects.GameDataExpand
{
    public enum TravelType
    {
        /// <summary>
        /// A CanBeTravelled of "None" lets no army set out.
        /// </summary>
        None
    }
}
