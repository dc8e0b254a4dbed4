namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// None is zero, so a path point without a second direction reads as None. The eight
    /// headings run clockwise from Up; Residence and FarmStation are the camp and farm of a
    /// resting army.
    /// </summary>
    public enum Direction
    {
        None,
        Up,
        RightUp,
        Right,
        RightDown,
        Down,
        LeftDown,
        Left,
        LeftUp,
        Residence,
        FarmStation
    }
}
