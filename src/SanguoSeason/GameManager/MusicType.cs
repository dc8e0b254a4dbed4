namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Music lists of Session.PlayMusic.
    /// </summary>
    public enum MusicType
    {
        Start,
        Map,
        City,
        Battle
    }
}
