/*
 * Sets up the bridge view of a city: it fills in the button commands and the speaker lines,
 * choosing English or Chinese text from Session.IsEnglish, then leaves loading, input and drawing
 * to CityContentPanel. Its view-state override shows the Chat and BackToStreet buttons whenever
 * the panel is back on its main view. Exit either starts a fade-out, or tears the panel down and
 * clears the screen's bridgePanel reference.
 */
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
    public class BridgePanel : CityContentPanel
    {   
        /// <summary>
        /// Passes the building and city data straight to the CityContentPanel constructor; the
        /// bridge keeps no state of its own.
        /// </summary>
        public BridgePanel(Building build, CityData cd) : base(build, cd)
        {
         
        }

        public override void LoadContent()
        {
            // Both view types start as ViewBridge, so the panel opens on its main view, and
            // ChangeViewState can spot a return to it by comparing the two.
            this.cityViewType = this.mainViewType = CityViewType.ViewBridge;
            // These names are the same keys later read from diMainList, so renaming one means
            // changing those lookups in ChangeViewState too.
            this.buttonCommands = new string[] { "Chat", "BackToStreet", "ViewInfo", "Employee", "GoBack" };

            // Only the text differs between the branches: in every Dialogue here the last argument
            // is 1 for Answer lines and 0 otherwise, and list entries are numbered from 0 in
            // order.
            if (Session.IsEnglish) {
                this.entryDialogue = new Dialogue(0, "Navy Commander",
                    "Hi! This general, how is everything going recently? The world, the military forces of the time!", "", 0);

                this.generalDialogue = new Dialogue(0, "Asker",
                    "A bad workman always blames his tools. A bird in the hand is worth than two in the bush.", "", 0);

                this.treasureDialogue = new Dialogue(0, "Navy Commander", "A boaster and a liar are cousins-german. A bully is always a coward.", "", 0);

                this.dialogueList = new List<Dialogue> {
                    new Dialogue(0, "Navy Commander", "Domains under heaven, after a long period of division, tends to unite; after a long period of union, tends to divide.", "", 0),
                    new Dialogue(1, "Answer", "That's right.", "", 1)
                };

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
                this.entryDialogue = new Dialogue(0, "Navy Commander","明公，近来一切可好啊？天下方兴，此用兵之时啊！", "", 0);

                this.generalDialogue = new Dialogue(0, "Asker", "明公，今当光复中原，兴复汉室，以平天下之乱，解黎民之难！", "", 0);

                this.treasureDialogue = new Dialogue(0, "Navy Commander", "今当明先圣之教，易民视听，使海内斐然向风，则远人不服可文德来之。", null, 0);

                this.dialogueList = new List<Dialogue> {
                    new Dialogue(0, "Navy Commander", "{0}可愿闻神武之道乎？", "Answer", 0),
                    new Dialogue(1, "Answer", "愿闻其详。", "", 1),
                    new Dialogue(2, "Navy Commander", "分土定封，论功行赏，若此则内外之心固，有功者劝，而天下知制矣。", "", 0),
                    new Dialogue(3, "Navy Commander", "然後渐兴学校，以导其善性而长其义节。公神武震於四海，若修文以济之。", "", 0),
                    new Dialogue(4, "Navy Commander", "如此，则普天之下，无思不服矣。", "", 0),
                    new Dialogue(5, "Answer", "谨受教！", "", 1)
                };

                this.dialogueList2 = new List<Dialogue>
                {
                    new Dialogue(0, "Asker", "臣闻怀远柔服，非德不集；克难平乱，非兵不济。", "", 0),
                    new Dialogue(1, "Asker", "自古在昔，未有不扬威以弭乱，震武以止暴者也。", "", 0),
                    new Dialogue(2, "Answer", "{0}所言甚是啊！", "Asker", 1)
                };
            }
                        
            // Runs last, after buttonCommands and every dialogue field are set, so the base load
            // sees this panel's values.
            base.LoadContent();
        }

        protected override void ChangeViewState(object sender, ButtonPressEventArgs e)
        {            
            // The bridge's own handling runs only when ChangeViewStateBase returns false.
            if (!ChangeViewStateBase(sender, e))
            {
                if (this.cityViewType == this.mainViewType)
                {
                    // Both flags are set in one chained assignment, so the two buttons always
                    // become visible together.
                    this.diMainList["Chat"].Visible = this.diMainList["BackToStreet"].Visible = true;
                }               
            }
            // Reached on every path, after any visibility change made above.
            base.ChangeViewState(sender, e);
        }

        public override void Update(Vector2 basePos, float elapsed) {               
                                          
            base.Update(basePos, elapsed);         
        }

        public override void HandleInput()
        {    
            var touchCollection = InputManager.IsPressed;

            // All bridge input goes through HandleInputBase; its result is not checked, since the
            // bridge has no extra view of its own.
            HandleInputBase();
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
            CityViewScreen.Current.bridgePanel = null;
        }
    }
}
