/*
 * Part of the general-editing screen. It builds the checkbox list btChecksList for each picking
 * mode (cities, family relations, the user's system or custom generals, and all generals), and
 * each button's press handler writes the choice into currentGenData or switches the edited
 * general. It also checks the birth, show and death year text boxes and shows a one-button popup
 * on failure. The handlers read shared state when pressed, not when built: the Selected flags of
 * the text boxes decide what a press means, and currentGenData must already be set before the city
 * or relation lists are built.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GamePanels;

using SeasonContracts;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace SanguoSeason.GameScreens
{
    /// <summary>
    /// 武将编辑界面
    /// </summary>
    internal partial class GeneralGameScreen : MenuBaseScreen
    {
        #region 初始化说明
        #region SetUpContents(创建页面样式)

        /// <summary>
        /// 跳转到该界面时，重新组织面板元素
        /// </summary>
        public void Refresh()
        {
            // Only the custom/system general list is rebuilt here, and btSystemGeneral.Selected
            // decides which of the two sets appears.
            SetUpGeneralExts();
        }

        /// <summary>
        /// 判断Genden界面的TextBox是否合规
        /// </summary>
        /// <returns></returns>
        private bool CheckTextsValid()
        {
            // result starts true and each check can only set it to false. The checks run in the
            // order birth, show, death, and each runs only if the one before it passed, so one
            // call shows at most one popup.
            bool result = true;
            string text = string.Format("启禀主公，武将生日必须在范围{0}-{1}中，请重新输入。", BirthMin, BirthMax);

            // bd keeps the parsed birth year for the later checks, which run only when birth
            // parsed and passed.
            int bd = 0;
            // Birth is required: blank text fails, non-numeric text fails TryParse, and a number
            // outside BirthMin..BirthMax (inclusive) fails.
            if (string.IsNullOrEmpty(CommonTools.NullToStringTrim(tbBirth.Text))) { result = false; }
            else if (int.TryParse(CommonTools.NullToStringTrim(tbBirth.Text), out bd))
            {
                if (bd < BirthMin || bd > BirthMax)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            if (!result)
            {
                // Both Text and ViewText are cleared, so the visible field and the stored value
                // are emptied together before the popup.
                tbBirth.Text = tbBirth.ViewText = "";
                PopUpPanelCommon(text);
            }
            else
            {
                result = true;
                text = string.Format("启禀主公，武将出场日期必须在范围{0}-{1}中，且大于等于其生日十年，也可为空，请重新输入。", ShowMin, ShowMax);

                // The show year may be blank; otherwise it must be in ShowMin..ShowMax and at
                // least ten years after birth. For birth 181, show 191 passes (181+10 = 191 is not
                // greater than 191) and show 190 fails.
                if (string.IsNullOrEmpty(CommonTools.NullToStringTrim(tbShow.Text))) { result = true; }
                else
                {
                    int sd = 0;
                    if (int.TryParse(CommonTools.NullToStringTrim(tbShow.Text), out sd))
                    {
                        if (sd < ShowMin || sd > ShowMax)
                        {
                            result = false;
                        }
                        else if (bd + 10 > sd)
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }

                if (!result)
                {
                    tbShow.Text = tbShow.ViewText = "";
                    PopUpPanelCommon(text);
                }
                else
                {
                    result = true;
                    text = string.Format("启禀主公，武将去世日期必须在范围{0}-{1}中，且大于其生日，也可为空，请重新输入。", EndMin, EndMax);

                    // The death year may be blank; otherwise it must be in EndMin..EndMax and not
                    // before birth. Because the test is bd > ed, birth 181 with death 181 passes
                    // and death 180 fails.
                    if (string.IsNullOrEmpty(CommonTools.NullToStringTrim(tbEnd.Text))) { result = true; }
                    else
                    {
                        int ed = 0;
                        if (int.TryParse(CommonTools.NullToStringTrim(tbEnd.Text), out ed))
                        {
                            if (ed < EndMin || ed > EndMax)
                            {
                                result = false;
                            }
                            else if (bd > ed)
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }

                    if (!result)
                    {
                        tbEnd.Text = tbEnd.ViewText = "";
                        PopUpPanelCommon(text);
                    }
                }
            }


            // true only when all three fields passed; a failing field has already been cleared and
            // reported.
            return result;
        }

        /// <summary>
        /// 弹出面板，包含一个内容和按钮
        /// </summary>
        /// <param name="text"></param>
        private void PopUpPanelCommon(string text)
        {
            // Builds a popup with a single message line and one button label; no free-text lines
            // are passed.
            string[] pnlTexts; string[] pnlTextsFree = null;
            pnlTexts = new string[] { text };
            PopUpPanel pnl = new PopUpPanel(ShowScenePicType.ShouJiangLaiBao, pnlTexts, new string[] { "Navy Commander" }, null, pnlTextsFree);
            // AfterExiting is attached only inside the Accepted handler, so the follow-up button
            // press happens only after accepting and after the panel has finished closing;
            // Cancelled just closes it.
            pnl.Accepted += new EventHandler<EventArgs>(
                delegate(object sender0, EventArgs e0)
                {
                    pnl.isExiting = true;

                    pnl.AfterExiting += new EventHandler(
                        delegate(object sender1, EventArgs e1)
                        {//再次触发『武将列表』按钮点击事件
                            btGenerals.PressButton();
                        });
                });
            pnl.Cancelled += new EventHandler<EventArgs>(
                delegate(object sender0, EventArgs e0)
                {
                    pnl.isExiting = true;
                });

            // The panel gets a back-reference to this screen before it is handed to the screen's
            // PopUpPanel slot, which makes it the active popup.
            pnl.menuBase = this;

            PopUpPanel = pnl;
        }
        private void UnCheckShow()
        {
            // Resets every text box's Selected flag; these flags are what SetUpRelation and the
            // city handler test, so clearing them ends any picking mode.
            SetBasicUnSelected();

            tbSearch.Text = "";

            tbSearch.Selected = tbBirth.Selected = tbShow.Selected = tbEnd.Selected
                = tbFather.Selected = tbMother.Selected = tbWife.Selected = tbBrothers.Selected
                = tbCity.Selected = false;
        }
        private void SetUpCities()
        {
            // Paging restarts at page 1. The list holds each city whose Name contains the trimmed
            // search text, or every city when the search is blank.
            pageid = 1;
            count = 0;

            btChecksList = new List<ButtonTexture>();
            foreach (City city in CommonTools.NullToEmptyList(Session.GameData.CityList.Where(
                ci => string.IsNullOrEmpty(CommonTools.NullToStringTrim(tbSearch.Text)) || ci.Name.Contains(CommonTools.NullToStringTrim(tbSearch.Text)))
                ))
            {
                ButtonTexture bt = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                // ID stores the city's English key; the handler reads it back from the sender
                // instead of capturing the loop variable.
                bt.ID = city.English;

                bt.OnButtonPress += new ButtonPressEventHandler(delegate(object sender0, ButtonPressEventArgs e0)
                {
                    ClearEvent();
                    string english = (sender0 as ButtonTexture).ID;

                    // A press sets AtCity to this city and closes city picking by deselecting
                    // tbCity; the other city buttons' Selected flags are left unchanged.
                    currentGenData.General.AtCity = english;
                    List<ButtonTexture> paged = btChecksListPaged;
                    pageid = count;

                    tbCity.Selected = false;
                });

                // The box of the city the general is currently at starts checked.
                bt.Selected = currentGenData.General.AtCity == (city.English);

                btChecksList.Add(bt);
            }
        }
        private void SetUpRelation(string words)
        {
            // Exactly one branch is used, checked in the order father, mother, wife, brothers. The
            // search filter below reads gdsRaw, so one of the four text boxes must be selected
            // when this is called.
            pageid = 1;
            count = 0;

            btChecksList = new List<ButtonTexture>();


            List<GeneralData> gdsRaw = null;
            List<GeneralData> gds = null;

            if (tbFather.Selected)
            {
                // Father candidates are other male generals where both birth years are set and the
                // candidate is at least 15 years older. For a current birth of 200, a candidate
                // born 185 qualifies (200-185 = 15) and one born 186 does not.
                gdsRaw = CommonTools.NullToEmptyList(Session.AllGeneralDataList.Where(
                                ge => ge != currentGenData && ge.General.Sex == "M"//父亲须为男性
                                    && !string.IsNullOrEmpty((ge.General.Birth)) && !string.IsNullOrEmpty(currentGenData.General.Birth)
                                    && int.Parse(currentGenData.General.Birth) - int.Parse(ge.General.Birth) >= 15//选择比他大15岁的男性
                    ));
            }
            else if (tbMother.Selected)
            {
                gdsRaw = CommonTools.NullToEmptyList(Session.AllGeneralDataList.Where(
                                ge => ge != currentGenData && ge.General.Sex == "F"//母亲须为女性
                                    && !string.IsNullOrEmpty((ge.General.Birth)) && !string.IsNullOrEmpty(currentGenData.General.Birth)
                                    && int.Parse(currentGenData.General.Birth) - int.Parse(ge.General.Birth) >= 15//选择比他大15岁的女性
                    ));
            }
            else if (tbWife.Selected)
            {
                // Spouse candidates are of the opposite sex and either have no Wife/Husband
                // relation at all or are already married to this general, so the current spouse
                // stays listed and can be unchecked.
                gdsRaw = new List<GeneralData>();

                foreach (GeneralData ge in Session.AllGeneralDataList)
                {
                    if (ge != currentGenData//不能选择本身的名字
                          && ge.General.Sex != currentGenData.General.Sex
                          && (
                                ge.GeneralRelationList == null
                                || ge.GeneralRelationList.Count <= 0
                                || ge.GeneralRelationList.ToList().Where(ge2 => ge2.RelationType == GeneralRelationType.Wife || ge2.RelationType == GeneralRelationType.Husband).ToList().Count <= 0
                                || ge.GeneralRelationList.ToList().Where(ge2 => ge2.RelationType == GeneralRelationType.Wife || ge2.RelationType == GeneralRelationType.Husband).ToList().FirstOrDefault(wi => wi.General2 == currentGenData.Name) != null
                           ))
                    {
                        gdsRaw.Add(ge);
                    }
                }
            }
            else if (tbBrothers.Selected)
            {
                // Sibling candidates are anyone but the general, excluding those who have a
                // relation to this general that is not BrotherOrSister, such as a parent link.
                gdsRaw = new List<GeneralData>();

                foreach (GeneralData ge in Session.AllGeneralDataList)
                {
                    if (ge != currentGenData//不能选择本身的名字
                          && (
                                ge.GeneralRelationList == null
                                || ge.GeneralRelationList.Count <= 0
                                || ge.GeneralRelationList.ToList().Where(re => re.General2 == currentGenData.Name).ToList().Count <= 0
                                || ge.GeneralRelationList.ToList().Where(re => re.General2 == currentGenData.Name).ToList().All(re => re.RelationType == GeneralRelationType.BrotherOrSister)//只有兄妹关系的才可以选择
                           ))
                    {
                        gdsRaw.Add(ge);
                    }
                }
            }

            //是否符合搜索条件
            gds = CommonTools.NullToEmptyList(gdsRaw.Where(ge => string.IsNullOrEmpty(words)
                                || ge.ViewName.Contains(words)));

            // The relation list is set to an empty list if it was null, so the lookups below that
            // decide each box's checked state can run.
            currentGenData.GeneralRelationList = CommonTools.NullToEmptyList(currentGenData.GeneralRelationList);

            foreach (GeneralData gen in gds)
            {
                ButtonTexture bt = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                bt.ID = gen.Name;

                // A box starts checked when a relation of the active type to that candidate
                // already exists.
                if (tbFather.Selected)
                {
                    bt.Selected = currentGenData.GeneralRelationList.FirstOrDefault(re => re.RelationType == GeneralRelationType.Father && re.General2 == gen.Name) != null;//是否是这个武将的关系
                }
                else if (tbMother.Selected)
                {
                    bt.Selected = currentGenData.GeneralRelationList.FirstOrDefault(re => re.RelationType == GeneralRelationType.Mother && re.General2 == gen.Name) != null;//是否是这个武将的关系
                }
                else if (tbWife.Selected)
                {
                    bt.Selected = currentGenData.GeneralRelationList.FirstOrDefault(re => re.RelationType == GeneralRelationType.Wife && re.General2 == gen.Name) != null;//是否是这个武将的关系
                }
                else if (tbBrothers.Selected)
                {
                    bt.Selected = currentGenData.GeneralRelationList.FirstOrDefault(re => re.RelationType == GeneralRelationType.BrotherOrSister && re.General2 == gen.Name) != null;//是否是这个武将的关系
                }

                bt.OnButtonPress += new ButtonPressEventHandler(delegate(object sender0, ButtonPressEventArgs e0)
                {
                    ButtonTexture btSender = (sender0 as ButtonTexture);
                    // The press toggles the box, and ioc is its new state. The manager receives
                    // !ioc, which is true when the box was just unchecked. Checking a father,
                    // mother or wife also deselects that text box and ends picking, while brothers
                    // stay open so several can be toggled.
                    btSender.Selected = !btSender.Selected;

                    bool ioc = btSender.Selected;
                    string english = btSender.ID;

                    //判断用哪个关系类选择计算（father,mother,wife,brothers）
                    if (tbFather.Selected)
                    {
                        GeneralManager.ChangeFather(currentGenData, english, !ioc);
                        if (ioc)
                        {
                            tbFather.Selected = false;
                        }
                    }
                    else if (tbMother.Selected)
                    {
                        GeneralManager.ChangeMother(currentGenData, english, !ioc);
                        if (ioc)
                        {
                            tbMother.Selected = false;
                        }
                    }
                    else if (tbWife.Selected)
                    {
                        GeneralManager.ChangeWife(currentGenData, english, !ioc, changeCityGen: true, isChangeTitle: true);
                        if (ioc)
                        {
                            tbWife.Selected = false;
                        }
                    }
                    else if (tbBrothers.Selected)
                    {
                        GeneralManager.ChangeBrothers(currentGenData, english, !ioc);
                    }
                });

                btChecksList.Add(bt);
            }

            // Checked boxes are moved ahead of unchecked ones so current relations appear first.
            btChecksList = OrderChecksList(btChecksList);
        }
        private List<ButtonTexture> OrderChecksList(List<ButtonTexture> btChecksList)
        {
            btChecksList = CommonTools.NullToEmptyList(btChecksList);

            // Each group keeps its original order: [A, B✓, C, D✓] becomes [B, D, A, C].
            List<ButtonTexture> left = CommonTools.NullToEmptyList(btChecksList.Where(bt => bt.Selected));
            List<ButtonTexture> right = CommonTools.NullToEmptyList(btChecksList.Where(bt => !bt.Selected));

            return CommonTools.NullToEmptyList(left.Union(right));
        }
        /// <summary>
        /// 制定添加武将的量的列表
        /// </summary>
        private void SetUpGeneralExts()
        {
            // System generals are those whose English key does not start with "Custom". They are
            // listed when btSystemGeneral is selected; otherwise the custom ones are listed.
            btChecksList = new List<ButtonTexture>();
            List<General> baseGens = null;
            if (btSystemGeneral.Selected)
            {
                baseGens = Session.GameDataUser.GeneralList.Where(ge => !ge.English.StartsWith("Custom")).ToList();
            }
            else
            {
                baseGens = Session.GameDataUser.GeneralList.Where(ge => ge.English.StartsWith("Custom")).ToList();
            }
            foreach (General gen in baseGens)
            {
                ButtonTexture bt = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                bt.ID = gen.English;

                bt.OnButtonPress += new ButtonPressEventHandler(delegate(object sender0, ButtonPressEventArgs e0)
                {
                    string english = (sender0 as ButtonTexture).ID;
                    // A press switches to the edit page. The page title depends on
                    // SeasonBase.Product.
                    pageStatus = PageStatus.EditCustomGen;
                    if (SeasonBase.Product == "CreatorsSeason")
                    {
                        seasonTitle = "人物";
                    }
                    else
                    {
                        seasonTitle = "编辑武将";
                    }

                    currentGen = Session.GameDataUser.GeneralList.FirstOrDefault(g => g.English == english);
                    currentGenData = Session.GameDataUser.GeneralDataList.FirstOrDefault(g => g.Name == english);


                    // If the user data has no GeneralData for this general, the one from
                    // AllGeneralDataList is added to the user list, so later edits are made on the
                    // user's copy.
                    if (currentGenData == null)
                    {
                        currentGenData = Session.AllGeneralDataList.FirstOrDefault(g => g.Name == english);
                        Session.GameDataUser.GeneralDataList.Add(currentGenData);
                    }

                    // Clones record the general and its data as they were when picked, before
                    // InitValue fills the editing fields.
                    preGen = currentGen.Clone();
                    preGenData = currentGenData.Clone();

                    InitValue();
                });

                btChecksList.Add(bt);
            }
        }


        #region 武将编辑界面
        /// <summary>
        /// 制定编辑武将的列表
        /// </summary>
        private void SetUpGenerals(string words)
        {
            // Lists game generals that are neither Invalid nor Clanless, sorted by the pinyin of
            // their English key. A search word matches as a substring of Name or English, or as a
            // prefix of that pinyin.
            btChecksList = new List<ButtonTexture>();
            foreach (General gen in CommonTools.NullToEmptyList<General>(
                Session.GameData.GeneralList.Where(ge => !ge.Invalid && !ge.Clanless).ToList().OrderBy(ge => PublicFunction.GetPinyin(ge.English)).ToList().Where(//给将领用的
                ge => string.IsNullOrEmpty(words) || (ge.Name.Contains(words) || ge.English.Contains(words) || PublicFunction.GetPinyin(ge.English).StartsWith(words))
                )))
            {
                ButtonTexture bt = new ButtonTexture("MainGame\\CheckBox", "CheckBox", Vector2.Zero);
                bt.ID = gen.English;
                bt.OnButtonPress += new ButtonPressEventHandler(delegate(object sender0, ButtonPressEventArgs e0)
                {
                    // The press looks up the user's copies. The data falls back to
                    // AllGeneralDataList without being added to the user list, and both are passed
                    // to CurGeneralControl.ChangeGeneral.
                    string english = (sender0 as ButtonTexture).ID;
                    General gene = Session.GameDataUser.GeneralList.FirstOrDefault(g => g.English == english);
                    GeneralData gend = Session.GameDataUser.GeneralDataList.FirstOrDefault(g => g.Name == english);
                    if (gend == null)
                    {
                        gend = Session.AllGeneralDataList.FirstOrDefault(g => g.Name == english);
                    }

                    Session.CurGeneralControl.ChangeGeneral(gene, gend);
                });

                btChecksList.Add(bt);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
