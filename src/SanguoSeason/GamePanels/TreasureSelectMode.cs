namespace SanguoSeason.GamePanels
{
    public enum TreasureSelectMode
    {
        Multi,
        Single,
        One
    }
}
