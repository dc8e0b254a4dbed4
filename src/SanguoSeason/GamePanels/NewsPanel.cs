/*
 * Shows a news board button that opens a NewsGameScreen when pressed, with a marker texture shown
 * while the server status reports changed news. The board image and its placement depend on the
 * product name and, otherwise, on Session.Resolution. Update sets the marker's visibility every
 * frame, and Draw adds a text label only in the Creators product.
 */
namespace SanguoSeason.GamePanels
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SanguoSeason.GameManager;
    using SanguoSeason.GameScreens;

    public class NewsPanel
    {
        private ButtonTexture btNews;
        private AlphaTexture atNew;

        public NewsPanel()
        {
            // Both branches use the same start position; SetPosition then moves the board per
            // product or resolution.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                bool flag = true;
                this.btNews = new ButtonTexture("Creators\\NewsBoard", "NewsBoard", new Microsoft.Xna.Framework.Vector2?(new Microsoft.Xna.Framework.Vector2(672f, 16f)), null) {
                    Visible = flag,
                    Enable = flag
                };
            }
            else
            {
                bool flag2 = true;
                this.btNews = new ButtonTexture("MainMenu\\NewsBoard", "NewsBoard", new Microsoft.Xna.Framework.Vector2?(new Microsoft.Xna.Framework.Vector2(672f, 16f)), null) {
                    Visible = flag2,
                    Enable = flag2
                };
            }
            this.btNews.OnButtonPress += delegate (object sender, ButtonPressEventArgs e) {
                CoreGame.Current.ScreenManager.AddScreen((GameScreen) new NewsGameScreen());
            };
            // The marker's position is set only in SetPosition.
            this.atNew = new AlphaTexture("新");
            this.atNew.Color = Microsoft.Xna.Framework.Color.Black;
        }

        public void SetPosition()
        {
            // The product check comes first, so for that product the resolution is ignored. An
            // unlisted resolution leaves the board at its constructor position and the marker
            // unplaced.
            if (SeasonBase.Product == "CreatorsSeason")
            {
                this.btNews.Position = new Microsoft.Xna.Framework.Vector2(730f, 10f);
                this.atNew.Position = this.btNews.Position + new Microsoft.Xna.Framework.Vector2(70f, 11f);
            }
            else if (Session.Resolution == "800*480")
            {
                this.btNews.Position = new Microsoft.Xna.Framework.Vector2(672f, 16f);
                this.atNew.Position = this.btNews.Position + new Microsoft.Xna.Framework.Vector2(12f, 17f);
            }
            else if (Session.Resolution == "960*640")
            {
                this.btNews.Position = new Microsoft.Xna.Framework.Vector2(672f, 16f);
                this.atNew.Position = this.btNews.Position + new Microsoft.Xna.Framework.Vector2(12f, 17f);
            }
            else if (Session.Resolution == "1136*640")
            {
                // The 1136 wide layout reuses the 800*480 placement shifted 146 pixels right.
                Microsoft.Xna.Framework.Vector2 vector = new Microsoft.Xna.Framework.Vector2(146f, 0f);
                this.btNews.Position = new Microsoft.Xna.Framework.Vector2(672f, 16f) + vector;
                this.atNew.Position = this.btNews.Position + new Microsoft.Xna.Framework.Vector2(12f, 17f);
            }
            else if (Session.Resolution == "1024*768")
            {
                this.btNews.Position = new Microsoft.Xna.Framework.Vector2(857f, 26f);
                this.atNew.Position = this.btNews.Position + new Microsoft.Xna.Framework.Vector2(12f, 17f);
            }
        }

        public void Update(float gameTime)
        {
            this.btNews.Update();
            this.atNew.Update(gameTime);
            // Visibility follows the flag every frame, so the marker hides as soon as NewsChanged
            // turns false.
            if (ServerStatusManager.NewsChanged)
            {
                this.atNew.Visible = true;
            }
            else
            {
                this.atNew.Visible = false;
            }
        }

        public void Draw(Microsoft.Xna.Framework.Color alphaColor)
        {
            // alphaColor tints the board and the label.
            this.btNews.Draw(null, alphaColor);
            this.atNew.Draw();
            if (SeasonBase.Product == "CreatorsSeason")
            {
                // The label is drawn at a fixed point, not relative to btNews.Position.
                CacheManager.DrawString(CoreGame.Current.LightAncient, "告示", new Microsoft.Xna.Framework.Vector2(667f, 32f), alphaColor, false, false);
            }
        }
    }
}
