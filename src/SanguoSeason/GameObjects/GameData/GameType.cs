namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A game is a hero campaign or a battle. The code reaches the hero campaign under many
    /// names, each the same value as Hero. Hero and Battle are declared first and the enum stays
    /// within 16 names, so that ToString gives "Hero" or "Battle", which name the save files.
    /// </summary>
    public enum GameType
    {
        Hero,
        Battle,
        General = Hero,
        SingleBattle = Hero,
        Fate = Hero,
        Hegemony = Hero,
        Scenario = Hero,
        GeneralCampaign = Hero,
        StoryMode = Hero,
        Storys = Hero,
        Story = Hero,
        XiaoBa = Hero,
        Real = Hero,
        Campaign = Hero,
        Common = Hero,
        ZeroBegin = Hero
    }
}
