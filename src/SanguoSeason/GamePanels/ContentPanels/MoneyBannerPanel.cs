/*
 * Shows one silver purchase banner per server price entry in the current payment group. A tap
 * either starts an in-app store purchase or opens a nested SelectBannerPanel for picking a payment
 * route. Banners are built once, on the first Update after InAppPaymentBase.pricesLoaded becomes
 * true. While selectBannerPanel is non-null, Update and Draw hand over to it, and its Exit sets
 * the field back to null so this panel resumes. A small QR button opens a large QR image over the
 * panel, and while that image is visible the banners receive no updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason.GamePanels.ContentPanels
{
    /// <summary>
    /// 购买银币
    /// </summary>
    public class MoneyBannerPanel : ViewPanelBase
    {
        /// <summary>
        /// Pressing the small QR image shows btQrCodeLarge, and pressing the large image hides it
        /// again, so the two buttons toggle one overlay.
        /// </summary>
        ButtonTexture btQrCodeLite;
        ButtonTexture btQrCodeLarge;

        /// <summary>
        /// Set as soon as any banner is pressed while the price list is present, before the branch
        /// picks store purchase or route panel; it is read only by the exit handler.
        /// </summary>
        bool openLink;
        /// <summary>
        /// Keeps LoadBanners to a single run per panel instance, even though Update keeps checking
        /// pricesLoaded every frame.
        /// </summary>
        bool loaded;
        List<ButtonTexture> btBannerList = new List<ButtonTexture>();
        /// <summary>
        /// While non-null, this nested route panel receives Update and Draw in place of this
        /// panel's banners; SelectBannerPanel.Exit nulls it on the moneyPanel of whichever screens
        /// exist.
        /// </summary>
        public SelectBannerPanel selectBannerPanel = null;

        public MoneyBannerPanel()
            : base()
        {
            categoryPic = @"MainMenu\Yuan";
            categoryTitle = "白银获取之数量";
            categoryDesc = "";

            if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePriceList != null)
            {
                var listCount = ServerStatusManager.Current.GamePriceList.Count;
            }

            #region 二维码
            this.btQrCodeLite = new ButtonTexture(@"MainMenu\QrCode-SeasonLite", "QrCode-SeasonLite");

            // The handler only reads btQrCodeLarge when pressed, by which time the field has been
            // assigned just below.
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

            // The user refresh runs only if a banner was pressed, so opening and closing the panel
            // without choosing anything skips it.
            this.OnExitPanel += (object sender, EventArgs e) =>
            {
                if (openLink)
                {
                    SeasonTools.RefreshGameUser();
                }
            };

            // Runs last because it positions both QR buttons, which must already exist.
            SetPositions();
        }

        void OpenLink(SeasonContracts.Payment pay)
        {
            string uid = "";
            string pword = "";

            if(Session.GameUser!=null)
            {
                uid = Session.GameUser.UserIdentity.UserID.ToString();
                pword = System.Net.WebUtility.UrlEncode(Session.GameUser.PassWord);
            }

            SeasonBase.Current.OpenLink(string.Format("{0}/{1}?platform={2}&pay={3}&u={4}&au={5}", Tools.WebTools.WebSiteView, pay.Link, Season.PlatForm,pay.ID,uid,pword));
        }

        public override void SetPositions()
        {
            base.SetPositions();
            // Offsets are relative to the panel's Position, so moving the panel needs this method
            // to run again.
            this.btQrCodeLite.Position = this.Position + new Vector2(445, 334);
            this.btQrCodeLarge.Position = this.Position + new Vector2(69, 2); ;
        }

        public override void Update(Vector2 pos, float elapsed)
        {
            if(this.selectBannerPanel==null)
            {
                // Banners wait for pricesLoaded because Draw and the press handler need store or
                // server prices for each item.
                if (!loaded && InAppPaymentBase.pricesLoaded) { LoadBanners(); loaded = true; }

                // While the large QR image covers the panel, banners are not updated, so presses
                // on the image cannot reach the banners beneath it.
                if (!this.btQrCodeLarge.Visible)
                {
                    this.btBannerList.ForEach(bt => bt.Update());
                }

                // Both QR buttons keep updating so the large image can always be closed again.
                this.btQrCodeLite.Update();
                this.btQrCodeLarge.Update();
            }
            else
            {
                // With a route panel open, neither this panel's banners nor its QR buttons update;
                // only the base update still runs below.
                selectBannerPanel.Update(pos, elapsed);
            }

            base.Update(pos, elapsed);
        }

        /// <summary>
        /// Rebuilds btBannerList from the server price list filtered by payment group; when the
        /// list is null or empty it returns early and leaves any existing banners as they are.
        /// </summary>
        public void LoadBanners()
        {
            if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePriceList != null && ServerStatusManager.Current.GamePriceList.Count > 0)
            {
                // Clearing first keeps a repeated call from stacking a second set of banners.
                this.btBannerList.Clear();
                List<GamePrice> list = null;
                // For the checked product name, iOS keeps entries with one Payment value and every
                // other platform keeps the second value; any other product always uses the second
                // value.
                if (SeasonBase.Product == "CreatorsSeason")
                {
                    if (Season.PlatForm == PlatForm.iOS)
                    {
                        //系统内置货币
                        list = ServerStatusManager.Current.GamePriceList.Where(pr => pr.Payment == "Creators").NullToEmptyList();
                    }
                    else
                    {
                        list = ServerStatusManager.Current.GamePriceList.Where(pr => pr.Payment == "Creators1").NullToEmptyList();
                    }
                }
                else
                {
                    list = ServerStatusManager.Current.GamePriceList.Where(pr => pr.Payment == "Creators1").NullToEmptyList();
                }
                foreach (var item in list)
                {
                    // The banner ID is the price item key; the press handler and Draw both look
                    // data up by this ID rather than holding the GamePrice.
                    ButtonTexture bt = new ButtonTexture(@"MainMenu\SelectBanner", "SelectBanner")
                    {
                        ID = item.Item
                    };
                    bt.OnButtonPress += (object sender, ButtonPressEventArgs e) =>
                    {
                        // The list is checked again at press time because the handler runs long
                        // after the banner was built.
                        if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePriceList != null && ServerStatusManager.Current.GamePriceList.Count > 0)
                        {
                            openLink = true;
                            // The ID is taken from the sender rather than from the loop variable,
                            // so each banner reports its own item.
                            string itemID = (sender as ButtonTexture).ID;

                            if(SeasonBase.Product=="CreatorsSeason")
                            {
                                // On iOS and WinRT the purchase goes through the store with the
                                // store's price string; other platforms open a route panel for the
                                // item instead.
                                if (Season.PlatForm == PlatForm.iOS || Season.PlatForm == PlatForm.WinRT)
                                {
                                    string price = InAppPaymentBase.Current.GetPrice(itemID);
                                    if (!String.IsNullOrEmpty(price))
                                    {
                                        InAppPaymentBase.Current.PurchaseProduct(GameUserAction.BuyProduct.ToString(), itemID, price);
                                    }
                                    else
                                    {
                                        // A null or empty price blocks the purchase; the message
                                        // ("product price not obtained") is shown under the
                                        // banners by Draw.
                                        InAppPaymentBase.message = "未获取到产品价格";
                                    }
                                }
                                else
                                {
                                    selectBannerPanel = new SelectBannerPanel(itemID);
                                }
                            }
                            else
                            {
                                // Other products choose by PayMode: StoreSilver buys through the
                                // store, and any other mode opens the route panel.
                                if (SeasonBase.Current.PayMode == PayMode.StoreSilver)
                                {
                                    string price = InAppPaymentBase.Current.GetPrice(itemID);
                                    if (!String.IsNullOrEmpty(price))
                                    {
                                        InAppPaymentBase.Current.PurchaseProduct(GameUserAction.BuyProduct.ToString(), itemID, price);
                                    }
                                    else
                                    {
                                        InAppPaymentBase.message = "未获取到产品价格";
                                    }
                                }
                                else
                                {
                                    selectBannerPanel = new SelectBannerPanel(itemID);
                                }
                            }
                        }
                    };
                    this.btBannerList.Add(bt);
                }
                // Rows are 50 units apart starting 86 below the panel, so the third banner (index
                // 2) sits at Position + (113, 186); its label moves 50 to the right.
                foreach (var bt in this.btBannerList)
                {
                    int index = this.btBannerList.IndexOf(bt);
                    bt.Position = this.Position + new Vector2(113, 86 + index * 50);
                    bt.ViewTextPos = bt.ViewTextPos + new Vector2(50, 0);
                }
            }
        }

        public override void Draw()
        {
            base.Draw();

            // The contact note is drawn in every state, in black for the checked product name and
            // in white otherwise.
            string moreText = "联系客服，请加微信公号season-tea。\r\n可点击右侧二维码放大后截屏并扫码。 ";
            CacheManager.DrawString(CoreGame.Current.LightAncient, moreText,
                this.Position + new Vector2(50, 352), (SeasonBase.Product == "CreatorsSeason") ? Color.Black : Color.White, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);

            if (selectBannerPanel==null)
            {
                if (InAppPaymentBase.pricesLoaded)
                {
                    this.btBannerList.ForEach(bt =>
                    {
                        // Rows are numbered from 1, using the banner's index in the list.
                        CacheManager.DrawString(CoreGame.Current.LightAncient, (this.btBannerList.IndexOf(bt) + 1).ToString(), bt.Position + new Vector2(3, 3),
                            SeasonColor.DarkRed);
                        bt.Draw();

                        // On iOS and WinRT the price column shows the store's price string; other
                        // platforms show the server's gp.Price.
                        if (Season.PlatForm == PlatForm.iOS || Season.PlatForm == PlatForm.WinRT)
                        {
                            string price = InAppPaymentBase.Current.GetPrice(bt.ID);
                            GamePrice gp = ServerStatusManager.Current.GamePriceList.FirstOrDefault(pa => pa.Item == bt.ID);
                            if (gp != null)
                            {
                                // Short silver amounts are nudged right by 13: "5000" (4 chars) is
                                // drawn at x 78, while "100000" (6 chars) stays at x 65.
                                CacheManager.DrawString(CoreGame.Current.LightAncient, gp.Silver, bt.Position + new Vector2(65 + (gp.Silver.Length <= 5 ? 13 : 0), 3), Color.White);
                                // A null store price is shown as the text "invalid item"; that
                                // text and the other two placeholder texts use LightAncient, and
                                // real prices use LightAncientM.
                                string plString = price.NullToString("无效项目");

                                SpriteFont lg = null;
                                if (plString == "了解详情" || plString == "无效项目" || plString == "加载中..")
                                {
                                    lg = CoreGame.Current.LightAncient;
                                }
                                else
                                {
                                    lg = CoreGame.Current.LightAncientM;
                                }
                                CacheManager.DrawString(lg, plString, bt.Position + new Vector2(200, 3), Color.White);
                            }
                        }
                        else
                        {
                            GamePrice gp = ServerStatusManager.Current.GamePriceList.FirstOrDefault(pa => pa.Item == bt.ID);
                            if (gp != null)
                            {
                                CacheManager.DrawString(CoreGame.Current.LightAncient, gp.Silver, bt.Position + new Vector2(65 + (gp.Silver.Length <= 5 ? 13 : 0), 3), Color.White);
                                // Prices of one or two characters are nudged right by 13: "6" is
                                // drawn at x 213, "128" at x 200.
                                CacheManager.DrawString(CoreGame.Current.LightAncient, gp.Price, bt.Position + new Vector2(200 + (gp.Price.Length <= 2 ? 13 : 0), 3), Color.White);
                            }
                        }
                    });

                    // Shows InAppPaymentBase.message, such as the missing-price notice set by a
                    // banner press, in red for the checked product name.
                    if (!string.IsNullOrEmpty(InAppPaymentBase.message))
                    {
                        CacheManager.DrawString(CoreGame.Current.LightAncient, InAppPaymentBase.message, this.Position + new Vector2(110, 325), (SeasonBase.Product == "CreatorsSeason") ? Color.Red : Color.White, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
                    }
                }
                else
                {
                    moreText = "";
                    // Until prices load, the panel shows either "load failed, exit and retry" when
                    // the session reports a failed request, or "loading".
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
            }
            else
            {
                selectBannerPanel.Draw();
            }

            // The QR buttons are drawn last so the large image covers both the banners and any
            // open route panel.
            this.btQrCodeLite.Draw();
            this.btQrCodeLarge.Draw();
        }

        /// <summary>
        /// Clears moneyPanel on each of the three screens that currently exist, whichever one
        /// opened this panel, before the base exit runs.
        /// </summary>
        public override void Exit()
        {
            if (AccountGameScreen.Current != null)
            {
                AccountGameScreen.Current.moneyPanel = null;
            }

            if (SeasonGameScreen.Current != null)
            {
                SeasonGameScreen.Current.moneyPanel = null;
            }

            if (CreatorsMarketScreen.Current != null)
            {
                CreatorsMarketScreen.Current.moneyPanel = null;
            }

            base.Exit();
        }
    }
}
