/*
 * Two modes; Save is 0 and so the value of an unset field.
 */
namespace SanguoSeason.GameScreens
{
    public enum SaveLoadScreenMode
    {
        Save,
        Load
    }
}
