/*
 * Lists the server's payment routes for one price item, PayID, and acts on the route that is
 * tapped. A route with a Link opens a web page carrying the platform, the route, the user and the
 * item. A route with no Link and the ID OfferWall starts the offer wall for a signed-in user, and
 * any other route without a Link does nothing. If the payment list is missing when the panel is
 * created, the constructor asks the payment layer to restore it; banners are then built once, on
 * the first Update after pricesLoaded. Exit drops every reference the screens and money panels
 * hold to this panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SeasonContracts;

using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// 购买银币
    /// </summary>
    public class SelectBannerPanel : ViewPanelBase
    {
        ButtonTexture btQrCodeLite;
        ButtonTexture btQrCodeLarge;

        /// <summary>
        /// Set when any route is pressed while the payment list is present; the exit handler reads
        /// it to decide whether to refresh silver.
        /// </summary>
        bool openLink;

        bool loaded;

        /// <summary>
        /// The price item chosen on the money panel; OpenLink sends it as the payid parameter.
        /// </summary>
        public string PayID;


        List<ButtonTexture> btBannerList = new List<ButtonTexture>();

        public SelectBannerPanel(string payID)
            : base()
        {
            categoryPic = @"MainMenu\Yuan";
            categoryTitle = "白银获取之途径";
            categoryDesc = "";

            this.PayID = payID;


            #region 二维码
            this.btQrCodeLite = new ButtonTexture(@"MainMenu\QrCode-SeasonLite", "QrCode-SeasonLite");

            this.btQrCodeLite.OnButtonPress += (object sender, ButtonPressEventArgs e) =>
            {
                btQrCodeLarge.Visible = true;
            };

            this.btQrCodeLarge = new ButtonTexture(@"MainMenu\QrCode-SeasonLarge", "QrCode-SeasonLarge")
            {
                Visible = false
            };

            this.btQrCodeLarge.OnButtonPress += (object sender, ButtonPressEventArgs e) =>
            {
                btQrCodeLarge.Visible = false;
            };
            #endregion

            //是否初始化了游戏数据
            if (ServerStatusManager.Current == null || ServerStatusManager.Current.PaymentList == null ||
                    ServerStatusManager.Current.PaymentList.Count <= 0)
            {
                // Restore is called only when the payment list is absent or empty; banners are not
                // built here but later in Update, once pricesLoaded is true.
                InAppPaymentBase.Current.Restore(); //加载支付列表
            }

            // Silver is refreshed on exit only if a route was pressed and the season screen and
            // its silver panel both exist.
            this.OnExitPanel += (object sender, EventArgs e) =>
            {
                if (openLink)
                {
                    //退出后，自动刷新游戏银币
                    if (SeasonGameScreen.Current != null)
                    {
                        if (SeasonGameScreen.Current.silverPanel != null)
                        {
                            SeasonGameScreen.Current.silverPanel.RefreshSilver();
                        }
                    }
                }
            };

            SetPositions();
        }

        void OpenLink(SeasonContracts.Payment pay)
        {
            string uid = "";
            string pword = "";

            // With no signed-in user, u and au stay empty strings and the link still opens.
            if(Session.GameUser!=null)
            {
                uid = Session.GameUser.UserIdentity.UserID.ToString();
                pword = System.Net.WebUtility.UrlEncode(Session.GameUser.PassWord);
            }

            // The route ID fills both pay and type, while payid carries the price item chosen on
            // the money panel.
            SeasonBase.Current.OpenLink(string.Format("{0}/{1}?platform={2}&pay={3}&u={4}&au={5}&payid={6}&type={7}", WebTools.WebSiteView, pay.Link, Season.PlatForm,pay.ID,uid,pword, PayID, pay.ID));
        }

        public override void SetPositions()
        {
            base.SetPositions();
            this.btQrCodeLite.Position = this.Position + new Vector2(445, 334);
            this.btQrCodeLarge.Position = this.Position + new Vector2(69, 2); ;
        }

        /// <summary>
        /// Builds one banner per payment route; when the list is null or empty it returns early and
        /// keeps any earlier banners.
        /// </summary>
        public void LoadBanners()
        {
            if (ServerStatusManager.Current != null && ServerStatusManager.Current.PaymentList != null && ServerStatusManager.Current.PaymentList.Count > 0)
            {
                this.btBannerList.Clear();
                foreach (var item in ServerStatusManager.Current.PaymentList)
                {
                    // The label starts at x 30 and LoadBanners later adds 80, so route titles
                    // begin at x 110, to the right of the route icon that Draw places at x 28.
                    ButtonTexture bt = new ButtonTexture(@"MainMenu\SelectBanner", "SelectBanner")
                    {
                        ID = item.ID,
                        ViewText = item.Title,
                        ViewTextPos = new Vector2(30, 3)
                    };
                    bt.OnButtonPress += (object sender, ButtonPressEventArgs e) =>
                    {
                        // The list is checked again at press time because the handler runs long
                        // after the banner was built.
                        if (ServerStatusManager.Current != null && ServerStatusManager.Current.PaymentList != null && ServerStatusManager.Current.PaymentList.Count > 0)
                        {
                            openLink = true;
                            string itemID = (sender as ButtonTexture).ID;
                            // The route is looked up by the ID of the pressed banner.
                            Payment pay = ServerStatusManager.Current.PaymentList.FirstOrDefault(pa => pa.ID == itemID);
                            if (!String.IsNullOrEmpty(pay.Link))
                            {
                                OpenLink(pay);
                            }
                            else
                            {
                                // Routes without a link act only when their ID is OfferWall.
                                if (pay.ID == "OfferWall")
                                {
                                    // The offer wall needs a signed-in user with a non-zero ID;
                                    // otherwise a warning is raised and the panel closes itself.
                                    if (Session.GameUser == null || Session.GameUser.UserIdentity == null || Session.GameUser.UserIdentity.UserID == 0)
                                    {
                                        WebTools.TakeWarnMsg("积分构建失败：用户尚未登陆！", "Session.GameUser.UserIdentity:");
                                        this.Exit();
                                    }
                                    else
                                    {
                                        SeasonBase.Current.AdOffersStart();
                                        SeasonBase.Current.ShowOffersWallDialog();
                                    }
                                }
                            }
                        }
                    };
                    this.btBannerList.Add(bt);
                }
                foreach (var bt in this.btBannerList)
                {
                    int index = this.btBannerList.IndexOf(bt);
                    // Same row layout as the money panel: index 2 lands at Position + (113, 186).
                    bt.Position = this.Position + new Vector2(113, 86 + index * 50);
                    bt.ViewTextPos = bt.ViewTextPos + new Vector2(80, 0);
                }
            }
        }

        public override void Update(Vector2 pos, float elapsed )
        {
            // Built once per instance, on the first frame after prices load.
            if (!loaded && InAppPaymentBase.pricesLoaded) { LoadBanners(); loaded = true; }
            // While the large QR image is visible, banners are not updated and cannot be pressed.
            if (!this.btQrCodeLarge.Visible)
            {
                this.btBannerList.ForEach(bt => bt.Update());
            }

            this.btQrCodeLite.Update();
            this.btQrCodeLarge.Update();
            base.Update(pos, elapsed);
        }

        public override void Draw()
        {
            base.Draw();

            string moreText = "联系客服，请加微信公号season-tea。\r\n可点击右侧二维码放大后截屏并扫码。 ";
            CacheManager.DrawString(CoreGame.Current.LightAncient, moreText,
                this.Position + new Vector2(50, 352), (SeasonBase.Product == "CreatorsSeason") ? Color.Black : Color.White, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);

            if (InAppPaymentBase.pricesLoaded)
            {
                this.btBannerList.ForEach(bt =>
                {
                    CacheManager.DrawString(CoreGame.Current.LightAncient, (this.btBannerList.IndexOf(bt) + 1).ToString(), bt.Position + new Vector2(3, 3),
                        SeasonColor.DarkRed);
                    bt.Draw();
                    // Each row also draws the texture whose asset name is MainMenu\ followed by
                    // the route ID.
                    CacheManager.Draw(@"MainMenu\" + bt.ID, bt.ID, bt.Position + new Vector2(28, 0), Color.White);
                });
            }
            else
            {
                // Until prices load, only a status line is drawn: "load failed, exit and retry"
                // after a failed request, otherwise "loading".
                moreText = "";
                if (Session.LoadRequestServerError == "Failed")
                {
                    moreText = "加载失败，请退出重试....";
                }
                else
                {
                    moreText = "信息加载中....";
                }

                CacheManager.DrawString(CoreGame.Current.LightAncient, moreText, this.Position + new Vector2(50, 200), SeasonColor.DarkRed, 0, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }

            this.btQrCodeLite.Draw();
            this.btQrCodeLarge.Draw();
        }

        /// <summary>
        /// Clears the static SelectBannerPanel on SeasonGameScreen and the selectBannerPanel field
        /// of each existing screen's money panel, so that money panel goes back to its own Update
        /// and Draw.
        /// </summary>
        public override void Exit()
        {
            if (SeasonGameScreen.SelectBannerPanel != null)
            {
                SeasonGameScreen.SelectBannerPanel = null;
            }

            if (SeasonGameScreen.Current != null)
            {
                if (SeasonGameScreen.Current.moneyPanel != null)
                {
                    SeasonGameScreen.Current.moneyPanel.selectBannerPanel = null;
                }
            }

            if (CreatorsMarketScreen.Current != null)
            {
                if (CreatorsMarketScreen.Current.moneyPanel != null)
                {
                    CreatorsMarketScreen.Current.moneyPanel.selectBannerPanel = null;
                }
            }

            if (AccountGameScreen.Current != null)
            {
                if (AccountGameScreen.Current.moneyPanel != null)
                {
                    AccountGameScreen.Current.moneyPanel.selectBannerPanel = null;
                }
            }
            base.Exit();
        }
    }
}
