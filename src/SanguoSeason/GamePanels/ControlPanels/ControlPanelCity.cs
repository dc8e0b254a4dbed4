/*
 * Shows the info sheet for a city: the governor's name, credit, troop strength written in Chinese
 * numerals, a summary and remarks line, and the city's comment. It also holds an Exit City button
 * that is enabled only while the city view allows leaving and no season event is pending. It uses
 * no paging and hides the base Back strip. Button positions are taken from the shared
 * ControlPanel's base offset at construction time, so the exit button is updated and drawn without
 * an offset.
 */
using System;
using System.Collections.Generic;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens.CityView;

namespace SanguoSeason.GamePanels.ControlPanels
{
    public class ControlPanelCity : ControlPanelBase
    {
        private CityData viewCity;
        private ButtonTexture btExitCity;
        private Dictionary<string, ButtonTexture> dicCityMenu;

        public ControlPanelCity(CityData city)
            : base(false)
        {
            viewCity = city;

            // Hides the base bottom strip and Back button; they are still updated by the base
            // class.
            DisplayBack = false;

            dicCityMenu = new Dictionary<string, ButtonTexture>();
            foreach (string s in new string[] { "Talk", "Back", "Read" })
            {
                // All three menu buttons share one absolute position computed once from
                // ControlPanel.Current, so they do not follow later changes to the base offset.
                ButtonTexture bt = new ButtonTexture("MainGame\\CityMenu", s, ControlPanel.Current.vecBackBase + new Vector2(28, 422));
                bt.OnButtonPress += new ButtonPressEventHandler((sender, e) =>
                    {
                        // bt is declared inside the loop, so each handler captures its own button.
                        ProcessCityMenu(bt.Name);
                    });
                dicCityMenu.Add(s, bt);
            }
            btExitCity = new ButtonTexture("MainGame\\CityMenu", "ExitCity", ControlPanel.Current.vecBackBase + new Vector2(28, 422));
            btExitCity.OnButtonPress += new ButtonPressEventHandler((sender, e) =>
            {
                ActionManager.ExitCityView();
            });
        }

        /// <summary>
        /// Of the three menu names, only "Back" has an effect: it clears the shared panel's
        /// building selection to None. "Talk", "Read" and any other name do nothing.
        /// </summary>
        private static void ProcessCityMenu(string menu)
        {
            if (menu == "Back")
            {
                ControlPanel.Current.BuildingType = GameObjects.GameData.BuildingType.None;
            }
        }

        public override void Update(Vector2 vecBackBase, float elapsedTime)
        {
            // Re-evaluated each frame, so the button turns off as soon as the city view refuses
            // exit or a season event appears.
            btExitCity.Enable = CityViewScreen.Current != null && 
                CityViewScreen.Current.CanExit &&
                !Session.CurrentGameAI.HasSeasonEvent;
            // Called with no offset because the button's position is already absolute.
            btExitCity.Update();
            base.Update(vecBackBase, elapsedTime);
        }

        public override void Draw(Vector2 vecBackBase, Color alphaColor, float alpha)
        {
            CacheManager.Draw("MainGame\\InfoPanel", vecBackBase + new Vector2(0, 181), alphaColor);
            CacheManager.DrawString(CoreGame.Current.LightAncient, "太守", vecBackBase + new Vector2(10, 203), SeasonColor.DarkRed * alpha);
            if (viewCity != null)
            {
                if (!string.IsNullOrEmpty(viewCity.Satrap))
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, SeasonContracts.CommonTools.NullToString(GeneralManager.ConvertGeneralName(viewCity.Satrap)), vecBackBase + new Vector2(65, 203), SeasonColor.DarkBlue * alpha);
                }
                CacheManager.DrawString(CoreGame.Current.LightAncient, "民望", vecBackBase + new Vector2(10, 243), SeasonColor.DarkRed * alpha);
                CacheManager.DrawString(CoreGame.Current.LightAncient, viewCity.Credit.ToString(), vecBackBase + new Vector2(70, 243), SeasonColor.DarkBlue * alpha);
                CacheManager.DrawString(CoreGame.Current.LightAncient, "兵力", vecBackBase + new Vector2(115, 243), SeasonColor.DarkRed * alpha);
                CacheManager.DrawString(CoreGame.Current.LightAncient, Tools.ChineseNumberUtil.ConvertToChinese(viewCity.AllBattleSoldier), vecBackBase + new Vector2(175, 243), SeasonColor.DarkBlue * alpha);

                string summary = "";
                string remarks = "";
                // The second argument is true when the city has no owner; summary and remarks
                // start empty and are filled by ref.
                CityDataManager.CalculateRemarks(true, string.IsNullOrEmpty(viewCity.Owner), viewCity.Credit, ref summary, ref remarks);
                CacheManager.DrawString(CoreGame.Current.LightAncient, summary + "  " + remarks, vecBackBase + new Vector2(10, 278), SeasonColor.WhiteSilver * alpha, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);

                if (btExitCity != null)
                {
                    // A null offset goes with the absolute position set in the constructor.
                    btExitCity.Draw(null, alphaColor);
                }
                if (viewCity.City != null && !string.IsNullOrEmpty(viewCity.City.Comment))
                {
                    // Each full-width comma in the comment becomes a line break, so each clause is
                    // drawn on its own line.
                    CacheManager.DrawString(CoreGame.Current.LightAncient, viewCity.City.Comment.Replace("，", "\r\n"), vecBackBase + new Vector2(16, 344), alphaColor);
                }
            }
            // Drawn even when viewCity is null, together with the background and the first label
            // above.
            CacheManager.Draw("CityView\\Tree", vecBackBase + new Vector2(132, 332), alphaColor);
            base.Draw(vecBackBase, alphaColor, alpha);
        }
    }
}
