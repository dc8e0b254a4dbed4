/*
 * Runs the temple screen of a city view: a chat flow built from dialogue lists and a paged gallery
 * of story cards that can be opened one at a time. LoadContent picks the dialogue set by language
 * and builds a picture/text toggle pair. ChangeViewState rebuilds the current page of card buttons
 * whenever the view switches to StoryCard. HandleInput and Draw both branch on the same shared
 * state: cityViewType selects the StoryCard mode, and viewCard being null means the gallery grid,
 * otherwise the detail view of that card.
 */
using System;
using System.Collections.Generic;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameScreens.CityView;
using System.Linq;
using SanguoSeason.Tools;
using SanguoSeason.GamePanels.ControlPanels;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public class TemplePanel : CityContentPanel
    {
        List<ButtonTexture> btControlList = new List<ButtonTexture>();
        List<ButtonTexture> btHistoriesList = new List<ButtonTexture>();
        /// <summary>
        /// Card buttons for the current page, rebuilt by ProcessPage; each button's ID holds the
        /// card's Name, used to find the card and build its image path, and its Name holds the
        /// Title shown as the caption.
        /// </summary>
        List<ButtonTexture> btStoryBackList = new List<ButtonTexture>();
        int pageCount;
        /// <summary>
        /// Used only to decide whether a next page exists; for example, with 13 cards, page 2 gives
        /// 12 &lt; 13 so Next shows, while page 3 gives 18 and Next hides.
        /// </summary>
        const int PerPageNumber = 6;

        /// <summary>
        /// Null shows the gallery grid; a card button sets it to open that card, and the back
        /// button clears it again.
        /// </summary>
        StoryCard viewCard;

        /// <summary>
        /// Act as a radio pair: pressing either selects it and deselects the other, and Draw reads
        /// btPicture.Selected to choose between image and text.
        /// </summary>
        ButtonTexture btPicture, btText;

        public TemplePanel(Building build, CityData cd)
            : base(build, cd)
        {
            // Pages are 1-based: Previous is shown only above page 1, and leaving the gallery
            // resets to 1.
            currentPage = 1;
        }

        public override void LoadContent()
        {
            mainViewType = cityViewType = CityViewType.Temple;
            // ChangeViewState looks up Chat, StoryCard and BackToStreet by these names in
            // diMainList.
            buttonCommands = new string[] { "Chat", "StoryCard", "BackToStreet", "ViewInfo", "Employee", "GoBack" };

            if (Session.IsEnglish)
            {
                entryDialogue = new Dialogue(0, "Old Man", "Hi! This general, how is everything going recently? The world, the military forces of the time!");
                generalDialogue = new Dialogue(0, "Asker", "A bad workman always blames his tools. A bird in the hand is worth than two in the bush.");
                treasureDialogue = new Dialogue(0, "Old Man", "A boaster and a liar are cousins-german. A bully is always a coward.");
                dialogueList = new List<Dialogue> { 
                    new Dialogue(0, "Old Man", "Domains under heaven, after a long period of division, tends to unite; after a long period of union, tends to divide."), 
                    new Dialogue(1, "Answer", "That's right.", string.Empty, 1)
                };
                dialogueList2 = new List<Dialogue>  { 
                    new Dialogue(0, "Asker", "A faithful friend is hard to find. A friend in need is a friend indeed."),
                    new Dialogue(1, "Answer", "A friend is easier lost than found. A friend is never known till a man has need.", string.Empty, 1),
                    new Dialogue(2, "Asker", "A fox may grow gray, but never good. A fall into a pit, a gain in your wit."),
                    new Dialogue(3, "Answer", "Adversity makes a man wise, not rich.", string.Empty, 1)
                };
            }
            else
            {
                entryDialogue = new Dialogue(0, "Monk", "静心修身，以观人间百态。");
                generalDialogue = new Dialogue(0, "Asker", "明公，今当光复中原，兴复汉室，以平天下之乱，解黎民之难！");
                treasureDialogue = new Dialogue(0, "Monk", "吾见天下名士多矣，未有若君者也！君善自持。吾等父老拜托了。", null);
                dialogueList = new List<Dialogue> { 
                    new Dialogue(0, "Monk", "英雄可愿闻文武之论乎？"), 
					new Dialogue(1, "Answer", "愿闻其详。", string.Empty, 1),
                    new Dialogue(2, "Monk", "治天下之大具有二，文与武也；用武则先威，用文则先德，威德以相济。"),
                    new Dialogue(3, "Monk", "而後王道备矣……往者天下大乱，上下失序，明公用武攘之，十平其九。"),
                    new Dialogue(4, "Monk", "愚以为可且按甲寝兵，息军养士，分土定封，论功行赏。"),
					new Dialogue(5, "Answer", "谨受教！", string.Empty, 1)
                };
                dialogueList2 = new List<Dialogue>  { 
                    new Dialogue(0, "Asker", "明公，今雄杰并起，天下分崩，君以千里之众，当四战之地。"),
                    new Dialogue(1, "Asker", "抚剑顾眄，亦足以为人豪，而反制于人，不以鄙乎！"),
                    new Dialogue(2, "Asker", "观天下形势，俟时事之变通，此为纵横之一时也。"),
                    new Dialogue(3, "Answer", "{0}所言甚是啊！", "Asker", 1)
                };
            }
            // Starts selected so a freshly opened card shows its picture first.
            btPicture = new ButtonTexture("Share\\Button", "Button", ContentPanel.backPos + new Vector2(60, 420))
            {
                ViewText = "图片展示",
                ViewTextColor1 = Color.Black,
                ViewTextColor2 = Color.White,
                ViewTextPos = new Vector2(7, 4),
                Selected = true,
            };
            // The handler reads btText only when pressed, after LoadContent has assigned it below.
            btPicture.OnButtonPress += (sender, e) =>
            {
                btPicture.Selected = true;
                btText.Selected = false;
            };

            btText = new ButtonTexture("Share\\Button", "Button", ContentPanel.backPos + new Vector2(245, 420))
            {
                ViewText = "文字描述",
                ViewTextColor1 = Color.Black,
                ViewTextColor2 = Color.White,
                ViewTextPos = new Vector2(7, 4)
            };
            btText.OnButtonPress += (sender, e) =>
            {
                btPicture.Selected = false;
                btText.Selected = true;
            };
            base.LoadContent();
        }

        void ProcessPage(int index)
        {
            btHistoriesList.Clear();
            btStoryBackList.Clear();

            // pageCount and currentPage go by ref so GetPageList can update them along with
            // returning the cards for this page.
            var curCards = GenericTools.GetPageList<StoryCard>(Session.GameData.StoryCardList, index.ToString(), 6, ref pageCount, ref currentPage);
            for (int i = 0; i < curCards.Count; i++)
            {
                var sc = curCards[i];

                // Created with no position; SetPos places every button once the list is complete.
                ButtonTexture bt = new ButtonTexture("CityView\\Board", "Board", null);
                bt.ID = sc.Name;
                bt.Name = sc.Title;
                bt.OnButtonPress += (sender, e) =>
                {
                    // Looks the card up by the pressed button's ID; if no card matches,
                    // FirstOrDefault leaves viewCard null and the gallery stays shown.
                    viewCard = Session.GameData.StoryCardList.FirstOrDefault(sc1 => sc1.Name == (sender as ButtonTexture).ID);
                };

                btStoryBackList.Add(bt);
            }

            SetPos(ContentPanel.backPos, Vector2.Zero);
        }

        public void SetPos(Vector2 basePos, Vector2 controlPos)
        {
            for (int i = 0; i < btStoryBackList.Count; i++)
            {
                // Lays cards out three per row, 172 apart horizontally and 152 vertically, shifted
                // up-left by 2; for i = 4 the column is 1 and row 1, giving (221, 260) from
                // basePos.
                btStoryBackList[i].Position = basePos + new Vector2(51 + i % 3 * 172, 18 + i / 3 * 152 + 92) - new Vector2(2, 2);
            }
        }

        protected override void ChangeViewState(object sender, ButtonPressEventArgs e)
        {
            if (!ChangeViewStateBase(sender, e))
            {
                // Returning to the main temple view brings the three main buttons back.
                if (cityViewType == mainViewType)
                {
                    diMainList["Chat"].Visible = diMainList["StoryCard"].Visible = diMainList["BackToStreet"].Visible = true;
                }
                else if (cityViewType == CityViewType.StoryCard)
                {
                    // Entering the gallery rebuilds the card buttons for the current page before
                    // base handling.
                    ProcessPage(currentPage);
                }
            }
            base.ChangeViewState(sender, e);
        }

        public override void Update(Vector2 basePos, float elapsed)
        {
            base.Update(basePos, elapsed);
        }

        public override void HandleInput()
        {
            // Read once so every button updated in this frame sees the same press state.
            bool mousePressed = InputManager.IsPressed;
            // When the base handler reports true, it has consumed the input and this panel does
            // nothing more.
            if (!HandleInputBase())
            {
                if (cityViewType == CityViewType.StoryCard)
                {
                    if (viewCard == null)
                    {
                        btHistoriesList.ForEach(bt => bt.Update(poX, poY, null, mousePressed));
                        btStoryBackList.ForEach(bt => bt.Update(poX, poY, null, mousePressed));
                        // Pager slot 0 steps back, slot 1 leaves the view and slot 2 steps
                        // forward; visibility is reset every frame from the page number.
                        btPagerControls[0].Visible = currentPage > 1;
                        btPagerControls[1].Visible = true;
                        btPagerControls[2].Visible = currentPage * PerPageNumber < Session.GameData.StoryCardList.Count;
                        btPagerControls.ForEach(bt => bt.Update(poX, poY, Position, mousePressed));
                        if (mousePressed)
                        {
                            if (btPagerControls[0].MouseOver)
                            { currentPage--; ProcessPage(currentPage); }
                            else if (btPagerControls[1].MouseOver)
                            { btPagerControls.ForEach(bt => bt.Visible = false); cityViewType = CityViewType.Temple; currentPage = 1; ChangeViewState(null, null); }
                            else if (btPagerControls[2].MouseOver)
                            { currentPage++; ProcessPage(currentPage); }
                        }
                    }
                    else
                    {
                        // In the detail view only the back control stays visible.
                        btPagerControls.ForEach(bt => bt.Visible = false);
                        btPagerControls[1].Visible = true;
                        btPagerControls.ForEach(bt => bt.Update(poX, poY, Position, mousePressed));
                        // Closing the card rebuilds the gallery through ChangeViewState; the
                        // return skips updating the toggles in that frame.
                        if (mousePressed && btPagerControls[1].MouseOver)
                        { cityViewType = CityViewType.StoryCard; viewCard = null; ChangeViewState(null, null); return; }
                        btPicture.Update();
                        btText.Update();
                    }
                }
            }
        }

        public override void Draw()
        {
            DrawPre();
            // A translucent white panel goes under everything else drawn in the StoryCard view.
            if (cityViewType == CityViewType.StoryCard)
                CacheManager.Draw("CityView\\ContentWhitePanel", ContentPanel.backPos, Color.White * 0.3f);
            if (!DrawBase())
            {
                if (cityViewType == CityViewType.StoryCard)
                {
                    if (viewCard == null)
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, "历史典故", ContentPanel.backPos + new Vector2(188, 24), SeasonColor.DarkRed, false, false);
                        for (int i = 0; i < 6; i++)
                        {
                            // Stops early on a last page holding fewer than six cards.
                            if (i >= btStoryBackList.Count) break;

                            btStoryBackList[i].Draw();
                            // The +2 offset undoes the -2 applied in SetPos, so the image sits
                            // inside the board frame.
                            CacheManager.DrawAvatar("Avatars\\Story\\" + btStoryBackList[i].ID + ".jpg", btStoryBackList[i].Position + new Vector2(2, 2), Color.White, new Vector2(0.228f, 0.352f));
                            if (!Session.IsEnglish)
                            {
                                // Centres the caption by title length: 3 characters shift it 21, 4
                                // shift it 8 and any other length shifts it -5.
                                CacheManager.DrawString(CoreGame.Current.LightAncient, btStoryBackList[i].Name, btStoryBackList[i].Position + new Vector2((btStoryBackList[i].Name.Length == 3 ? 21 : (btStoryBackList[i].Name.Length == 4 ? 8 : -5)), 100), SeasonColor.DarkRed, false, false);
                            }
                        }
                    }
                    else
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncientL, viewCard.Title, ContentPanel.backPos + new Vector2(185, 24), SeasonColor.DarkRed, false, false);
                        CacheManager.Draw("CityView\\StoryBoard", ContentPanel.backPos + new Vector2(18, 94), Color.White);
                        if (btPicture.Selected)
                            CacheManager.DrawAvatar("Avatars\\Story\\" + viewCard.Name + ".jpg", ContentPanel.backPos + new Vector2(20, 97), Color.White, new Vector2(1.018f, 1.05f));
                        else
                            CacheManager.DrawString(CoreGame.Current.LightAncient, viewCard.Content.SplitLineString(19), ContentPanel.backPos + new Vector2(23, 108), Color.Black, false, false);
                        
                        btPicture.Draw();
                        btText.Draw();
                    }
                }
            }
            DrawAfter();
        }

        public override void Exit()
        {
            // With fade-out enabled, Exit only starts the transition; base.Exit and clearing the
            // screen's panel reference are skipped on this call.
            if (EnableFadeOut)
            {
                screenState = GameScreens.ScreenState.TransitionOff;
                return;
            }
            base.Exit();
            // Drops CityViewScreen's reference to this panel after the base exit.
            CityViewScreen.Current.templePanel = null;
        }
    }
}
