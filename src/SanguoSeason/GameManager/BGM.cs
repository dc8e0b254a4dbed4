namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Background music that SeasonBase.PlaySong started.
    /// </summary>
    public static class BGM
    {
        public static void StopBGM()
        {
            SeasonBase.Current.StopSong();
        }
    }
}
