/*
 * Sets up the palace view on the shared city content panel and adds an appointment step.
 * LoadContent sets the view type, the command names and the speaker lines in English or Chinese,
 * then calls the base LoadContent. When ChangeViewStateBase returns false, ChangeViewState either
 * reshows the palace's three buttons on the main view or, in the Appointment view, opens an
 * AppointmentPanel whose exit brings the palace view back. Input and drawing pass to the base
 * helpers. Exit fades out or closes at once and clears the screen's palacePanel field.
 */
using System.Collections.Generic;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GamePanels.ControlPanels;

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// Palace of a city, the seat of its government: chat, the court's appointments, the officers present (view info,
    /// employ) and back to the street.
    /// </summary>
    public class PalacePanel : CityContentPanel
    {
        /// <summary>
        /// Hands the building and city data to the base constructor; the palace's fields are set in
        /// LoadContent.
        /// </summary>
        public PalacePanel(Building build, CityData cd) : base(build, cd)
        {
        }

        public override void LoadContent()
        {
            // Both view types start as Palace, so ChangeViewState sees the main view until
            // cityViewType changes, for example to Appointment.
            this.cityViewType = this.mainViewType = CityViewType.Palace;
            // "Chat", "Appointment" and "BackToStreet" are looked up in diMainList under these
            // names in ChangeViewState, so a rename must be made in both places.
            this.buttonCommands = new string[] { "Chat", "Appointment", "BackToStreet", "ViewInfo", "Employee", "GoBack" };

            // Session.IsEnglish picks the language; the English dialogueList holds two lines and
            // the Chinese one five.
            if (Session.IsEnglish)
            {
                this.entryDialogue = new Dialogue(0, "Navy Commander",
                    "Hi! This general, how is everything going recently? The world, the military forces of the time!", "", 0);

                this.generalDialogue = new Dialogue(0, "Asker",
                    "A bad workman always blames his tools. A bird in the hand is worth than two in the bush.", "", 0);

                this.dialogueList = new List<Dialogue> {
                    new Dialogue(0, "Navy Commander", "Domains under heaven, after a long period of division, tends to unite; after a long period of union, tends to divide.", "", 0),
                    new Dialogue(1, "Answer", "That's right.", "", 1)
                };

                this.dialogueList2 = new List<Dialogue>
                {
                    new Dialogue(0, "Asker", "A faithful friend is hard to find. A friend in need is a friend indeed.", "", 0),
                    new Dialogue(1, "Answer", "A friend is easier lost than found. A friend is never known till a man has need.", "", 1)
                };
            }
            else
            {
                this.entryDialogue = new Dialogue(0, "Navy Commander", "明公，府中诸事皆已料理妥当，请明公示下。", "", 0);

                this.generalDialogue = new Dialogue(0, "Asker", "明公，今当光复中原，兴复汉室，以平天下之乱，解黎民之难！", "", 0);

                // Entries are numbered from 0 in order. The last argument is 0 on the Navy
                // Commander's lines and 1 on Answer lines, and only the {0} line names "Answer" in
                // its fourth argument.
                this.dialogueList = new List<Dialogue> {
                    new Dialogue(0, "Navy Commander", "{0}可愿闻为政之道乎？", "Answer", 0),
                    new Dialogue(1, "Answer", "愿闻其详。", "", 1),
                    new Dialogue(2, "Navy Commander", "为政以德，譬如北辰，居其所而众星共之。", "", 0),
                    new Dialogue(3, "Navy Commander", "轻徭薄赋，劝课农桑，则仓廪实而民心安。", "", 0),
                    new Dialogue(4, "Answer", "谨受教！", "", 1)
                };

                // The {0} line here names "Asker" instead.
                this.dialogueList2 = new List<Dialogue>
                {
                    new Dialogue(0, "Asker", "臣闻怀远柔服，非德不集；克难平乱，非兵不济。", "", 0),
                    new Dialogue(1, "Answer", "{0}所言甚是啊！", "Asker", 1)
                };
            }

            // Called last, once every field above that it may read is set.
            base.LoadContent();
        }

        protected override void ChangeViewState(object sender, ButtonPressEventArgs e)
        {
            // Both branches below run only when ChangeViewStateBase returns false;
            // base.ChangeViewState runs after them either way.
            if (!ChangeViewStateBase(sender, e))
            {
                if (this.cityViewType == this.mainViewType)
                {
                    // Unlike the other city panels, the main view here also shows Appointment.
                    this.diMainList["Chat"].Visible = this.diMainList["Appointment"].Visible = this.diMainList["BackToStreet"].Visible = true;
                }
                else if (this.cityViewType == CityViewType.Appointment)
                {
                    // The court's ranks are given in the appointment panel; closing it brings the
                    // palace's commands back.
                    var appointmentPanel = new AppointmentPanel();
                    // On exit the handler sets cityViewType back to Palace and calls
                    // ChangeViewState with nulls, which reaches the main-view branch above and
                    // shows the three buttons again.
                    appointmentPanel.OnExit += (sender0, e0) => { this.cityViewType = CityViewType.Palace; this.ChangeViewState(null, null); };
                    // The handler is attached before the panel is given to the screen. Each pass
                    // through this branch makes a fresh panel and overwrites the screen's
                    // appointmentPanel field.
                    CityViewScreen.Current.appointmentPanel = appointmentPanel;
                }
            }
            base.ChangeViewState(sender, e);
        }

        public override void HandleInput()
        {
            HandleInputBase();
        }

        /// <summary>
        /// Drawn in this order, so DrawAfter comes after the shared content.
        /// </summary>
        public override void Draw()
        {
            DrawPre();
            DrawBase();
            DrawAfter();
        }

        public override void Exit()
        {
            // With fade-out the panel stays until the transition ends; the screen's OnExit
            // handler then clears its reference.
            if (this.EnableFadeOut)
            {
                // Returning now skips base.Exit and keeps the screen's palacePanel field set
                // during the transition.
                this.screenState = ScreenState.TransitionOff;
                return;
            }

            // Without fade-out, base.Exit runs first and the screen's palacePanel field is cleared
            // afterwards.
            base.Exit();
            CityViewScreen.Current.palacePanel = null;
        }
    }
}
