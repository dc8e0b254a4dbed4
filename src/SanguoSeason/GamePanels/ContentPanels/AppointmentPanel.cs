/*
 * Builds a grid of 21 appointment buttons, one per degree after the first entry of
 * Session.GameData.DegreeList, each labelled with the owned, non-emperor general who currently
 * holds that degree. Pressing a button narrows the candidate generals for that degree and opens a
 * one-pick GeneralSelectPanel on CityViewScreen.Current. When that panel exits, the degree moves
 * from its old holder to the chosen general, stale button labels are cleared and any soldiers
 * above the new cap go back to a city. Update and Draw walk the same button list each frame, and
 * Exit detaches the panel from the city screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;

namespace SanguoSeason.GamePanels.ContentPanels
{
    public class AppointmentPanel : MainContentPanel
    {
        #region Fields

        /// <summary>
        /// Buttons in degree order. Each ID is a degree name, which is how the press handler finds
        /// the button of a degree's old holder and relabels it.
        /// </summary>
        private List<ButtonTexture> btOfficerList;
        #endregion Fields

        /// <summary>
        /// Owned generals other than the emperor. It is rebuilt on every pass of the constructor
        /// loop and captured by every press handler, so candidates always come from the list taken
        /// when the panel was built.
        /// </summary>
        List<GeneralData> gens;

        /// <summary>
        /// Names returned by the last GeneralSelectPanel. It is empty until the first pick and
        /// replaced on each exit of the picker.
        /// </summary>
        public string[] results = new string[0];

        public AppointmentPanel()
        {
            btOfficerList = new List<ButtonTexture>();
            for (int i = 0; i < 21; i++)
            {
                gens = Session.Singleton.GameDataExpand.Country.GeneralDataList.Where(ge => ge.IsOwn == true && ge.Name != ge.Emperor).ToList();
                // Three columns 176 apart and rows 53 apart, with an extra 32 below the first two
                // rows. For i = 4 the column is 1 and the row is 1, giving an offset of (288,
                // 105). For i = 6 the column is 0 and the row is 2, giving (112, 190).
                ButtonTexture bt = new ButtonTexture("MainGame\\Title-Button", "Title-Button", ContentPanel.backPos + new Vector2(140 + (i % 3) * 176 - 48 + 20, (i < 6 ? 60 : 92) + (i / 3) * 53 - 8));
                // Index i + 1 skips the first DegreeList entry, so the buttons cover entries 1
                // through 21.
                bt.ID = Session.GameData.DegreeList[i + 1].Name;
                bt.Sender = Session.GameData.DegreeList[i + 1];
                // The label stays empty when no general holds this degree.
                GeneralData gd = gens.FirstOrDefault(ge => ge.Degree == bt.ID);
                if (gd != null)
                    bt.ViewText = GeneralManager.ConvertGeneralName(gd.Name);
                bt.ViewTextPos = new Vector2(5, 1);
                bt.ViewTextColor1 = bt.ViewTextColor2 = SeasonColor.DarkGreen;
                bt.OnButtonPress += (sender, e) =>
                {

                    ButtonTexture bt0 = (ButtonTexture)sender;
                    Degree deg = bt0.Sender as Degree;
                    List<GeneralData> genList=null;
                    // Civil degrees offer every general. Other degrees need Credit of at least the
                    // degree's SoldierNumber: with a threshold of 300, a general with 250 credit
                    // is left out.
                    if (deg.DegreeCategory==DegreeCategory.Civil)//文官不需要功勋
                    genList = gens;
                    else
                    {
                        genList = gens.Where(ge => ge.Credit >= deg.SoldierNumber).ToList();
                    }

                    // Only General-category degrees stop here with the minister's message when
                    // nobody qualifies. Other categories open the picker even when the list is
                    // empty.
                    if (deg.DegreeCategory==DegreeCategory.General)
            {
                        if (genList == null || genList.Count == 0)
                        {
                            string minister = Session.Singleton.GameDataExpand.Country.PremierMinister;
                            string message = string.Format(Session.IsEnglish ? "Civil service appointment does not need the experience value, the generals have not yet experienced reaches the value {0}! This position of {1} is temporarily vacant." : "文官不需功勋值便可任命，武将尚未有功勋值达到{0}！{1}一职只能暂时空缺。", deg.SoldierNumber.ToString(), deg.DegreeName);
                            PopUpPanel pp = new PopUpPanel(new string[] {message},
                                new string[] {minister}, ShowScenePicType.ShouJiangLaiBao.ToString());

                            CityViewScreen.Current.PopUpPanel = pp;
                            return;
                        }
                    }

                    // BattleHeroName still appears in the list but cannot be picked.
                    GeneralSelectPanel gsp = new GeneralSelectPanel(genList)
                    {
                        SelectPanelMode = SelectPanelMode.One,

                        cannotSelectGens = new string[] { Session.Singleton.GameDataExpand.BattleHeroName }
                    };
                    gsp.OnExit += (sender0, e0) =>
                    {
                        // Results are read through the screen's generalSelectPanel, which holds
                        // gsp from the moment the button is pressed until the end of this handler.
                        results = ((GeneralSelectPanel)CityViewScreen.Current.generalSelectPanel).results;
                    

                        if (results!=null&& results.Length >0)
                        {

                            // gen1 is the current holder of this degree and gen2 is the chosen
                            // general. Both are searched only in genList.
                            GeneralData  gen1 = genList.FirstOrDefault(ge => ge.Degree == deg.Name);
                            GeneralData  gen2 = genList.FirstOrDefault(ge => ge.Name == results[0]);
                            // Nothing changes when the chosen general already holds this degree,
                            // or when neither general is found and both are null.
                            if (gen1 == gen2)
                                return;
                            if (gen1 != null)
                            {
                                // The old holder loses the degree before it is reassigned, so no
                                // two generals keep the same degree.
                                btOfficerList.FirstOrDefault(bt1 => bt1.ID == gen1.Degree).ViewText = "";
                                gen1.Degree = "";
                            }
                            if (gen2 != null)
                            {
                                // The chosen general may already hold a different degree. That
                                // degree's button is blanked before the general moves.
                                var oldButton = btOfficerList.FirstOrDefault(bt2 => bt2.ID == gen2.Degree);
                                if (oldButton != null)
                                {
                                    oldButton.ViewText = "";
                                }
                                gen2.Degree = deg.Name;
                                btOfficerList.FirstOrDefault(bt3 => bt3.ID == deg.Name).ViewText = gen2.ViewName;
                                     //身份改变，兵库量相应改变
                                if (gen2.SoldierNumber > gen2.MaxSoldier)
                                {
                                    // Example: 5000 soldiers against a new MaxSoldier of 3000
                                    // leaves 3000 with the general and adds a surplus of 2000 to
                                    // the city.
                                    var surplus= gen2.SoldierNumber - gen2.MaxSoldier;
                                    gen2.SoldierNumber = gen2.MaxSoldier;
                                    // A general with no AtCityData sends the surplus to the
                                    // capital. If there is no capital either, the surplus is not
                                    // added anywhere.
                                    var city = gen2.AtCityData;
                                    if (city == null)
                                        city = Session.Singleton.GameDataExpand.Country.CapitalCityData;
                                    if (city != null)
                                        city.Soldier += surplus;
                                }


                                PopUpPanel pp = new PopUpPanel(new string[] { $"新任命{gen2.ViewName}为国之{deg.DegreeName}。" },
                                    new string[] { "" }, ShowScenePicType.ShouJiangLaiBao.ToString());

                                CityViewScreen.Current.PopUpPanel = pp;
                            }
                        }
                        // Clearing the screen's reference removes the picker once its result has
                        // been handled.
                        CityViewScreen.Current.generalSelectPanel = null;
                        
                    };
                    CityViewScreen.Current.generalSelectPanel = gsp;
                };
                btOfficerList.Add(bt);

            }
        }
        /// <summary>
        /// The base panel is updated at Vector2.Zero instead of at pos.
        /// </summary>
        public override void Update(Vector2 pos, float elapsed)
        {
            foreach (var bt in btOfficerList)
            {
                bt.Update(); 
            }
            base.Update(Vector2.Zero, elapsed);
        }

        public override void Draw()
        {
            base.Draw();
            CacheManager.Draw("MainGame\\MainContent", backPos + new Vector2(10, 10), tranColor);
            CacheManager.Draw("Share\\RedLine", backPos + new Vector2(20, 155), tranColor);
            foreach (var bt in btOfficerList)
            {
                bt.Draw();
                var d = (Degree)bt.Sender;
                // The degree name is drawn 88 pixels left of its button with "将军" removed. The
                // credit threshold (SoldierNumber) is drawn 30 pixels below it.
                CacheManager.DrawString(CoreGame.Current.LightAncient, d.DegreeName.Replace("将军",""), bt.Position + new Vector2(-88, 0), SeasonColor.DarkGreen, false);
                CacheManager.DrawString(CoreGame.Current.LightAncientE, d.SoldierNumber.ToString(), bt.Position + new Vector2(-88, 30), SeasonColor.DarkRed, false);
            }
            DrawAfter();
        }

        public override void Exit()
        {
            base.Exit();


            // Clearing the city screen's reference closes the panel.
            if (CityViewScreen.Current != null)
                CityViewScreen.Current.appointmentPanel = null;
        }

    }
}
