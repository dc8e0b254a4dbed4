/*
 * Shows a paged list of the generals in a city, or on a travel when no city is given, for picking
 * one to inspect as an army. The constructor builds two parallel static button lists keyed by
 * general name: a select button and a soldier-type icon for each general. Update and Draw take
 * only the current page of five from each list, using the paging state kept by ControlPanelBase.
 * Pressing a select button switches the main view to a single army and installs an ArmyPanel for
 * that general on the main screen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.Tools;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GamePanels.ContentPanels;

namespace SanguoSeason.GamePanels.ControlPanels
{
    public class ControlPanelArmy : ControlPanelBase
    {
        /// <summary>
        /// Recomputed on every read from pageid, five buttons per page; count and page go by ref,
        /// so the helper can write them back for the base class's Up/Down checks.
        /// </summary>
        private List<ButtonTexture> btSoldiersPaged
        {
            get
            {
                return GenericTools.GetPageList<ButtonTexture>(btSoldiers, pageid.ToString(), 5, ref count, ref page);
            }
        }
        private List<ButtonTexture> btSoldierTypesPaged
        {
            get
            {
                return GenericTools.GetPageList<ButtonTexture>(btSoldierTypes, pageid.ToString(), 5, ref count, ref page);
            }
        }
        /// <summary>
        /// Static, so each new ControlPanelArmy replaces the lists for every instance.
        /// </summary>
        public static List<ButtonTexture> btSoldiers;
        public static List<ButtonTexture> btSoldierTypes;

        private CityData viewCity;
        private Travel viewTravel;

        public ControlPanelArmy(CityData city, Travel travel)
            : base(true)
        {
            viewCity = city;
            viewTravel = travel;
            btSoldiers = new List<ButtonTexture>();
            // With no city, travel must be non-null or this line throws.
            var generalList = viewCity != null ? viewCity.OwnGeneralDataList : travel.GeneralDataList;
            btSoldierTypes = new List<ButtonTexture>();
            for (int i = 0; i < generalList.Count; i++)
            {
                GeneralData gd = generalList[i];
                // Rows are 47 units apart and wrap every five items to match the page size, so
                // items 0 and 5 both sit at y 185.
                ButtonTexture bt = new ButtonTexture("MainGame\\GeneralSelect", "GeneralSelect", new Vector2(5, 185 + 47 * (i % 5)));
                bt.ID = gd.Name;
                bt.ViewText = gd.ViewName;
                bt.ViewTextPos = new Vector2(10, 12);
                bt.OnButtonPress += new ButtonPressEventHandler((sender, e) =>
                    {
                        MainGameScreen.Current.MainContentView = MainContentView.OneArmy;
                        GeneralData g = GeneralManager.GetGeneralData((sender as ButtonTexture).ID);
                        // The general is looked up again by name at press time, so one removed
                        // since construction is ignored rather than opened.
                        if (g != null)
                        {
                            if (g.AtCity != null || g.AtTravel != null)
                            {

                                ArmyPanel ap = new ArmyPanel(g);
                                ap.OnExit += new EventHandler<EventArgs>((se, ev) =>
                                    {
                                        MainGameScreen.Current.MainContentView = MainContentView.None;
                                    });
                                // An army panel is already showing, so the new one is given a
                                // transition time of half a second.
                                if (MainGameScreen.Current.armyPanel != null)
                                    ap.tranTime = 0.5f;
                                MainGameScreen.Current.armyPanel = ap;
                            }
                        }
                    });
                btSoldiers.Add(bt);

                // Built in the same loop with the same ID as the select button, which is what lets
                // Update find its partner.
                ButtonTexture btSt = new ButtonTexture("MainGame\\SoldierType", gd.SoldierType.ToString(), new Vector2(120, 185 + 47 * (i % 5)));
                btSt.ID = gd.Name;
                btSt.Sound = false;
                btSoldierTypes.Add(btSt);
            }
        }

        public override void Update(Vector2 vecBackBase, float elapsedTime)
        {
            btSoldiersPaged.ForEach(bt =>
                {
                    bt.Update(vecBackBase);
                    // Mirrors the hover state onto the type icon with the same name; First throws
                    // if no icon matches, and with duplicate names it takes the first.
                    btSoldierTypes.First(bs => bs.ID == bt.ID).MouseOver = bt.MouseOver;
                });
            base.Update(vecBackBase, elapsedTime);
        }

        public override void Draw(Vector2 vecBackBase, Color alphaColor, float alpha)
        {
            btSoldiersPaged.ForEach(bt =>
                {
                    bt.Draw(vecBackBase, alphaColor);
                    // The troop count is drawn live from the general's data, 153 units right of
                    // the button's position.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.GetGeneralData(bt.ID).SoldierNumber.ToString(), vecBackBase + bt.Position + new Vector2(153, 12), alphaColor);
                });
            btSoldierTypesPaged.ForEach(bt =>
                {
                    bt.Draw(vecBackBase, alphaColor);
                });
            base.Draw(vecBackBase, alphaColor, alpha);
        }
    }
}
