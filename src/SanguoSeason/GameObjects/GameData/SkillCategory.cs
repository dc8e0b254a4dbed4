namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// TravelSkill is zero: the army commands (Forward, Backward, Battalion, Farm), which no
    /// general learns. Other and Stunt name the same value where skills are handed out.
    /// </summary>
    public enum SkillCategory
    {
        TravelSkill,
        MapSkill,
        BattleSkill,
        Other = TravelSkill,
        Stunt = TravelSkill
    }
}
