/*
 * Runs the camp view of a city: it sets up the buttons and the English or Chinese speaker lines,
 * then adds a Distribute view on top of the shared CityContentPanel behaviour. Entering Distribute
 * opens a GeneralSelectPanel over the city's own generals. Leaving it, either when that panel
 * exits or when the middle pager button is pressed, sets cityViewType back to Camp and runs
 * ChangeViewState again, which brings back the main buttons. While in Distribute, HandleInput runs
 * a ten-per-page pager over the generals.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GamePanels.ControlPanels;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public class CampPanel : CityContentPanel
    {   
        /// <summary>
        /// Passes the building and city data straight to the CityContentPanel constructor.
        /// </summary>
        public CampPanel(Building build, CityData cd) : base(build, cd)
        {
         
        }

        public override void LoadContent()
        {
            // Both view types start as Camp, so the panel opens on its main view; later code
            // checks against Camp to spot a return from Distribute.
            this.cityViewType = this.mainViewType = CityViewType.Camp;
            // These names are the keys later read from diMainList in ChangeViewState.
            this.buttonCommands = new string[] { "Chat", "Distribute", "BackToStreet", "ViewInfo", "Employee", "GoBack" };

            // Only the text differs between the branches; in every Dialogue the last argument is 1
            // for Answer lines and 0 otherwise.
            if (Session.IsEnglish)
            {

                this.dialogueList = new List<Dialogue> {
                    new Dialogue(0, "General", "Domains under heaven, after a long period of division, tends to unite; after a long period of union, tends to divide.", "", 0),
                    new Dialogue(1, "Answer", "That's right.", "", 1)
                };  

                this.entryDialogue = new Dialogue(0, "General",
                    "Hi! This general, how is everything going recently? The world, the military forces of the time!", "", 0);

                this.generalDialogue = new Dialogue(0, "Asker",
                    "A bad workman always blames his tools. A bird in the hand is worth than two in the bush.", "", 0);

                this.treasureDialogue = new Dialogue(0, "General", "A boaster and a liar are cousins-german. A bully is always a coward.", "", 0);

                this.dialogueList2 = new List<Dialogue>
                {
                    new Dialogue(0, "Asker", "A faithful friend is hard to find. A friend in need is a friend indeed.", "", 0),
                    new Dialogue(1, "Answer", "A friend is easier lost than found. A friend is never known till a man has need.", "", 1),
                    new Dialogue(2, "Asker", "A fox may grow gray, but never good. A fall into a pit, a gain in your wit.", "", 0),
                    new Dialogue(3, "Answer", "Adversity makes a man wise, not rich.", "", 1)
                };
            }
            else
            {
                this.dialogueList = new List<Dialogue> {
                    new Dialogue(0, "General", "明公可愿闻行军之道乎？", "", 0),
                    new Dialogue(1, "Answer", "愿闻其详。", "", 1),
                    new Dialogue(2, "General", "今英雄棊时，豺狼窥望，克敌宁乱，非众不济。而山寇旧恶，依阻深地。", "", 0),
                    new Dialogue(3, "General", "夫腹心未平难以图远，可大部伍取其精锐。", "", 0),
                    new Dialogue(4, "General", "应龙以屈伸为神，凤皇以嘉鸣为贵，何必隐形于天外，潜鳞于重渊者哉？", "", 0),
                    new Dialogue(5, "Answer", "谨受教！", "", 1)
                };
                this.entryDialogue = new Dialogue(0, "Navy Commander","明公，近来一切可好啊？天下方兴，此用兵之时啊！", "", 0);

                this.generalDialogue = new Dialogue(0, "Asker", "明公，今当光复中原，兴复汉室，以平天下之乱，解黎民之难！", "", 0);

                this.treasureDialogue = new Dialogue(0, "Navy Commander", "今当明先圣之教，易民视听，使海内斐然向风，则远人不服可文德来之。", null, 0);
                this.dialogueList2 = new List<Dialogue>
                {
                    new Dialogue(0, "Asker", "臣闻怀远柔服，非德不集；克难平乱，非兵不济。", "", 0),
                    new Dialogue(1, "Asker", "自古在昔，未有不扬威以弭乱，震武以止暴者也。", "", 0),
                    new Dialogue(2, "Answer", "{0}所言甚是啊！", "Asker", 1)
                };
            }
                        
            // Runs last, after buttonCommands and every dialogue field are set.
            base.LoadContent();
        }

        protected override void ChangeViewState(object sender, ButtonPressEventArgs e)
        {            
            // The camp's own handling runs only when ChangeViewStateBase returns false.
            if (!ChangeViewStateBase(sender, e))
            {
                if (this.cityViewType == this.mainViewType)
                {
                    // Chat, Distribute and BackToStreet are shown together through one chained
                    // assignment.
                    this.diMainList["Chat"].Visible =this.diMainList["Distribute"].Visible = this.diMainList["BackToStreet"].Visible = true;
                }
                else if (this.cityViewType == CityViewType.Distribute) {
                    // Built over the city's own generals list in single-pick mode with the
                    // Distribute display. It is shown by storing it on CityViewScreen.Current
                    // rather than by keeping it in this panel.
                    var generalSelectPanel = new GeneralSelectPanel(cityData.OwnGeneralDataList);
                    generalSelectPanel.SelectPanelMode = SelectPanelMode.One;
                    generalSelectPanel.selectPanelDisplay = SelectPanelDisplay.Distribute;
                    // On exit, the handler drops the screen's reference, returns to Camp and
                    // re-runs ChangeViewState with nulls. That pass goes through the main-view
                    // branch and shows the three main buttons again.
                    generalSelectPanel.OnExit += (object sender0, EventArgs e0) => {
                        CityViewScreen.Current.generalSelectPanel = null;
                        this.cityViewType = CityViewType.Camp;
                        this.ChangeViewState(null, null);
                    };
                    CityViewScreen.Current.generalSelectPanel = generalSelectPanel;
                }
            }
            // Reached on every path, including the nested call made by the OnExit handler.
            base.ChangeViewState(sender, e);
        }

        public override void Update(Vector2 basePos, float elapsed) {               
                                          
            base.Update(basePos, elapsed);         
        }

        public override void HandleInput()
        {    
            var touchCollection = InputManager.IsPressed;

            // The Distribute pager runs only when HandleInputBase returns false.
            if (!HandleInputBase())
            {
                if (cityViewType == CityViewType.Distribute)
                {
                    // Previous is hidden on page 0, and the middle button is always visible.
                    this.btPagerControls[0].Visible = this.currentPage != 0;
                    this.btPagerControls[1].Visible = true;
                    // Next shows only while more generals lie past this ten-item page. With 25
                    // generals, page 0 gives 10 < 25 (shown), page 1 gives 20 < 25 (shown), and
                    // page 2 gives 30 < 25 (hidden).
                    this.btPagerControls[2].Visible = (currentPage + 1)*10 < this.cityData.OwnGeneralDataList.Count;

                    // The else-if chain acts on at most one pager button per press, checked in the
                    // order previous, middle, next.
                    if (touchCollection)
                    {
                        if (btPagerControls[0].MouseOver)
                        {
                            currentPage--;
                        }
                        else if (btPagerControls[1].MouseOver)
                        {
                            // The page is reset before leaving, so the next Distribute visit
                            // starts on page 0.
                            currentPage = 0;
                            this.cityViewType = CityViewType.Camp;
                            // Re-running ChangeViewState with nulls takes the main-view branch and
                            // shows the camp buttons again.
                            ChangeViewState(null, null);
                        }
                        else if (btPagerControls[2].MouseOver)
                        {
                            currentPage++;
                        }                          
                    }
                }
            }           
        }

        public override void Draw()
        {
            // The three drawing stages always run in this fixed order: pre, base, then after.
            DrawPre();
            DrawBase();
            DrawAfter();
        }

        public override void Exit()
        {
            // With fade-out enabled, the panel only switches to TransitionOff and returns, so
            // base.Exit and the reference reset below are skipped on this call.
            if (this.EnableFadeOut)
            {
                this.screenState = ScreenState.TransitionOff;
                return;
            }

            base.Exit();
            // Cleared only after base.Exit has run, so the screen lets go of this panel once it
            // has been torn down.
            CityViewScreen.Current.campPanel = null;
        }
    }
}
