/*
 * Six values numbered from 0; StopLeft and StopRight are 4 and 5.
 */
namespace SanguoSeason.GamePanels
{
    public enum MoveType
    {
        Up,
        Down,
        Left,
        Right,
        StopLeft,
        StopRight
    }
}
