namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// Also the frame names in the "MainGame\\GeneralStatus" sheet.
    /// </summary>
    public enum CharacterEffectType
    {
        Health,
        Fealty,
        Morale,
        SoldierNumber,
        Skill
    }
}
