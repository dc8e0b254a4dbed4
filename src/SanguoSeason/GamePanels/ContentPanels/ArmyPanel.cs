/*
 * Lets the player set how many soldiers a general takes into battle, drawing them from the reserve
 * of the general's city or, when there is no city, the travelling camp. A numeric selector and
 * minimum and maximum buttons change the general's SoldierNumber. Every change is matched by an
 * opposite change to the reserve, so the two together stay constant. Update reads the selector
 * each frame and settles the difference. Draw renders the portrait, name, reserve count, soldier
 * type and controls with the panel's fade values, and Exit detaches the panel from the main game
 * screen.
 */
#region using

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameScreens;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataManager;

#endregion

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// 参战部队设置面板
    /// </summary>
    public class ArmyPanel:MainContentPanel
    {
        /// <summary>
        /// 武将头像
        /// </summary>
        public Texture2D avatar=null;

        private GameObjects.GameDataExpand.GeneralData general=null;
        /// <summary>
        /// Numeric selector whose NowNumber mirrors the general's SoldierNumber; Update compares
        /// its value across a frame to move soldiers between the general and the reserve.
        /// </summary>
        private NumericSetTexture nsTexture=null;
        private ButtonTexture btSetMin=null;
        private ButtonTexture btSetMax=null;

        public ArmyPanel(GameObjects.GameDataExpand.GeneralData gen)
        {
            // Runs before backPos is read for every control placement below.
            base.SetPositions();
            general = gen;
            var atCity = gen.AtCityData;
            var atTravel = gen.AtTravel;
            // The third argument sums the general's current soldiers and the reserve, e.g. 80
            // assigned plus 220 in the city gives 300 in play.
            nsTexture = new NumericSetTexture(0, gen.MaxSoldier, gen.SoldierNumber + (atCity != null ? atCity.Soldier : atTravel.Soldier), general.SoldierNumber, backPos + new Vector2(160, 205), false);
            btSetMin = new ButtonTexture("Share\\Button-Light", "Button-Light", backPos + new Vector2(167, 298));
            btSetMin.ViewText = "最小";
            btSetMin.ViewTextPos = new Vector2(15, 0);
            btSetMin.ViewTextColor1 = SeasonColor.ShadowBlack;
            btSetMin.ViewTextColor2 = Color.White;
            btSetMin.OnButtonPress += (sender, e) =>
            {
                // Returns every assigned soldier to the reserve: with 80 assigned, the general
                // drops to 0 and the city or camp gains 80.
                int nowSpareSoldier = gen.SoldierNumber;
                gen.SoldierNumber = 0;
                nsTexture.NowNumber = 0;
                if (atCity != null) atCity.Soldier += nowSpareSoldier;
                else atTravel.Soldier += nowSpareSoldier;
            };
            btSetMax = new ButtonTexture("Share\\Button-Light", "Button-Light", backPos + new Vector2(410, 298));
            btSetMax.ViewText = "最大";
            btSetMax.ViewTextPos = new Vector2(15, 0);
            btSetMax.ViewTextColor1 = SeasonColor.ShadowBlack;
            btSetMax.ViewTextColor2 = Color.White;
            btSetMax.OnButtonPress += (sender, e) =>
            {
                int nowSpareSoldier = gen.SoldierNumber;
                // Caps the new count at the smaller of MaxSoldier and the selector's AllowNumber;
                // e.g. with MaxSoldier 500, AllowNumber 300 and 80 assigned, the count becomes 300
                // and the reserve loses the 220 difference.
                if (gen.MaxSoldier >= nsTexture.AllowNumber)
                {
                    nsTexture.NowNumber = nsTexture.AllowNumber;
                    gen.SoldierNumber = nsTexture.AllowNumber;
                }
                else
                {
                    nsTexture.NowNumber = gen.MaxSoldier;
                    gen.SoldierNumber = gen.MaxSoldier;
                }
                int newSpareSoldier = gen.SoldierNumber;
                if (atCity != null) atCity.Soldier -= newSpareSoldier-nowSpareSoldier;
                else atTravel.Soldier -= newSpareSoldier-nowSpareSoldier;
            };
        }

        public override void SetPositions()
        {
            base.SetPositions();
        }

        public override void Update(Vector2 pos, float elapsed)
        {
            // The snapshot is taken before the selector updates; reading it afterwards would make
            // the difference zero and the reserve would never change.
            var nowSoldier = nsTexture.NowNumber.Value;
            int soldierNumber = 0;
            nsTexture.Update(Vector2.Zero, ref soldierNumber);
            general.SoldierNumber = soldierNumber;

            // The reserve moves opposite to the change: going from 120 to 150 takes 30 from the
            // city, or from the camp when the general has no city.
            if (general.AtCityData != null) general.AtCityData.Soldier -= (soldierNumber-nowSoldier);
            else general.AtTravel.Soldier -= (soldierNumber-nowSoldier);
            this.btSetMin.Update();
            this.btSetMax.Update();
            base.Update(pos, elapsed);
        }

        public override void Draw()
        {
            // Base drawing goes first so everything below is layered on top; the speech text fades
            // in, reaching full opacity when tranTime reaches 0.5.
            base.Draw();
            //x前
            CacheManager.Draw("MainGame\\GeneralBorder", backPos + new Vector2(22, 12), this.tranColor);
            //最底层
            CacheManager.Draw("MainGame\\ContentPanel", backPos + new Vector2(16, 192), this.tranColor);
            //头像
            if (!string.IsNullOrEmpty(general.Name))
                CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(general.Name, Session.Singleton.GameDataExpand) , backPos + new Vector2(25, 16) + new Vector2(-3, -3), this.tranAlpha,1.1f);
            //武将姓名
            CacheManager.DrawString(CoreGame.Current.LightAncient, general.ViewName, backPos + new Vector2(22, 128), this.tranColor, false, false);
            //武将表字
            if (!string.IsNullOrEmpty(general.General.NameStyle))
                CacheManager.DrawString(CoreGame.Current.LightAncient, "字" + general.General.NameStyle, backPos + new Vector2(22, 155), this.tranColor, false, false);
            //武将对话背景
            CacheManager.Draw("MainGame\\GeneralTalk", backPos + new Vector2(124, 12), this.tranColor);
            //武将说话内容
            CacheManager.DrawString(CoreGame.Current.LightAncient, "主公，敌方势力强大，不可不察\r\n之，今外患之余尚有内忧啊。",
                                    backPos + new Vector2(138, 18), Color.Black * (this.tranTime / 0.5f), false, false);
            //兵士清单：
            if (general.AtCityData != null)
                CacheManager.DrawString(CoreGame.Current.LightAncient, "本城可用预备兵 " + general.AtCityData.Soldier, backPos + new Vector2(280, 152), Color.White * this.tranAlpha, false, false);
            else CacheManager.DrawString(CoreGame.Current.LightAncient, "本营可用预备兵 " + general.AtTravel.Soldier, backPos + new Vector2(280, 152), Color.White * this.tranAlpha, false, false);
            //兵士内容
            //底部
            CacheManager.Draw("MainGame\\ColorGrid", (general.SoldierType == SoldierType.WarMan ? "Cyan" : general.SoldierType == SoldierType.CavalryMan ? "Pink" : "Brown"),backPos + new Vector2(100, 208), Color.White);
            // The icon frame is chosen by the enum's name and drawn over the colour grid, which is
            // Cyan for WarMan, Pink for CavalryMan and Brown otherwise.
            CacheManager.Draw("MainGame\\SoldierType", general.SoldierType.ToString(), backPos + new Vector2(100, 205), Color.White);

            nsTexture.Draw(this.tranAlpha);
            // Buttons take the panel's fade alpha each frame so they fade in with the rest.
            btSetMin.Alpha = btSetMax.Alpha = this.tranAlpha;
            this.btSetMin.Draw();
            this.btSetMax.Draw();
            DrawAfter();
        }

        public override void Exit()
        {
            base.Exit();
            // Clears the screen's reference so the main game screen no longer keeps this panel.
            MainGameScreen.Current.armyPanel = null;
        }
    }
}
