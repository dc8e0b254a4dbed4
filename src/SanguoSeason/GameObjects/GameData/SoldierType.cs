namespace SanguoSeason.GameObjects.GameData
{
    public enum SoldierType
    {
        /// <summary>
        /// The name is also the frame of the MainGame\SoldierType sheet.
        /// </summary>
        FootMan,
        CavalryMan,
        WarMan
    }
}
