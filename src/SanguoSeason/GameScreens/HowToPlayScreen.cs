/*
 * A menu screen with a fixed how-to-play title. On each press, once the screen has been open for
 * more than 0.5 seconds, it replaces that title with the user text read from /usertext.xml. All
 * layout, back handling and drawing come from MenuBaseScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;

namespace SanguoSeason.GameScreens
{
    class HowToPlayScreen : MenuBaseScreen
    {
        public HowToPlayScreen()
            : base()
        {
            seasonTitle = "如何操作";
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // If UpdatePre returns true, the whole frame is skipped, including the base update.
            if (UpdatePre(gameTime)) { return; }

            // Presses while EntryTime is 0.5 or less are ignored. After that, every press reloads
            // the text.
            if (EntryTime > 0.5f && GameManager.InputManager.IsPressed)
            {
                seasonTitle = SeasonBase.Current.GetUserText("/usertext.xml");
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw()
        {
            base.Draw();
        }
    }
}
