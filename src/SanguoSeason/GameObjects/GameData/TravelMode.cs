namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// How a line or an army travels. Normal, Road, MainLand and FullMove are Land under the
    /// names the code uses, and Dock is BoatRiver, the mode a boat leaves its boatyard in.
    /// </summary>
    public enum TravelMode
    {
        Land,
        BoatRiver,
        BoatSeaCoast,
        BoatSea,
        BoatSeaIsland,
        Normal = Land,
        Road = Land,
        MainLand = Land,
        FullMove = Land,
        Dock = BoatRiver
    }
}
