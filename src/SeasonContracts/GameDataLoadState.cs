/*
 * Five load states numbered 0 to 4; an unset value is None.
 */
namespace SeasonContracts
{
    public enum GameDataLoadState
    {
        None,
        Exist,
        Loading,
        Error,
        Complete
    }
}
