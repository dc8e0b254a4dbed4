/*
 * Shows the purchasable items as a paged list of buttons, each opening a payment panel, with buy,
 * refresh or restore, and page buttons. The constructor filters the item list by platform or store
 * channel, LoadContent builds one button per item, and SetPosition places the controls for each
 * screen resolution. Each Update either passes control to an open panel and stops, or recomputes
 * the current page's labels, enable state and visibility from the payment mode, the loaded prices
 * and the user's owned products. Draw then renders the same page with category icons and titles.
 */
namespace SanguoSeason.GameScreens {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using SeasonContracts;
	using SanguoSeason.GameManager;
	using SanguoSeason.GamePanels;
	using SanguoSeason.GamePanels.ContentPanels;
	using SanguoSeason.Tools;
	
	class SeasonGameScreen : MenuBaseScreen {


		/// <summary>
		/// Returns the first SeasonGameScreen the screen manager holds, or null when none is open.
		/// </summary>
		public static SeasonGameScreen Current {
			get { return CoreGame.Current.ScreenManager.Screens.FirstOrDefault(sc => sc is SeasonGameScreen) as SeasonGameScreen; }
		}

		public bool ViewFade;


		ButtonTexture btRefresh;
		ButtonTexture btBuy;
		ButtonTexture btPre;
		ButtonTexture btNext;
		/// <summary>
		/// Recomputed on every read: GetPageList gets pageIndex and 12 and writes pageCount and
		/// page through its out parameters. The returned buttons are laid out in two columns of
		/// six, 400 px apart across and 47 px down; for example i = 7 gives column 1, row 1, an
		/// offset of (400, 47) from pos.
		/// </summary>
		private List<ButtonTexture> btPayListPaged {
			get {
				var pos = new Vector2(20, 140) + (Session.Resolution == "800*480" ? new Vector2(250, 5) : new Vector2(235, 5)); ;
				var result= GenericTools.GetPageList(btPayList, pageIndex.ToString(), 12, out pageCount, out page);
				for (int i = 0; i < result.Count; i++) {
					result[i].Position = pos + new Vector2((int)(i / 6) * 400, i % 6 * 47);
				}
				return result;
			}
		}
		Vector2 review = Vector2.Zero;
		Vector2 posBase;
		Vector2 posExt;
		Rectangle recLine = new Rectangle(5, 125, 778, 5);
		float tranAlpha = 1;
		

		bool isRefreshing = false;
		bool viewUserLogin = false;



		/// <summary>
		/// Fixed in the constructor; LoadContent creates one button per entry, in the same order.
		/// </summary>
		List<GamePay> gamePayList = new List<GamePay>();
		List<ButtonTexture> btPayList = new List<ButtonTexture>();
		string mes = "";
		int pageCount;
		int page;
		int pageIndex = 1;
		int pageid = 1;

		public SeasonGameScreen() {
			seasonTitle = "春秋商城";
			if (SeasonBase.Product != "CreatorsSeason") {
				whiteBoard = @"MainMenu\ChiBiZhiZhan";
				ViewReview = true;
				ViewAccount = true;		
			}
			ViewSilver = true;
			whiteBoardColor = Color.White * 0.6f;
			
			// The trial flag picks the header message: in paid mode during a trial it asks the
			// player to buy the full version.
			bool isTrial = SeasonBase.Current.IsTrialCheck().Value;
			if (SeasonBase.Current.PayMode == PayMode.Pay && isTrial) {
				mes = "购买正式版，以激活所有扩展功能……";
			} else {
				mes = "旅途中的英雄，一路奔波辛苦！请尽情体验精彩内容……";
			}
			// On Android with the PlayStore channel, the list follows the store's item IDs in
			// order, each matched to a game data entry by ID.
			if (Season.PlatForm == PlatForm.Android && SeasonBase.Current.Channel == "PlayStore") {
				gamePayList = InAppPayment.playItems.NullToEmptyList().Select(pl => Session.GameData.GamePayList.FirstOrDefault(gp => gp.ID == pl)).NullToEmptyList();
			} else {
				// Elsewhere an item is kept when it is enabled, its comma-separated Platform list
				// is empty or names the current platform, and its PlatformExcept list is empty or
				// does not name it.
				gamePayList = Session.GameData.GamePayList.Where(gp => (gp.Enable && (String.IsNullOrEmpty(gp.Platform) || gp.Platform.Split(',').Contains(Season.PlatForm.ToString())) && (String.IsNullOrEmpty(gp.PlatformExcept) || !gp.PlatformExcept.Split(',').Contains(Season.PlatForm.ToString())))).NullToEmptyList();
			}
			// Back first closes the user login view if it is showing; only the next back leaves
			// the screen.
			OnBackPress += (sender, e) => {
				if (!viewUserLogin) {
					ExitScreen();
				} else {
					viewUserLogin = false;
				}
			};
			onExitAfter += (object sender, EventArgs e) => {
			};
		}



		public override void LoadContent() {
			var pos = new Vector2(20, 140) + (Session.Resolution == "800*480" ? new Vector2(250, 5) : new Vector2(235, 5)); ;
			btPre = new ButtonTexture(@"Share\UpAndDown", "Up", new Vector2(510, 434)) { Enable = false };
			btPre.OnButtonPress += (sender, e) => {
				if (pageIndex > 1) {
					pageIndex--;
				}
			};
			btNext = new ButtonTexture(@"Share\UpAndDown", "Down", new Vector2(620, 434)) { Enable = false };
			btNext.OnButtonPress += (sender, e) => {
				if (pageIndex < pageCount) {
					pageIndex++;
				}
			};

			btPayList = new List<ButtonTexture>();
			for (int i = 0; i < gamePayList.Count; i++) {
				var gp = gamePayList[i];
				// Buttons start disabled with the loading text; Update replaces the text and
				// enable state once the payment mode or prices allow.
				var bt = new ButtonTexture(@"Share\Button2", "Button2", new Vector2(345, 434)) { ID = gp.ID, ViewText = "加载中..", ViewTextPos = new Vector2(0, 3), ViewTextColor1 = Color.Black, ViewTextColor2 = Color.White, Position = pos + new Vector2((int)(i / 6) * 400, i % 6 * 47), ViewTextScale = 0.8f, Enable = false };
				bt.OnButtonPress += (sender, e) => {
					var bgp = sender as ButtonTexture;
					var id = bgp.ID;
					GamePay gp2 = null;
					// The server's item list is used when it has entries, otherwise local game
					// data; an ID found in neither opens no panel.
					if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamePayList != null && ServerStatusManager.Current.GamePayList.Count > 0) {
						gp2 = ServerStatusManager.Current.GamePayList.FirstOrDefault(gg => gg.ID == id);
					} else {
						gp2 = Session.GameData.GamePayList.FirstOrDefault(gg => gg.ID == id);
					}
					if (gp2 != null) {
						GamePayPanel = new GamePayPanel(gp2);
					}
				};
				btPayList.Add(bt);

			}
			btRefresh = new ButtonTexture(@"Share\Button", "Button", new Vector2(250, 434)) { ViewText = Season.PlatForm == PlatForm.iOS ? "恢复购买" : "刷新列表", ViewTextPos = new Vector2(5, 5), ViewTextColor1 = Color.Black };
			btRefresh.OnButtonPress += (sender, e) => {
				// Outside iOS every item button resets to loading and refresh stays disabled until
				// Update sees prices loaded or a server error; on iOS the press only calls
				// Restore.
				if (Season.PlatForm != PlatForm.iOS) {
					btPayList.ForEach(bt => {
						bt.ViewText = "加载中..";
						bt.Enable = false;
						bt.Visible = true;
					});
					btRefresh.Enable = false;
				}
				InAppPaymentBase.Current.Restore();
			};
			btBuy = new ButtonTexture(@"Share\Button", "Button", new Vector2(250, 434)) { ViewText = "购正式版", ViewTextPos = new Vector2(5, 5), ViewTextColor1 = Color.Black };
			btBuy.OnButtonPress += (sender, e) => {
				SeasonBase.Current.OpenMarket("");
			};
			// SetPosition must run after all buttons exist, since it moves btBuy, btRefresh, btPre
			// and btNext.
			base.LoadContent();
			this.SetPosition();
		}

		public override void HandleInput(object sender,float gameTime) {
			base.HandleInput(sender, gameTime);
		}


		/// <summary>
		/// The 960*640 and 1136*640 layouts move the bottom row down by 53 (640 - 587); any other
		/// unlisted resolution also shifts content down and moves the divider line.
		/// </summary>
		public override void SetPosition() {
			if (Session.Resolution == "800*480") {
				posBase = new Vector2(-20, 0);
				posExt = new Vector2(0, -10);
				review = new Vector2(28, 435);
			} else if (Session.Resolution == "960*640") {
				posBase = Vector2.Zero;
				posExt = Vector2.Zero;
				var rev = new Vector2(0, 640 - 587);
				review = new Vector2(28, 435) + rev;
			} else if (Session.Resolution == "1136*640") {
				posBase = Vector2.Zero;
				posExt = Vector2.Zero;
				var rev = new Vector2(0, 640 - 587);
				review = new Vector2(28, 435) + rev;
			} else {
				posBase = new Vector2(0, 80);
				posExt = new Vector2(0, 60);
				recLine = new Rectangle(65, 205, 778, 5);
				var rev = new Vector2(0, 640 - 587);
				review = new Vector2(28, 768 - 105) + rev;
			}
			base.SetPosition();
			// These positions are provisional; Update repositions both buttons each frame
			// depending on whether buy is visible.
			btBuy.Position= review + new Vector2(220, 0);
			btRefresh.Position = review + new Vector2(400, 0 );
			if (Session.Resolution == "800*480") {
				btPre.Position = new Vector2(510, 434);
				btNext.Position = new Vector2(620, 434);
			} else if (Session.Resolution == "960*640") {
				var rev = new Vector2(20, 640 - 587);
				btPre.Position = new Vector2(510, 434) + rev;
				btNext.Position = new Vector2(620, 434) + rev;
			} else if (Session.Resolution == "1136*640") {
				var rev = new Vector2(20, 640 - 587);
				btPre.Position = new Vector2(510, 434) + rev;
				btNext.Position = new Vector2(620, 434) + rev;
			} else {
				// For example, at an unlisted resolution the previous button sits at (510 + 60,
				// 434 + 285) = (570, 719).
				var rev = new Vector2(20 + 40, 768 - 483);
				btPre.Position = new Vector2(510, 434) + rev;
				btNext.Position = new Vector2(620, 434) + rev;
			}
		}

		public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
			// Only the first open panel, in this order, updates; the list, the buttons and
			// base.Update are skipped while any panel is open.
			if (UpdatePre(gameTime)) {
				return;
			}

			if (PopUpPanel != null) {
				PopUpPanel.Update(Vector2.Zero, gameTime);
				return;
			}
			if (moneyPanel != null) {
				moneyPanel.Update(Vector2.Zero, gameTime);
				return;
			}
			if (GamePayPanel != null) {
				GamePayPanel.Update(Vector2.Zero, gameTime);
				return;
			}
			if (SelectBannerPanel != null) {
				SelectBannerPanel.Update(Vector2.Zero, gameTime);
				return;
			}
			btPre.Update();
			btNext.Update();
			// Uses pageCount from the previous read of btPayListPaged; it is 0 before the first
			// read, so next stays disabled on the first frame.
			btPre.Enable = pageIndex > 1;
			btNext.Enable = pageIndex < pageCount;

			// Cleared when any button on the current page is shown as not owned; only the current
			// page is checked.
			var allBuyed = true;

			btPayListPaged.ForEach(bt => {
				if (SeasonBase.Current.PayMode == PayMode.Pay) {
					bt.ViewText = "了解详情";
					bt.Enable = true;
				} else if (InAppPaymentBase.pricesLoaded) {
					bt.ViewText = "了解详情";
					bt.Enable = true;
					// A blank price from the store marks the item invalid and disables it.
					if (!String.IsNullOrEmpty(InAppPaymentBase.Current.GetPrice(bt.ID))) {
						bt.Enable = true;
					} else {
						bt.ViewText = "无效项目";
						bt.Enable = false;
					}
				} else {
					// Before prices load, a non-empty store message shows the invalid label
					// instead of the loading one.
					bt.ViewText = String.IsNullOrEmpty(InAppPaymentBase.message) ? "加载中.." : "无效项目";
					bt.Enable = false;
				}

				// Outside a trial every item button is hidden, which Draw shows as unlocked. In a
				// trial a button is hidden when the user's product string contains its ID,
				// compared case-insensitively as a substring; with no user, visibility keeps its
				// previous value.
				if (!SeasonBase.Current.IsTrialCheck().Value) {
					bt.Visible = false;
				} else {
					if (Session.GameUser != null) {
						if (Session.GameUser.Products == null || Session.GameUser.Products.Length == 0) {
							bt.Visible = true;
							allBuyed = false;
						} else {
							if ((Session.GameUser.Products.NullToString()).ToLower().Contains(bt.ID.ToLower())) {
								bt.Visible = false;
							} else {
								bt.Visible = true;
								allBuyed = false;
							}
						}
					}
				}
				bt.Update(posBase);
			});



			// Refresh becomes usable once prices load or the server reported an error, so the
			// player can retry.
			if (InAppPaymentBase.pricesLoaded || !String.IsNullOrEmpty(Session.LoadRequestServerError)) {
				btRefresh.ViewText = Season.PlatForm == PlatForm.iOS ? "恢复购买" : "刷新列表";
				btRefresh.Enable = true;
			} else {
				btRefresh.ViewText = "加载中..";
				btRefresh.Enable = false;
			}
			if (SeasonBase.Current.PayMode == PayMode.Pay) {
				btBuy.Visible = true;
				btRefresh.Visible = false;
			} else {
				btBuy.Visible = false;
				btRefresh.Visible = true;
			}
			// This assignment sets the buy button's final visibility: WinRT or WP, a non-empty
			// channel, an unowned item on this page, and an active trial.
			btBuy.Visible = (Season.PlatForm == PlatForm.WinRT || Season.PlatForm == PlatForm.WP) && SeasonBase.Current.Channel != "" && !allBuyed && SeasonBase.Current.IsTrialCheck().Value;
			if (btBuy.Visible) {
				btBuy.Position = review + new Vector2(220, 0);
				btRefresh.Position = review + new Vector2(400, 0);
			} else {
				btRefresh.Position = review + new Vector2(250, 0);
			}

			btBuy.Update();
			btRefresh.Update();

			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void Draw() {
			base.Draw();
			CacheManager.DrawString(LightAncient, mes, new Vector2(32, 108) + posExt + new Vector2(-15,0), SeasonColor.DarkRed, false, false);
			btPre.Draw();
			btNext.Draw();
			// Reading btPayListPaged here recomputes the layout and pageCount again; the icon and
			// title come from local game data, drawn 243 px left of the button.
			btPayListPaged.ForEach(bt => {
				var g = Session.GameData.GamePayList.FirstOrDefault(gp => gp.ID == bt.ID);
				if (g != null) {
					CacheManager.Draw(@"MainMenu\" + g.Category, g.Category, bt.Position + posBase + new Vector2(-243, -6), Color.White * tranAlpha);
					CacheManager.DrawString(LightAncient, g.Title, bt.Position + posBase + new Vector2(40, 7) + new Vector2(-243, -6), Color.Black,false, false);

				}
				if (bt.Visible) {
					bt.Draw(posBase);
					// The label offset is set after drawing, so it takes effect next frame; the
					// three fixed labels get the wider indent of 16.
					if (bt.ViewText == "了解详情" || bt.ViewText == "无效项目" || bt.ViewText == "加载中..") {
						bt.ViewTextPos = new Vector2(16, 3);
					} else {
						bt.ViewTextPos = new Vector2(3, 3);
					}
					
				} else {
					var text = "已开启";
					CacheManager.DrawString(LightAncient, text, bt.Position + posBase + new Vector2(6, 4), SeasonColor.DarkRed, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
				}
			});
			btRefresh.Draw();
			btBuy.Draw();
			if (SeasonBase.Current.PayMode == PayMode.Silver || SeasonBase.Current.PayMode == PayMode.StoreSilver) {
				if (!String.IsNullOrEmpty(Session.LoadRequestServerError)) {
					CacheManager.DrawString(LightAncient, "加载出错……", btRefresh.Position + new Vector2(145, 7), Color.White, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 1);
				}
			}

			// Panels draw after the list so they cover it, before DrawAfter.
			if (GamePayPanel != null) {
				GamePayPanel.Draw();
			}
			if (moneyPanel != null) {
				moneyPanel.Draw();
			}
			if (SelectBannerPanel != null) {
				SelectBannerPanel.Draw();
			}
			DrawAfter();
		}
		public MoneyBannerPanel moneyPanel;
		/// <summary>
		/// Static, so an open payment panel is shared by every instance of this screen.
		/// </summary>
		public static GamePayPanel GamePayPanel;
		public static SelectBannerPanel SelectBannerPanel;





	}
}
