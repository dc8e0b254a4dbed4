/*
 * Handlers and filters for the general-editing screen. Four predicates pick which generals or
 * relations the edit lists show, based on the general being edited in `currentGenData`. One button
 * handler toggles a relation such as father, mother, wife or brother through `GeneralManager`,
 * steered by whichever relation tab is selected. Another opens a system general for custom
 * editing.
 */
#define TRACE

using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using SanguoSeason.Tools;
using SanguoSeason.GameObjects;
using SanguoSeason.GamePanels;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameObjects.GameDataExpand;


using XnaCache = Microsoft.Xna.Framework.Content;

namespace SanguoSeason.GameScreens
{
    partial class GeneralGameScreen : MenuBaseScreen
    {
        /// <summary>
        /// Static, so one value is shared by every instance of the screen and survives leaving and
        /// re-entering it.
        /// </summary>
        public static int pageid = 1,count=0,page=0;

        void btBack_OnButtonPress(object sender1, EventArgs e1)
        {
            ExitScreen();
        }

        /// <summary>
        /// Lists candidate male parents: never the character being edited, and only when both birth
        /// years are present and this one was born at least 15 years before that character (the
        /// difference is 15 or more). Birth must parse as an integer or int.Parse throws.
        /// </summary>
        private bool ViewMale(GeneralData ge)
        {
            return ge != currentGenData && ge.General.Sex == "M" && !string.IsNullOrEmpty(ge.General.Birth) && !string.IsNullOrEmpty(currentGenData.General.Birth)
                && (!(int.Parse(currentGenData.General.Birth) - int.Parse(ge.General.Birth) < 15));
        }
        /// <summary>
        /// Female counterpart of `ViewMale`, with the same self-exclusion, the same 15-year birth
        /// gap and the same parse requirement, but matching Sex "F".
        /// </summary>
        private bool ViewFamale(GeneralData ge)
        {
            return ge != currentGenData && ge.General.Sex == "F" && !string.IsNullOrEmpty(ge.General.Birth) && !string.IsNullOrEmpty(currentGenData.General.Birth)
                && (!(int.Parse(currentGenData.General.Birth) - int.Parse(ge.General.Birth) < 15));
        }

        /// <summary>
        /// Keeps only relations whose second party is the edited general's `Name`. `ViewRelation`
        /// uses the same test.
        /// </summary>
        private bool ViewWife(GeneralRelation wi)
        {
            return wi.General2==currentGenData.Name;
        }
        private bool ViewRelation(GeneralRelation re)
        {
            return re.General2 == currentGenData.Name;
        }

        /// <summary>
        /// Flips the pressed candidate's selection and passes the inverse of the new state to the
        /// manager. Tabs are checked in a fixed order (father, mother, wife, brothers), so only the
        /// first selected tab acts. Father, mother and wife clear their tab once a candidate is
        /// selected, which ends that single pick. The brothers tab stays selected so several
        /// brothers can be toggled in a row.
        /// </summary>
        void ChangeParent_OnButtonPress(object sender0, ButtonPressEventArgs e0)
        {
            ButtonTexture bt = (ButtonTexture)sender0;
            bt.Selected = !bt.Selected;
            var selected = bt.Selected;
            var id = bt.ID;

            if (tbFather.Selected)
            {
                GeneralManager.ChangeFather(currentGenData, id, !selected);
                if (selected)
                    tbFather.Selected = false;
            }
            else if (tbMother.Selected)
            {
                GeneralManager.ChangeMother(currentGenData, id, !selected);
                if (selected)
                    tbMother.Selected = false;
            }
            else if (tbWife.Selected)
            {
                GeneralManager.ChangeWife(currentGenData, id, !selected, true, true);
                if (selected)
                    tbWife.Selected = false;
            }
            else if (tbBrothers.Selected)
            {
                GeneralManager.ChangeBrothers(currentGenData, id, !selected);
            }
        }

        void btNewGen_OnButtonPress(object sender0, ButtonPressEventArgs e0)
        {
            // Clears pending events before switching to the custom-edit page.
            ClearEvent();
            // The button's ID holds the general's `English` name. It is matched against
            // `GeneralList`, and `FirstOrDefault` yields null when no general matches.
            string en = ((ButtonTexture)sender0).ID;
            if (SeasonBase.Product == "CreatorsSeason")
            {
                seasonTitle = "人物";
            }
            else
            {
                seasonTitle = "编辑武将";
            }
            pageStatus = PageStatus.EditCustomGen;
            var ge = GameManager.Session.GameData.GeneralList.FirstOrDefault(g => g.English == en);
            AddSystemGen(ge);
        }
    }
}
