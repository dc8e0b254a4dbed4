namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// The kind of a treasure within its category, grouped here as weapons, clothing, mounts,
    /// treasures and books. Battle set-up matches these names as text.
    /// </summary>
    public enum TreasureType
    {
        Bow,
        Falchion,
        Fan,
        Lance,
        Spear,
        Sword,
        Weapon,
        Gown,
        Headpiece,
        Loricae,
        Horse,
        Shoe,
        Vehicle,
        Consume,
        Symbol,
        Treasure,
        Book
    }
}
