namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// Chinese takes any character, Normal and Password only ASCII; Password shows stars.
    /// </summary>
    public enum TextBoxMode
    {
        Chinese,
        Normal,
        Password
    }
}
