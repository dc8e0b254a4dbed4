namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// A city or an army that can show a floating effect badge.
    /// </summary>
    public interface ICharacterEffect
    {
        CharacterEffect CharacterEffect { get; set; }
    }
}
