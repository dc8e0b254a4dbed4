namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Marks a skill, treasure or move owned by someone that is listed and viewed.
    /// </summary>
    public interface IGoodView
    {
    }
}
