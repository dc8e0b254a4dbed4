namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// The box frame: sheet "MainMenu\\TextBox-" + style, sprite "TextBox-" + style.
    /// </summary>
    public enum TextBoxStyle
    {
        Big,
        Medium,
        Small,
        Tiny,
        Wide,
        Plus,
        Desc
    }
}
