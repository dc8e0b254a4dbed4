/*
 * Shows a tutorial menu built like the creation menu: LearnMode picks between a two-card title
 * view and a browsing view. The two cards switch to Create or Live, and both modes share one
 * browsing UI with three sort checkboxes that act as a single choice, a search box with its
 * button, and the paged journeyList. journeyList is built in the constructor and placed in
 * SetPosition together with the search controls. MarketBase and its three empty subclasses hold
 * listing metadata, all text apart from the comment count.
 */
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using System;
using System.Linq;

namespace SanguoSeason.GameScreens
{
    public class CreatorsLearnScreen : MenuBaseScreen
    {
        /// <summary>
        /// Create and Live draw and update the same controls; only the title set on entry differs.
        /// </summary>
        public LearnMode LearnMode;

        /// <summary>
        /// vecStory is the left card, labelled 创作, and vecMap the right, labelled 体验; SetPosition
        /// leaves them unchanged.
        /// </summary>
        Vector2 vecStory = new Vector2(68, 120), vecMap = new Vector2(435, 120);
        ButtonTexture btCreate;
        ButtonTexture btLive;
        Vector2 posWords;
        Vector2 posExt;
        ButtonTexture btNext;
        ButtonTexture btSearch;
        TextBox tbTitle, tbDesc, tbYear, tbMonth, tbSearch;
        ButtonTexture btSuggest, btNew, btHot;
        ButtonTexture btClose, btOnePlus, btOneMinus;
        ListPagePanel journeyList;

        public static CreatorsLearnScreen Current
        {
            get
            {
                return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is CreatorsLearnScreen) as CreatorsLearnScreen;
            }
        }

        public CreatorsLearnScreen()
        {
            this.seasonTitle = "教学";
            this.viewTopBottom = false;
            // Built in the constructor with a single empty entry and PageCount 7, with its
            // previous and next buttons at the bottom left; SetPosition later places it.
            this.journeyList = new ListPagePanel(new string[] { "" })
            {
                Position = new Vector2(20, 130),
                PageCount = 7,
                BtPrePosition = new Vector2(15, 430),
                BtNextPosition = new Vector2(140, 430),
            };
        }

        public override void LoadContent()
        {
            // Both sub-modes return to None and restore the title; a press in None exits the
            // screen.
            this.OnBackPress += (sender, e) =>
            {
                if (this.LearnMode == LearnMode.None)
                {
                    this.ExitScreen();
                }
                else if (this.LearnMode == LearnMode.Create)
                {
                    this.seasonTitle = "教学";
                    this.LearnMode = LearnMode.None;
                }
                else if (this.LearnMode == LearnMode.Live)
                {
                    this.seasonTitle = "教学";
                    this.LearnMode = LearnMode.None;
                }
            };
            // Each card border is offset 5 px up and left of its avatar so it frames the image.
            this.btCreate = new ButtonTexture("MainMenu\\Border", "Border", vecStory - new Vector2(5f, 5f));
            this.btCreate.OnButtonPress += (sender, e) =>
            {
                this.seasonTitle = "创作";
                this.LearnMode = LearnMode.Create;
                this.EnableTime = 0;
            };
            this.btLive = new ButtonTexture("MainMenu\\Border", "Border", vecMap - new Vector2(5f, 5f));
            this.btLive.OnButtonPress += (sender, e) =>
            {
                this.seasonTitle = "体验";
                this.LearnMode = LearnMode.Live;
                this.EnableTime = 0;
            };
            // The search box accepts Chinese input and starts empty; selecting it marks it
            // Selected.
            this.tbSearch = new TextBox(TextBoxStyle.Tiny, "")
            {
                TextBoxMode = TextBoxMode.Chinese
            };
            this.tbSearch.Text = "";
            this.tbSearch.OnTextBoxSelected += (sender, e) =>
            {
                this.tbSearch.Selected = true;
            };
            this.btSearch = new ButtonTexture("Share\\Button-Light", "Button-Light", Vector2.Zero)
            {
                ViewText = "查找",
                ViewTextPos = new Vector2(16, 0),
                ViewTextColor1 = Color.Black,
            };
            btSearch.OnButtonPress += (sender, e) =>
            {
            };
            // btSuggest starts selected, so one sort choice is active before any press.
            this.btSuggest = new ButtonTexture("MainGame\\CheckBox", "CheckBox", new Vector2(102, 75));
            this.btSuggest.Selected = true;
            this.btSuggest.OnButtonPress += (sender0, e0) =>
            {
                // Each handler clears all three boxes and then selects its own, so exactly one
                // stays checked; pressing the checked one keeps it checked.
                this.btSuggest.Selected = this.btNew.Selected = this.btHot.Selected = false;
                this.btSuggest.Selected = true;
            };
            this.btNew = new ButtonTexture("MainGame\\CheckBox", "CheckBox", new Vector2(222, 75));
            this.btNew.OnButtonPress += (sender0, e0) =>
            {
                this.btSuggest.Selected = this.btNew.Selected = this.btHot.Selected = false;
                this.btNew.Selected = true;
            };
            this.btHot = new ButtonTexture("MainGame\\CheckBox", "CheckBox", new Vector2(342, 75));
            this.btHot.OnButtonPress += (sender0, e0) =>
            {
                this.btSuggest.Selected = this.btNew.Selected = this.btHot.Selected = false;
                this.btHot.Selected = true;
            };

            base.LoadContent();
        }

        public override void SetPosition()
        {
            base.SetPosition();
            if (GameManager.Session.Resolution == "800*480")
            {
                this.posWords = new Vector2(20, 108);
                this.posExt = Vector2.Zero;
                this.whiteScaleOrigin = whiteScale = new Vector2(1f, 1f);
            }
            else if (GameManager.Session.Resolution == "960*640")
            {
                this.posWords = new Vector2(20, 108);
                this.posExt = Vector2.Zero;
                this.whiteScaleOrigin = whiteScale = new Vector2(InputManager.ScaleDraw.X, 1.1657014f);
            }
            else if (GameManager.Session.Resolution == "1136*640")
            {
                this.posWords = new Vector2(20, 108);
                this.posExt = Vector2.Zero;
                this.whiteScaleOrigin = whiteScale = new Vector2(1.1833333f, 1.165f);
            }
            else
            {
                this.posWords = new Vector2(50, 196);
                this.posExt = new Vector2(30, 128);
                this.whiteScaleOrigin = whiteScale = new Vector2(1.28f, 1.75f);
            }

            // The list is placed after the base layout; the search button sits 120 px right of the
            // box, giving (693,77).
            this.journeyList.SetPosition();
            this.tbSearch.Position = new Vector2(573, 77);
            this.btSearch.Position = this.tbSearch.Position + new Vector2(120, 0);
        }

        public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (this.UpdatePre(gameTime)) return;
            //增加一个标题菜单
            if (this.LearnMode == LearnMode.None)
            {
                // The cards ignore input until EntryTime passes 0.5.
                if (this.EntryTime > 0.5f)
                {
                    btCreate.Update();
                    btLive.Update();
                }
            }
            else if (this.LearnMode == LearnMode.Create || this.LearnMode == LearnMode.Live)
            {
                // Input is handled before the box's own Update each frame.
                tbSearch.HandleInput(gameTime);
                tbSearch.Update(gameTime);

                this.btSearch.Update();
                this.journeyList.Update();
                // The page's item buttons are updated here in addition to journeyList.Update.
                foreach (var bt in journeyList.btSelectListPaged)
                {
                    bt.Update();
                }

                this.btSuggest.Update();
                this.btNew.Update();
                this.btHot.Update();
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw()
        {
            base.Draw();

            if (this.LearnMode == LearnMode.None)
            {
                CacheManager.DrawAvatar(@"Avatars\Story\ZhuGeShenSi.jpg", vecStory, Color.White, new Vector2(0.5849057f, 0.84150946f));
                CacheManager.DrawAvatar(@"Avatars\Story\WenRenDuiYi.jpg", vecMap, Color.White, new Vector2(0.5849057f, 0.84150946f));
                btCreate.Draw();
                btLive.Draw();
                CacheManager.DrawString(LightAncient, "创作", vecStory + new Vector2(128, 262), Color.Black);
                CacheManager.DrawString(LightAncient, "体验", vecMap + new Vector2(128, 262), Color.Black);
            }
            else if (this.LearnMode == LearnMode.Create || this.LearnMode == LearnMode.Live)
            {
                // Each sort label is drawn 45 px right of and 5 px below its checkbox, e.g.
                // btSuggest at (102,75) puts 推荐 at (147,80).
                CacheManager.DrawString(LightAncient, "选取：", new Vector2(20, 80), Color.Black);
                btSuggest.Draw();
                CacheManager.DrawString(LightAncient, "推荐", btSuggest.Position + new Vector2(45, 5), Color.Black);
                btNew.Draw();
                CacheManager.DrawString(LightAncient, "最新", btNew.Position + new Vector2(45, 5), Color.Black);
                btHot.Draw();
                CacheManager.DrawString(LightAncient, "热门", btHot.Position + new Vector2(45, 5), Color.Black);
                tbSearch.Draw();
                btSearch.Draw();
                journeyList.Draw();
            }
            this.DrawAfter();
        }
    }

    /// <summary>
    /// Listing record used as a base; its constructor is protected, so only subclasses can be
    /// created. Times, price, version and length are kept as strings, and only Comments is numeric.
    /// </summary>
    public abstract class MarketBase
    {
        public String English { get; set; }
        public String Avatar { get; set; }
        public String Title { get; set; }
        public String Author { get; set; }
        public String Desc { get; set; }
        public String Ver { get; set; }
        public String Price { get; set; }
        public String Status { get; set; }
        public String AvatarStatus { get; set; }
        public String Length { get; set; }
        public int Comments { get; set; }
        public string CreateTime { get; set; }
        public string RefreshTime { get; set; }
        protected MarketBase() { }
    }

    /// <summary>
    /// Adds nothing to MarketBase; the three subclasses differ only by type.
    /// </summary>
    public class MarketHero : MarketBase
    {

    }

    public class MarketBattle : MarketBase
    {

    }

    public class MarketMap : MarketBase
    {

    }

}
