namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// What General2 is to General1.
    /// </summary>
    public enum GeneralRelationType
    {
        Father,
        Mother,
        Husband,
        Wife,
        BrotherOrSister
    }
}
