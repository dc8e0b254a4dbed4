/*
 * Zero for Char, else the ASCII backspace, tab, carriage-return and escape codes.
 */
namespace SanguoSeason.Tools
{
    public enum characterType
    {
        Char = 0x00,
        BackSpace = 0x08,
        Tab = 0x09,
        Enter = 0x0d,
        Esc = 0x1b
    }

}
