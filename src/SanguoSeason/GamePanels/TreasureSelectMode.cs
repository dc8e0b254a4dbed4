namespace SanguoSeason.GamePanels
{
    public enum TreasureSelectMode
    {
        Multi,
        Single,
        // The single-choice mode as the treasure select panel names it.
        One = Single
    }
}
