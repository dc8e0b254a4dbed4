/*
 * Windows aliases Win, so both are 0, and WinRT follows at 1.
 */
namespace SeasonContracts
{
    public enum PlatForm
    {
        Win,
        Windows = Win,
        WinRT,
        WP,
        Desktop,
        Android,
        iOS,
        Old,
        MacOS,
        Linux
    }
}
