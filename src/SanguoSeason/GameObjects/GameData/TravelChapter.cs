namespace SanguoSeason.GameObjects.GameData
{
    public enum TravelChapter
    {
        /// <summary>
        /// None is zero, a line of every game; Common lines are replaced by SouthChina ones when
        /// that product is owned.
        /// </summary>
        None,
        Common,
        SouthChina
    }
}
