using SanguoSeason.GameScreens;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;


namespace SanguoSeasonGame.GameManager
{
    public static partial class StoryManager
    {
    }
}
