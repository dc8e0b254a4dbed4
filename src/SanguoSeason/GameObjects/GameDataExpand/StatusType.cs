/*
 * Three status grades, Good, Common and Bad, valued 0, 1 and 2.
 */
namespace SanguoSeason.GameObjects.GameDataExpand
{
    public enum StatusType
    {
        Good,
        Common,
        Bad
    }
}
