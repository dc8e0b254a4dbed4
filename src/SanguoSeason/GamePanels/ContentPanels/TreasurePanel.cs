/*
 * Two panels for treasures. TreasurePanel shows one owned treasure: a speaker's dialogue line, the
 * treasure's picture, name, degree and description, plus stat bonuses while the description is
 * collapsed; plus and minus buttons switch between a four-line and a nine-line description.
 * TreasureSelectPanel lists treasure owners five per page with a detail button and a check box per
 * row. A detail press opens a TreasurePanel on CityViewScreen.Current if it exists, otherwise on
 * MainGameScreen.Current, and both panels' Exit clear their slot on that same screen. Paging state
 * (pageid, count, page) is static and shared by every TreasureSelectPanel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using Microsoft.Xna.Framework.Content;
using SanguoSeason.GamePanels;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public class TreasurePanel : MainContentPanel
    {
        private static Texture2D texTreasure = null;

        /// <summary>
        /// Static, so each TreasurePanel constructor overwrites it for all instances; DrawDialogue
        /// adds the panel's Position to it.
        /// </summary>
        protected static Vector2 textTexturePositon;//内容文本的坐标

        ButtonTexture btTreasure;
        TreasureOwner treasureOwner;
        ButtonTexture btPlus;
        ButtonTexture btMinus;
        Dialogue treasureDialogue;
        /// <summary>
        /// True keeps the description to 4 lines and shows the stats row; false allows up to 9
        /// lines.
        /// </summary>
        bool treaDescViewLess = true;
        string treaDesc = "";
        protected string message = "";
        /// <summary>
        /// Defaults used when the constructor gets a null or empty speaker or message.
        /// </summary>
        public string speaker = "Blacksmith Shop Boss", originMes = "今当明先圣之教，易民视听，使海内斐然向风，则远人不服可文德来之。";

        public TreasurePanel(TreasureOwner treaOwner, string sp = "", string me = "")
        {
            treasureOwner = treaOwner;
            if (!string.IsNullOrEmpty(sp))
            {
                speaker = sp;
            }
            if (!string.IsNullOrEmpty(me))
            {
                originMes = me;
            }
            treasureDialogue = new Dialogue(0, speaker, originMes, null, 0);
            btTreasure = new ButtonTexture("MainGame\\TreasureBorder", "TreasureBorder", backPos + new Vector2(39, 153));
            textTexturePositon = backPos + new Vector2(18, 15);
            // Plus and minus share one spot; Update shows at most one of them and moves the minus
            // down as the text grows.
            btPlus = new ButtonTexture("Share\\Plus", "Plus", backPos + new Vector2(526, 271));
            btPlus.Visible = false;
            btPlus.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                treaDescViewLess = false;
            };
            btMinus = new ButtonTexture("Share\\Minus", "Minus", backPos + new Vector2(526, 271));
            btMinus.Visible = false;
            btMinus.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
            {
                treaDescViewLess = true;
            };
        }
        public override void Update(Vector2 pos, float elapsed)
        {
            int c = 0, lineCount = 0;
            if (treaDescViewLess)
            {
                // Update treats c as the number of lines produced and a result ending in ".." as
                // cut short; the text is rebuilt every frame, so toggling takes effect at once.
                treaDesc = WordTools.SplitLineString(treasureOwner.Treasure.Description, 14, 4, out c, out lineCount);
            }
            else
            {
                treaDesc = WordTools.SplitLineString(treasureOwner.Treasure.Description, 14, 9, out c, out lineCount);
            }
            // Fewer than 4 lines hide both buttons; exactly 4 ending in ".." shows plus; more than
            // 4, which only the 9-line limit allows, shows minus. Only the visible button gets
            // Update.
            if (c < 4)
            {
                btPlus.Visible = btMinus.Visible = false;
            }
            if (c == 4)
            {
                if (treaDesc.EndsWith(".."))
                {
                    btPlus.Visible = true;
                    btPlus.Update();
                    btMinus.Visible = false;
                }
                else
                {
                    btPlus.Visible = btMinus.Visible = false;
                }
            }
            else if (c > 4)
            {
                btPlus.Visible = false;
                btMinus.Visible = true;
                btMinus.Update();
                // Minus drops 32 px per line past four: c = 7 puts it at y 271 + 96 = 367.
                btMinus.Position = backPos + new Vector2(526, 271 + 32 * (c - 4));
            }
            base.Update(pos, elapsed);
        }
        public override void Draw()
        {
            base.Draw();
            // The current battle hero is passed as the answer and no asker is given.
            DrawDialogue(treasureDialogue, null, Session.Singleton.GameDataExpand.BattleHero);
            //绘制宝物描述背景板
            CacheManager.Draw("MainGame\\TalkContent", backPos + new Vector2(18, 134), Color.White * tranAlpha * 0.6f);

            btTreasure.Draw();
            //透明层
            CacheManager.DrawAvatar("Share\\None.png",
                btTreasure.Position + new Vector2(3, 3), Color.White, 1f, false);
            // The picture file is picked by the owner's Name and drawn over the "None" layer at
            // the same spot.
            CacheManager.DrawAvatar("Avatars\\Treasure\\" + treasureOwner.Name + ".jpg",
                btTreasure.Position + new Vector2(3, 3),
                Color.White, 1f, false);
            Vector2 namePostion = Vector2.Zero;
            // Shifts the name left as it grows, about 16 px per character, to keep it under the
            // border: 2 characters at x 30, 3 at 14, 4 at 0, any other length at -16.
            if (treasureOwner.Treasure.Name.Length == 2)
            {
                namePostion = new Vector2(30, 175);
            }
            else if (treasureOwner.Treasure.Name.Length == 3)
            {
                namePostion = new Vector2(14, 175);
            }
            else if (treasureOwner.Treasure.Name.Length == 4)
            {
                namePostion = new Vector2(0, 175);
            }
            else
            {
                namePostion = new Vector2(-16, 175);
            }
            CacheManager.DrawString(CoreGame.Current.LightAncient, treasureOwner.Treasure.Name, btTreasure.Position + namePostion, Color.Black, false);


            CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertEnumName(treasureOwner.Treasure.TreasureDegree.ToString()), backPos + new Vector2(210, 142), Color.Green, false);
            CacheManager.DrawString(CoreGame.Current.LightAncient, "【宝物简介】", backPos + new Vector2(300, 142), SeasonColor.DarkRed, false);


            // Plus and minus are drawn only when there is description text.
            if (!string.IsNullOrEmpty(treaDesc))
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, treaDesc, backPos + new Vector2(160, 175), Color.Black, false);
                btPlus.Draw();
                btMinus.Draw();
            }
            // The stats row at y 310 sits below the collapsed four lines; it is hidden while
            // expanded, when the text runs further down.
            if (treaDescViewLess)
            {
                CacheManager.DrawString(CoreGame.Current.LightAncient, "政治   武力   智力   健康", backPos + new Vector2(160, 310), Color.Black, false);
                // Bonus values sit 96 px apart to line up under the four labels drawn above.
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.PoliticsPlus.ToString(), backPos + new Vector2(220, 310), SeasonColor.DarkRed, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.ForcePlus.ToString(), backPos + new Vector2(316, 310), SeasonColor.DarkRed, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.IntellectPlus.ToString(), backPos + new Vector2(412, 310), SeasonColor.DarkRed, false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.HealthPlus.ToString(), backPos + new Vector2(508, 310), SeasonColor.DarkRed, false);

            }
            DrawAfter();

        }
        /// <summary>
        /// Draws a speaker banner, avatar, name and content for one dialogue. A SpeakIndex above 0
        /// moves the row down 158 px per index, puts the avatar at the right (x 473) and the text
        /// at x 33; otherwise the avatar is at x 26 and the text at x 108. A non-empty message
        /// field replaces the dialogue's own content, and content wraps at 16.
        /// </summary>
        protected void DrawDialogue(Dialogue dialogue, GeneralData Asker, GeneralData Answer)
        {
            dialogue.Asker = Asker;
            dialogue.Answer = Answer;
            // textTexturePositon already includes backPos, so only Position is added here, while
            // the other parts add Position plus backPos.
            CacheManager.Draw("MainGame\\SpeakBanner-Big", textTexturePositon + this.Position + new Vector2(0, 158 * dialogue.SpeakIndex), tranColor);//说话人员框
            if (!string.IsNullOrEmpty(dialogue.SpeakerFull))
            {
                CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(dialogue.SpeakerFull, Session.Singleton.GameDataExpand),
                    Position + backPos + new Vector2(dialogue.SpeakIndex > 0 ? 473 : 26, 24 + 158 * dialogue.SpeakIndex) + new Vector2(-3, -3), tranAlpha);//头像
            }
            CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(dialogue.SpeakerFull2),
                Position + backPos + new Vector2(dialogue.SpeakIndex > 0 ? 33 : 108, 22 + 158 * dialogue.SpeakIndex), Color.Black * tranAlpha, false);
            string cc = (string.IsNullOrEmpty(message) ? dialogue.ContentFull : message);
            CacheManager.DrawString(CoreGame.Current.LightAncient, WordTools.SplitLineString(cc, 16),
                Position + backPos + new Vector2(dialogue.SpeakIndex > 0 ? 33 : 108, 56 + 158 * dialogue.SpeakIndex), Color.Black * tranAlpha, false);
        }

        public override void Exit()
        {
            base.Exit();
            // Same screen choice the detail button uses when opening this panel, so the slot that
            // holds it is the one cleared.
            if (GameScreens.CityView.CityViewScreen.Current != null)
            {
                GameScreens.CityView.CityViewScreen.Current.treasurePanel = null;
            }
            else
            {
                GameScreens.MainGameScreen.Current.treasurePanel = null;
            }
        }
    }

    /// <summary>
    /// 宝物选择全覆盖式界面（ePanel）
    /// </summary>
    public class TreasureSelectPanel : MainContentPanel
    {
        /// <summary>
        /// pageid is the 1-based page shown; count and page are written by GetPageList each time a
        /// paged property is read, and Update reads page as the current page and count as the last
        /// one.
        /// </summary>
        public static int pageid = 1, count = 0, page = 0;
        private static Texture2D texTreasure = null;
        ButtonTexture btUp;
        ButtonTexture btDown;
        List<TreasureOwner> treasureOwnerList;
        List<ButtonTexture> btTreasures, btDetails, btChecks;
        /// <summary>
        /// Each read recomputes the five-item slice for pageid, so the three lists stay on the same
        /// page as long as they hold the same number of items.
        /// </summary>
        private List<ButtonTexture> btTreasuresPaged
        {
            get { return GenericTools.GetPageList<ButtonTexture>(btTreasures, pageid.ToString(), 5, out count, out page); }
        }
        private List<ButtonTexture> btDetailsPaged
        {
            get { return GenericTools.GetPageList<ButtonTexture>(btDetails, pageid.ToString(), 5, out count, out page); }
        }
        private List<ButtonTexture> btChecksPaged
        {
            get { return GenericTools.GetPageList<ButtonTexture>(btChecks, pageid.ToString(), 5, out count, out page); }
        }

        /// <summary>
        /// In One mode a check box press closes the panel, and Exit keeps only the last checked ID.
        /// </summary>
        public TreasureSelectMode TreasureSelectMode;
        public TreasurePanelDisplay TreasurePanelDisplay;
        public string[] results = new string[] { };
        /// <summary>
        /// While true, Update sets every check box on the current page from results each frame,
        /// overriding whatever Selected held.
        /// </summary>
        public bool ResultChecked = true;
        public GameObjects.GameData.TreasureCategory TreasureType;

        public TreasureSelectPanel(List<TreasureOwner> list)
        {
            // Reset because pageid is static and would otherwise carry over from a previous panel.
            pageid = 1;
            treasureOwnerList = list;
            btTreasures = new List<ButtonTexture>();
            btDetails = new List<ButtonTexture>();
            btChecks = new List<ButtonTexture>();
            btUp = new ButtonTexture("Share\\LeftAndRight", "Left", backPos + new Vector2(27, 417));
            // No bounds here; Update disables these buttons at the first and last page.
            btUp.OnButtonPress += delegate(object sender, ButtonPressEventArgs e) { pageid--; };
            btDown = new ButtonTexture("Share\\LeftAndRight", "Right", backPos + new Vector2(468, 417));
            btDown.OnButtonPress += delegate(object sender, ButtonPressEventArgs e) { pageid++; };
            for (int i = 0; i < treasureOwnerList.Count; i++)
            {
                TreasureOwner to = treasureOwnerList[i];

                // Rows repeat every five items through i % 5, so each page reuses the same five
                // slots: item 7 lands in row 2 at y 12 + 158 = 170.
                ButtonTexture btTreasure = new ButtonTexture("MainMenu\\GeneralBack", "GeneralBack",
                    backPos + new Vector2(12, 12 + 79 * (i % 5)));
                btTreasure.ID = to.Name;
                btTreasure.Sound = false;
                btTreasures.Add(btTreasure);

                ButtonTexture btDetail = new ButtonTexture("MainGame\\Detail", "Detail", backPos + new Vector2(434, 40 + 79 * (i % 5)));
                btDetail.ID = to.Name;
                btDetail.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
                {
                    // Finds the owner by Name from the pressed button's ID; the first match wins.
                    var treasureOwnerEx = treasureOwnerList.FirstOrDefault(tr => tr.Name == (sender as ButtonTexture).ID);
                    TreasurePanel tmp = new TreasurePanel(treasureOwnerEx);
                    tmp.tranTime = 0.5f;
                    // On the city view the detail panel goes into its treasurePanel slot;
                    // otherwise the main screen switches to OneGeneral first. Either way, closing
                    // it resets entryTime on that screen's treasurePanel.
                    if (GameScreens.CityView.CityViewScreen.Current != null)
                    {
                        tmp.OnExit += delegate(object sender0, EventArgs e0)
                        {
                            GameScreens.CityView.CityViewScreen.Current.treasurePanel.entryTime = 0;
                        };
                        GameScreens.CityView.CityViewScreen.Current.treasurePanel = tmp;
                    }
                    else
                    {
                        GameScreens.MainGameScreen.Current.MainContentView = GameScreens.MainContentView.OneGeneral;
                        tmp.OnExit += delegate(object sender0, EventArgs e0)
                        {
                            GameScreens.MainGameScreen.Current.treasurePanel.entryTime = 0;
                        };
                        GameScreens.MainGameScreen.Current.treasurePanel = tmp;
                    }
                };
                btDetails.Add(btDetail);
                ButtonTexture btCheck = new ButtonTexture("MainGame\\CheckBox", "CheckBox", backPos + new Vector2(490, 40 + 79 * (i % 5)));
                btCheck.ID = to.Name;
                // Starts checked when the treasure has an owner.
                btCheck.Selected = !string.IsNullOrEmpty(to.Owner);
                btCheck.OnButtonPress += delegate(object sender, ButtonPressEventArgs e)
                {
                    ButtonTexture marked = (ButtonTexture)sender;
                    // Toggles only while the cursor is over the box.
                    if (marked.MouseOver)
                    {
                        marked.Selected = !marked.Selected;
                        if (TreasureSelectMode == TreasureSelectMode.One)
                        {
                            this.Exit();
                        }
                    }
                };
                btChecks.Add(btCheck);
            }
        }
        public override void Update(Vector2 pos, float elapsed)
        {
            btTreasuresPaged.ForEach(bt => bt.Update());
            btDetailsPaged.ForEach(bt => bt.Update());
            btChecksPaged.ForEach(bt =>
            {
                bt.Update();
                if (ResultChecked)
                {
                    if (results.Contains(bt.ID))
                    {
                        bt.Selected = true;
                    }
                    else
                    {
                        bt.Selected = false;
                    }
                }
            });
            // Both start enabled each frame. Up is disabled on page 1, and down on the last page
            // or when the list is empty, where count is 0.
            btUp.Enable = btDown.Enable = true;
            if (page == 1)
            {
                btUp.Enable = false;
            }
            if (pageid == count || count == 0) { btDown.Enable = false; }
            btUp.Update();
            btDown.Update();
            // The base gets Vector2.Zero rather than the passed position.
            base.Update(Vector2.Zero, elapsed);
        }
        public override void Draw()
        {
            base.Draw();
            CacheManager.Draw("MainGame\\MainContent", backPos + new Vector2(10, 10), tranColor);
            if (treasureOwnerList == null || treasureOwnerList.Count == 0)
            {
                // "国库空虚" (treasury empty) is shown for a null or empty list.
                CacheManager.DrawString(CoreGame.Current.LightAncient, "国库空虚", backPos + new Vector2(35, 50), SeasonColor.DarkRed, false);
            }
            foreach (var btTreasure in btTreasuresPaged)
            {
                btTreasure.Draw();
                // Looks up the owner whose treasure's English value matches the button ID.
                var treasureOwner = treasureOwnerList.FirstOrDefault(to => to.Treasure.English == btTreasure.ID);
                CacheManager.DrawAvatar("Avatars\\Treasure\\" + btTreasure.ID + ".jpg",
                    btTreasure.Position + new Vector2(10, 1), Color.White, 0.48f, false);
                // Text alpha follows tranTime / 0.5: at 0.25 it is half opaque, and it is full at
                // 0.5.
                CacheManager.DrawString(CoreGame.Current.LightAncient, treasureOwner.Treasure.Name, btTreasure.Position + new Vector2(78, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "X " + treasureOwner.Amount.ToString(), btTreasure.Position + new Vector2(81, 45), SeasonColor.ShadowBlack * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "政治", btTreasure.Position + new Vector2(188, 10), SeasonColor.DarkBlue * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.PoliticsPlus.ToString(), btTreasure.Position + new Vector2(248, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "武力", btTreasure.Position + new Vector2(288, 10), SeasonColor.DarkBlue * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.ForcePlus.ToString(), btTreasure.Position + new Vector2(348, 10), SeasonColor.DarkRed * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "智力", btTreasure.Position + new Vector2(188, 45), SeasonColor.DarkBlue * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.IntellectPlus.ToString(), btTreasure.Position + new Vector2(248, 45), SeasonColor.DarkRed * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "健康", btTreasure.Position + new Vector2(288, 45), SeasonColor.DarkBlue * (tranTime / 0.5f), false);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "+" + treasureOwner.Treasure.HealthPlus.ToString(), btTreasure.Position + new Vector2(348, 45), SeasonColor.DarkRed * (tranTime / 0.5f), false);
                CacheManager.Draw("MainGame\\GeneralLine", btTreasure.Position + new Vector2(0, 77), tranColor);
            }
            btDetailsPaged.ForEach(bt => bt.Draw(null, tranColor));
            btChecksPaged.ForEach(bt => bt.Draw(null, tranColor));
            btUp.Draw(null, tranColor);
            btDown.Draw(null, tranColor);
            DrawAfter();

        }
        public override void Exit()
        {
            // Gathers checked IDs from every page, not just the one shown, in list order; in One
            // mode only the last of them is kept.
            results = btChecks.Where(bt => bt.Selected).Select(bt => bt.ID).ToArray();
            if (results != null && results.Length > 0 && this.TreasureSelectMode == TreasureSelectMode.One)
            {
                results = new string[] { results.Last() };
            }
            base.Exit();
            if (GameScreens.CityView.CityViewScreen.Current != null)
            {
                GameScreens.CityView.CityViewScreen.Current.treasureSelectPanel = null;
            }
            else
            {
                GameScreens.MainGameScreen.Current.tresureSelectPanel = null;
            }
        }
    }
}
