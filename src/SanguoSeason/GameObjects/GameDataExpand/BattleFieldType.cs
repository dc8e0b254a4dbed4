namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// An army attacks a city or another army. City, CityBattleField and Battle are AttachCity
    /// under the names the code uses.
    /// </summary>
    public enum BattleFieldType
    {
        AttachCity,
        AttachTravel,
        City = AttachCity,
        CityBattleField = AttachCity,
        Battle = AttachCity
    }
}
