namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// The map skills that are handled by kind; a skill of this kind is named by the member.
    /// </summary>
    public enum SkillType
    {
        AdvanceMorale,
        TurboSpeed,
        DaoistMagic,
        FlamesOfFire,
        Freezing
    }
}
