namespace SanguoSeason.GameManager
{
    /// <summary>
    /// How long a cached texture lives, longest first; clearing one lifetime also clears the shorter ones.
    /// </summary>
    public enum CacheType
    {
        /// <summary>
        /// Shared interface sheets, dropped only when the whole cache is (game resumed).
        /// </summary>
        Live,
        /// <summary>
        /// Textures of one scene, dropped when a loading screen starts.
        /// </summary>
        Scene,
        /// <summary>
        /// Skill animations of a page.
        /// </summary>
        Page,
        /// <summary>
        /// Pictures of closed content panels: avatars and user files.
        /// </summary>
        Temp
    }
}
