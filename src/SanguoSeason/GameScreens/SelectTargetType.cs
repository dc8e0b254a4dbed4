/*
 * Four target kinds numbered 0 to 3; an unset value is None.
 */
namespace SanguoSeason.GameScreens
{
    public enum SelectTargetType
    {
        None,
        MoveForces,
        UseSkill,
        BirdView
    }
}
