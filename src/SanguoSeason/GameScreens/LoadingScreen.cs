/*
 * Loading screen that shows the next story card's image, title and blurb while two loading
 * handlers, LoadScreenEvent1 and then LoadScreenEvent2, run on background SeasonTasks. LoadContent
 * picks the card, starts the first handler and lays out the page. Update starts the second handler
 * once the first completes, and once both are done and MinTime has passed it closes the screen.
 * The completion flags cross threads, so they are read and written under a lock. In AutoClose mode
 * the close is immediate; otherwise the image fades and the top and bottom bars slide off before
 * ExitScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ControlPanels;
using System;
using System.Linq;
using SanguoSeason.Tools;
using SanguoSeason.GameObjects.GameData;

namespace SanguoSeason.GameScreens
{
	internal class LoadingScreen : GameScreen
	{
		/// <summary>
		/// Guards the completion flags, which background tasks set while Update reads them.
		/// </summary>
		private object lockEvent = new object();

		private string loadingTitle = "剧本加载中";

		private string loadingView = "Share\\Loading";

		private string loadingDesc = "";

		private Rectangle recTop = new Rectangle(0, 0, 800, 88);

		private Rectangle recBottom = new Rectangle(0, 422, 800, 56);

		public Color ViewColor = Color.White;

		public LoadingMode LoadingMode;

		private Vector2 posDesc = new Vector2(200f, 435f);

		private Vector2 posWhiteBoard = new Vector2(0f, 94f);

		private Vector2 posSeasonTitle = new Vector2(280f, 22f);

		private Vector2 vecTop = Vector2.Zero;

		private Vector2 vecBottom = new Vector2(0f, 422f);

		private bool IsEvent1Start;

		private bool isEvent1Complete;

		private bool IsEvent2Start;

		private bool isEvent2Complete;

		private Vector2 whiteScale;

		private Rectangle? whiteRect;

		/// <summary>
		/// Minimum EntryTime, in seconds, before the closing sequence may begin.
		/// </summary>
		public float MinTime = 4f;

		private string[] messages;

		private bool TimeUp;

		/// <summary>
		/// First LoadingScreen on the manager's screen list, or null when none is open.
		/// </summary>
		public static LoadingScreen Current
		{
			get
			{
				return CoreGame.Current.ScreenManager.Screens.FirstOrDefault((GameScreen sc) => sc is LoadingScreen) as LoadingScreen;
			}
		}

		public bool IsEvent1Complete
		{
			get
			{
				object obj = this.lockEvent;
				bool result;
				lock (obj)
				{
					result = this.isEvent1Complete;
				}
				return result;
			}
			set
			{
				object obj = this.lockEvent;
				lock (obj)
				{
					this.isEvent1Complete = value;
				}
			}
		}

		public bool IsEvent2Complete
		{
			get
			{
				object obj = this.lockEvent;
				bool result;
				lock (obj)
				{
					result = this.isEvent2Complete;
				}
				return result;
			}
			set
			{
				object obj = this.lockEvent;
				lock (obj)
				{
					this.isEvent2Complete = value;
				}
			}
		}

		public event EventHandler LoadScreenEvent1;

		public event EventHandler LoadScreenEvent2;

		public LoadingScreen()
		{
			SanguoSeason.GamePanels.AdPanel.ViewYouAdReady();
			// This empty handler keeps LoadScreenEvent1 non-null when LoadContent runs, so the
			// first event is run on a task rather than marked complete directly.
			this.LoadScreenEvent1 += delegate(object sender, EventArgs e)
			{
			};
			this.AfterExiting += delegate(object sender, EventArgs e)
			{
			};
		}

		public override void LoadContent()
		{
			base.LoadContent();
			CacheManager.Clear(CacheType.Scene);
			bool flag = ControlPanel.Current != null && ControlPanel.Current.nowTravel != null;
			if (flag)
			{
				ControlPanel.Current.ControlType = ControlType.Common;
			}
			// Cards are shown in rotation: the card at the saved index is used, and the index
			// advances, wraps to 0 past the end and is saved. With 5 cards, index 4 shows card 4
			// and stores 0.
			StoryCard storyCard = Session.GameData.StoryCardList[Setting.Current.StoryIndex];
			Setting.Current.StoryIndex++;
			bool flag2 = Setting.Current.StoryIndex >= Session.GameData.StoryCardList.Count;
			if (flag2)
			{
				Setting.Current.StoryIndex = 0;
			}
			Setting.Save();
			this.loadingTitle = storyCard.Title;
			this.loadingDesc = storyCard.Little;
			this.loadingView = "Avatars\\Story\\" + storyCard.Name + ".jpg";
			bool flag3 = this.LoadScreenEvent1 == null;
			if (flag3)
			{
				this.IsEvent1Complete = true;
				this.EntryTime = 0f;
				Season.Sleep(200);
			}
			// Event 1 runs once on a SeasonTask and is cleared afterwards; in FlyAway mode
			// EntryTime resets so MinTime counts from the end of the load.
			bool flag4 = this.LoadScreenEvent1 != null && !this.IsEvent1Start;
			if (flag4)
			{
				this.IsEvent1Start = true;
				new SeasonTask(delegate
				{
					this.LoadScreenEvent1(null, null);
					this.LoadScreenEvent1 = null;
					this.IsEvent1Complete = true;
					bool flag5 = this.LoadingMode == LoadingMode.FlyAway;
					if (flag5)
					{
						this.EntryTime = 0f;
					}
					Season.Sleep(200);
				}).Start();
			}
			this.SetPosition();
		}

		public override void SetPosition()
		{
			// The three named resolutions use the 800 by 480 art, with the bottom bar moved down
			// 53 pixels on the 640-high ones (422 + 53 = 475). Any other resolution gets the
			// larger layout and the longer tip list.
			bool flag = Session.Resolution == "800*480" || Session.Resolution == "960*640" || Session.Resolution == "1136*640";
			if (flag)
			{
				bool flag2 = Session.Resolution == "800*480";
				if (flag2)
				{
					this.vecBottom = new Vector2(0f, 422f);
					this.posDesc = new Vector2(228f, 440f);
					this.whiteScale = new Vector2(1.509434f, 1.2377359f);
					this.posSeasonTitle = new Vector2(280f, 22f);
				}
				else
				{
					bool flag3 = Session.Resolution == "960*640";
					if (flag3)
					{
						Vector2 vector = new Vector2(0f, 53f);
						this.vecBottom = new Vector2(0f, 422f) + vector;
						this.posDesc = new Vector2(228f, 490f);
						this.whiteScale = new Vector2(1.8113208f, 1.7283019f);
						this.posSeasonTitle = new Vector2(280f, 22f);
					}
					else
					{
						bool flag4 = Session.Resolution == "1136*640";
						if (flag4)
						{
							Vector2 vector2 = new Vector2(0f, 53f);
							this.vecBottom = new Vector2(0f, 422f) + vector2;
							this.posDesc = new Vector2(278f, 490f);
							this.whiteScale = new Vector2(1.7867358f, 1.4378264f);
							this.posSeasonTitle = new Vector2(330f, 22f);
						}
						else
						{
							Vector2 vector3 = new Vector2(0f, 53f);
							this.vecBottom = new Vector2(0f, 422f) + vector3;
							this.posDesc = new Vector2(228f, 490f);
							this.whiteScale = new Vector2(1.9320755f, 2.1660378f);
							this.posSeasonTitle = new Vector2(280f, 22f);
						}
					}
				}
				this.posWhiteBoard = new Vector2(0f, 94f);
				this.messages = new string[]
				{
					"右上角地图，显示主公当前所在城池",
					"各地寺庙中，有三国时代历史典故",
					"战役模式中，城池越多招募武将越容易",
					"英雄模式中，招募武将看剧情发展设定",
					"城门口可募兵，但花费金钱影响治安",
					"都城宫殿可设官阶，提升武将带兵数",
					"天下乃人人之天下，非一家一姓之天下",
					"邦有道，近悦往来；邦无道，分崩离析",
					"帝王不仁人人可诛，衣冠不变华夏永存",
					"兴，百姓苦，亡，百姓苦！",
					"观乎天文以察时变，观乎人文以化成天下"
				};
			}
			else
			{
				this.vecBottom = new Vector2(0f, 694f);
				this.whiteScale = new Vector2(1.9320755f, 2.1660378f);
				this.posDesc = new Vector2(328f, 720f);
				this.posSeasonTitle = new Vector2(400f, 32f);
				this.posWhiteBoard = new Vector2(0f, 120f);
				this.messages = new string[]
				{
					"右上角显示主公当前所在城池，点击入城可进入",
					"在各地的寺庙中，可览三国时代历史的人文典故",
					"战役模式中，占领城池越多，招募武将成功率越高",
					"英雄模式中，招募武将有赖于剧情发展设定",
					"城门口可以募兵，需要花费金钱且影响治安",
					"在都城宫殿，可以设定官阶，提升武将带兵数",
					"天下乃人人之天下，非一家一姓之天下",
					"邦有道，近悦往来；邦无道，分崩离析",
					"帝王不仁，人人可诛之。衣冠不变，则华夏永存",
					"兴，百姓苦，亡，百姓苦！",
					"观乎天文以察时变，观乎人文以化成天下",
					"烟波浩渺，水云淡淡，山河大海共寂寥。"
				};
			}
			// Only X is replaced, by a centered position computed from the description text; Y
			// keeps its per-resolution value.
			this.posDesc.X = SeasonTools.ComputerChineseCenterPos(this.loadingDesc, false, 1f, true, true).X;
			base.SetPosition();
		}

		public override void Update(float gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// UpdatePre returns false, so this branch runs; base.Update advances EntryTime, which
			// drives both MinTime and the closing timeline.
			bool flag = this.UpdatePre(gameTime);
			if (!flag)
			{
				base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
				bool isEvent1Complete = this.IsEvent1Complete;
				if (isEvent1Complete)
				{
					// Event 2 waits until event 1 has completed; with no handlers it counts as
					// complete at once.
					bool flag2 = this.LoadScreenEvent2 == null;
					if (flag2)
					{
						this.IsEvent2Complete = true;
					}
					bool flag3 = this.LoadScreenEvent2 != null && !this.IsEvent2Start;
					if (flag3)
					{
						this.IsEvent2Start = true;
						new SeasonTask(delegate
						{
							this.LoadScreenEvent2(null, null);
							this.LoadScreenEvent2 = null;
							this.IsEvent2Complete = true;
						}).Start();
					}
				}
				// When both loads are done and MinTime has passed, TimeUp latches and EntryTime
				// restarts at 0, so the closing timeline below starts from zero.
				bool flag4 = this.IsEvent1Complete && this.IsEvent2Complete && !this.TimeUp && (double)this.EntryTime >= (double)this.MinTime;
				if (flag4)
				{
					this.TimeUp = true;
					this.EntryTime = 0f;
					bool flag5 = this.LoadingMode == LoadingMode.FlyAway;
					if (flag5)
					{
						this.IsPopup = true;
					}
				}
				bool timeUp = this.TimeUp;
				if (timeUp)
				{
					// AutoClose exits right away. Other modes play a two-second close: the image
					// fades over the first second, then the bars slide off, and ExitScreen follows
					// at 2 seconds.
					bool flag6 = this.LoadingMode == LoadingMode.AutoClose;
					if (flag6)
					{
						this.ExitScreen();
					}
					else
					{
						bool flag7 = (double)this.EntryTime >= 2.0;
						if (flag7)
						{
							this.ExitScreen();
						}
						else
						{
							bool flag8 = (double)this.EntryTime <= 1.0;
							if (flag8)
							{
								// At EntryTime 0.25 the image draws at 0.75 opacity.
								this.ViewColor = Color.White * (1f - this.EntryTime / 1f);
							}
							else
							{
								this.ViewColor = Color.White * 0f;
								// During the second second the top bar rises by its 88-pixel
								// height and the bottom bar drops by its 56. At EntryTime 1.5 on
								// 800 by 480, the top bar is at -44, the title at -22 and the
								// bottom bar at 450.
								this.vecTop.Y = -this.recTop.Height * ((this.EntryTime - 1f) / 1f);
								this.posSeasonTitle.Y = this.vecTop.Y + 22f;
								bool flag9 = Session.Resolution == "800*480";
								if (flag9)
								{
									this.vecBottom.Y = 422f + (float)this.recBottom.Height * ((this.EntryTime - 1f) / 1f);
								}
								else
								{
									bool flag10 = Session.Resolution == "960*640";
									if (flag10)
									{
										Vector2 vector = new Vector2(0f, 53f);
										this.vecBottom.Y = 422f + vector.Y + (float)this.recBottom.Height * ((this.EntryTime - 1f) / 1f);
									}
									else
									{
										bool flag11 = Session.Resolution == "1136*640";
										if (flag11)
										{
											Vector2 vector2 = new Vector2(0f, 53f);
											this.vecBottom.Y = 422f + vector2.Y + (float)this.recBottom.Height * ((this.EntryTime - 1f) / 1f);
										}
										else
										{
											this.vecBottom.Y = 694f + (float)this.recBottom.Height * ((this.EntryTime - 1f) / 1f);
										}
									}
								}
								// The description rides with the bottom bar, 13 pixels below its
								// top edge.
								this.posDesc.Y = this.vecBottom.Y + 13f;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Layers back to front: top bar, then the story image, or for one product setting a white
		/// board with fixed art. Then come the bottom bar, the title and the description, and last
		/// the base fade overlay.
		/// </summary>
		public override void Draw()
		{
			base.DrawPre();
			CacheManager.Draw("Share\\Top", this.vecTop, null, Color.White, SpriteEffects.None, InputManager.ScaleDraw);
			bool flag = SeasonBase.Product == "CreatorsSeason";
			if (flag)
			{
				CacheManager.Draw("Share\\WhiteBoard", this.posWhiteBoard, null, this.ViewColor, SpriteEffects.None, this.whiteScale);
				CacheManager.Draw("Creators\\Creators1", new Vector2(50f, 120f), null, this.ViewColor, SpriteEffects.None, Vector2.One);
			}
			else
			{
				CacheManager.DrawAvatar(this.loadingView, this.posWhiteBoard, this.ViewColor, this.whiteScale, this.whiteRect, false);
			}
			CacheManager.Draw("Share\\Bottom", this.vecBottom, null, Color.White, SpriteEffects.None, InputManager.ScaleDraw);
			CacheManager.DrawString(this.LightAncientL, this.loadingTitle, this.posSeasonTitle, Color.White, false, false);
			CacheManager.DrawString(this.LightAncient, this.loadingDesc, this.posDesc, SeasonBase.Product == "CreatorsSeason" ? Color.Black : Color.White, false, false);
			base.Draw();
		}
	}
}
