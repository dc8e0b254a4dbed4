namespace SanguoSeason.GameObjects.GameData
{
    public enum TreasureCategory
    {
        /// <summary>
        /// Button IDs carry these names and are parsed back, ignoring case.
        /// </summary>
        Weapon,
        Armor,
        Situp,
        Prop,
        Book
    }
}
