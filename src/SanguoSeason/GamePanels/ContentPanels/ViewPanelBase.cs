/*
 * Provides the shared frame for popup content panels: it places a 539×412 popup according to the
 * current resolution and draws a dimmed screen, the popup background, an optional picture, title,
 * description and message. A close button calls Exit. Subclasses set the category fields in their
 * constructors and override SetPositions, calling base first so Position is ready. They also call
 * base Update and Draw so the close button and frame keep working. Opacity is scaled by aoe from
 * Panel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SeasonContracts;
using SanguoSeason.GameScreens;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// 显示面板
    /// </summary>
    public class ViewPanelBase : Panel
    {
        ButtonTexture btBuy;

        ButtonTexture btCloseView;

        protected Vector2 Position;

        /// <summary>
        /// Covers the full Panel.SWidth × Panel.SHeight area; it is computed once, when the panel
        /// is built.
        /// </summary>
        Rectangle fadeScreenDestination = new Rectangle(0, 0, Panel.SWidth, Panel.SHeight);

        /// <summary>
        /// Drawn in dark red 300 px below the origin when non-empty. It is separate from the static
        /// InAppPaymentBase.message.
        /// </summary>
        protected string message = "";

        /// <summary>
        /// A texture path in "Folder\Name" form. Draw takes the part after the backslash as the
        /// key, so the value must contain a backslash.
        /// </summary>
        public string categoryPic = "";
        public string categoryTitle = "";
        public string categoryDesc = "";

        public ViewPanelBase()
            : base()
        {
            // Exit is virtual, so pressing close runs the subclass override, such as the one that
            // clears screen references.
            this.btCloseView = new ButtonTexture(@"MainGame\Star", "Star");
            this.btCloseView.OnButtonPress += (object sender, ButtonPressEventArgs e) =>
            {
                Exit();
            };
        }

        public virtual void SetPositions()
        {
            // Known resolutions pass a fixed virtual screen size and the 539×412 popup size to
            // ComputerCenterPos, then shift up by 10 px or down by 15 px. Other resolutions use
            // InputManager's screen size.
            if (Session.Resolution == "800*480")
            {
                this.Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(800, 480), new Vector2(539, 412)) + new Vector2(0, -10);
            }
            else if (Session.Resolution == "960*640")
            {
                this.Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(800, 480), new Vector2(539, 412)) + new Vector2(0, 15);
            }
            else if (Session.Resolution == "1136*640")
            {
                this.Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(935, 480), new Vector2(539, 412)) + new Vector2(0, 15);
            }
            else if (Session.Resolution == "1024*768" || Session.Resolution == "2048*1536")
            {
                this.Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(1024, 768), new Vector2(539, 412)) + new Vector2(0, 15);
            }
            else
            {
                this.Position = SeasonTools.ComputerCenterPos(Vector2.Zero, new Vector2(InputManager.SWidth, InputManager.SHeight), new Vector2(539, 412)) + new Vector2(0, -10);
            }

            // Places the close button near the popup's top-right corner, at (507, 12) from the
            // origin.
            this.btCloseView.Position = this.Position + new Vector2(507, 12);
            // Runs after Position is computed, so anything the base class positions sees the final
            // origin.
            base.SetPositions();
        }

        public override void Update(Vector2 pos, float elapsed)
        {
            this.btCloseView.Update();
            base.Update(pos , elapsed);
        }
        public override void Draw()
        {
            base.Draw();
            //底板图片
            CacheManager.Draw(@"Share\FadeScreen", this.fadeScreenDestination, Color.White * aoe * 0.5f);
            CacheManager.Draw(@"Share\PopUpPanel", this.Position, Color.White);


            // The content backing image is drawn only for products other than the matching one.
            if (SeasonBase.Product != "CreatorsSeason")
            {
                CacheManager.Draw(@"MainGame\ContentPanel",
                    this.Position + new Vector2(7, 67), Color.White);
            }

            if (!String.IsNullOrEmpty(categoryPic))
            {
                // The two offsets add up to (138, 19), which puts the picture just left of the
                // title drawn at (223, 25).
                CacheManager.Draw(categoryPic, categoryPic.Split('\\')[1],
                   this.Position + new Vector2(178, 25) + new Vector2(-40, -6), Color.White * aoe);
            }

            if (!String.IsNullOrEmpty(categoryTitle))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, categoryTitle, this.Position + new Vector2(223, 25),
                       (SeasonBase.Product == "CreatorsSeason" ? SeasonColor.ShadowBlack : Color.White) * aoe);
            }

            if (!String.IsNullOrEmpty(categoryDesc))
            {
                // The description gets four leading spaces as an indent and goes through
                // WordTools.SplitLineString with 21, then is drawn at 0.8 scale.
                CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.SplitLineString("    " + categoryDesc, 21),
                    this.Position + new Vector2(50, 100), Color.Black * aoe, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            }

            if (!String.IsNullOrEmpty(message))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, message, this.Position + new Vector2(50, 300), 
                    SeasonColor.DarkRed * aoe, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            }

            // Drawn last so the close button sits above everything else in the frame.
            this.btCloseView.Draw();
        }

        public override void Exit()
        {
            base.Exit();
        }
    }
}
