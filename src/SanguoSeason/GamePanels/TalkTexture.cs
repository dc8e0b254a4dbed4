/*
 * A speech bubble that steps through lines of text, showing the speaker's avatar, an owner badge
 * and name, and three animated status icons for provender, money and soldiers. The three
 * constructors bind it to a general, a travelling army or a city. Each fills Speakers with one
 * entry per text, rates the statuses and calls LoadStatus, which shows the matching icons and then
 * calls SetPosition. Update animates the icons and, when a time is set, calls MoveNext after each
 * interval. At the end, MoveNext fires OnElapsedTimeOut once and then either removes the bubble
 * from MainGameScreen's TalkTextureList or asks BattleFieldScreen for the next talk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;

namespace SanguoSeason.GamePanels
{
    public class TalkTexture : Panel
    {
        public Vector2 Position { get; set; }
        public TalkMode TalkMode;
        /// <summary>
        /// Chooses the flip of the banner and the side on which the avatar, name and status icons
        /// are drawn.
        /// </summary>
        public bool IsLeft;
        public string[] Speakers;
        public string[] Texts;
	    /// <summary>
	    /// Indexes both Texts and Speakers; it reaches Texts.Length once every line has been shown.
	    /// </summary>
	    public int textIndex;
	    /// <summary>
	    /// Six banners in the order of the status list: index pairs 0/1, 2/3 and 4/5 are the
	    /// low/high icons for provender, money and soldiers.
	    /// </summary>
	    public List<AnimatedTexture> StatusBanners;
		
        StatusType moneyStatus;
	    StatusType provenderStatus;
	    StatusType soldierStatus;
		string displayOwner;
		GeneralCharacter gen;
        Texture2D talkBanner;
        public Travel Travel;
        public CityData CityData;
        /// <summary>
        /// Interval between automatic line advances; 0 turns automatic advancing off.
        /// </summary>
        float Time;
        public float elapsedTime;

        public event EventHandler OnElapsedTimeOut;

        /// <summary>
        /// The order of this list fixes the banner index that LoadStatus and SetPosition rely on.
        /// </summary>
        List<string> status = "ProvenderLow、ProvenderHigh、MoenyLow、MoneyHigh、MoraleLow、MoraleHigh".Split(new string[] { "、" }, StringSplitOptions.None).ToList();

        public TalkTexture(string[] texts)
        {
			this.StatusBanners = new List<AnimatedTexture>();
            Texts = texts;

			status.ForEach(
			    st =>
			    {
				    // Every banner starts hidden and paused; LoadStatus decides which ones show.
				    this.StatusBanners.Add(new AnimatedTexture("MainGame\\TravelStatus", st, null, true, 5) { Visible = false, Paused = true });
			    });
		}
        public TalkTexture(TalkMode talkMode, GeneralCharacter generalCharacter, string[] texts, float time = 0)
            : this(texts)
        {
            this.TalkMode = talkMode;
            Time = time;

			if (generalCharacter != null)
			{
				gen = generalCharacter;
				// Every line is attributed to the general, one entry per text.
				Speakers = texts.Select(te => gen.generalData.Name).ToArray();
				displayOwner = gen.generalData.DisplayOwner;
			}
			else
			{
				Speakers = texts.Select(te => "Civilian").ToArray();
			}
			this.LoadStatus();
		}
        public TalkTexture(Travel travel, string[] speakers, string[] texts, float time)
            : this(texts)
        {
            Travel = travel;
            Time = time;
            if (speakers == null)
            {
                Speakers = texts.Select(te => travel.Captain).ToArray();
            }
            else
            {
                Speakers = speakers;
            }
			// Worked example with 1000 soldiers: provender of 1500 or more is Good (1500 / 1.5 =
			// 1000), 500 up to 1499 is Common, and below 500 is Bad. Money is rated the same way.
			if (travel.Provender / 1.5 >= travel.AllSoldierNumber)
			{
				provenderStatus = StatusType.Good;
			}
			else if (travel.Provender >= travel.AllSoldierNumber / 2)
			{
				provenderStatus = StatusType.Common;
			}
			else
			{
				provenderStatus = StatusType.Bad;
			}

			if (travel.Money / 1.5 >= travel.AllSoldierNumber)
			{
				moneyStatus = StatusType.Good;
			}
			else if (travel.Money >= travel.AllSoldierNumber / 2)
			{
				moneyStatus = StatusType.Common;
			}
			else
			{
				moneyStatus = StatusType.Bad;
			}
			soldierStatus = travel.SoldierStatus;
			displayOwner = travel.DisplayOwner;
	        this.LoadStatus();
        }
        public TalkTexture(CityData cityData, string[] speakers, string[] texts, float time)
            : this(texts)
        {
            CityData = cityData;
            Time = time;
            // A city bubble gets a random side, Left1 or Right2, with equal odds.
            if (Session.random.Next(0, 2) == 0)
            {
                TalkMode = TalkMode.Left1;
                IsLeft = true;
            }
            else
            {
                TalkMode = TalkMode.Right2;
                IsLeft = false;
            }
            if (speakers == null)
            {
                if (cityData != null && !string.IsNullOrEmpty(cityData.Satrap))
                {
                    Speakers = texts.Select(te => cityData.Satrap).ToArray();
                }
                else
                {
                    Speakers = texts.Select(te => "Civilian").ToArray();
                }
            }
            else
            {
                Speakers = speakers;
            }
			if (cityData.Provender / 1.5 >= cityData.AllSoldier)
			{
				provenderStatus = StatusType.Good;
			}
			else if (cityData.Provender >= cityData.AllSoldier / 2)
			{
				provenderStatus = StatusType.Common;
			}
			else
			{
				provenderStatus = StatusType.Bad;
			}

			if (cityData.Money / 1.5 >= cityData.AllSoldier)
			{
				moneyStatus = StatusType.Good;
			}
			else if (cityData.Money >= cityData.AllSoldier / 2)
			{
				moneyStatus = StatusType.Common;
			}
			else
			{
				moneyStatus = StatusType.Bad;
			}
			soldierStatus = cityData.SoldierStatus;
			// An empty owner falls back to "Han Dynasty", which Draw uses as the badge key.
			displayOwner = string.IsNullOrEmpty(cityData.DisplayOwner) ? "Han Dynasty" : cityData.DisplayOwner;
			this.LoadStatus();
		}

		/// <summary>
		/// For each pair, Good shows the high icon animating, Bad shows the low icon animating, and
		/// Common shows the high icon paused. After construction exactly one icon of each pair is
		/// visible.
		/// </summary>
		private void LoadStatus()
	    {
		    if (provenderStatus == StatusType.Good)
		    {
			    this.StatusBanners[1].Visible = true;
				this.StatusBanners[1].Paused = false;
		    }
		    else if (provenderStatus == StatusType.Bad)
		    {
			    this.StatusBanners[0].Visible = true;
				this.StatusBanners[0].Paused = false;
			}
		    else
		    {
			    this.StatusBanners[1].Visible = true;
		    }

		    if (moneyStatus == StatusType.Good)
		    {
			    this.StatusBanners[3].Visible = true;
			    this.StatusBanners[3].Paused = false;
		    }
		    else if (moneyStatus == StatusType.Bad)
		    {
			    this.StatusBanners[2].Visible = true;
			    this.StatusBanners[2].Paused = false;
		    }
		    else
		    {
			    this.StatusBanners[3].Visible = true;
		    }

		    if (soldierStatus == StatusType.Good)
		    {
			    this.StatusBanners[5].Visible = true;
			    this.StatusBanners[5].Paused = false;
		    }
		    else if (soldierStatus == StatusType.Bad)
		    {
			    this.StatusBanners[4].Visible = true;
			    this.StatusBanners[4].Paused = false;
		    }
		    else
		    {
			    this.StatusBanners[5].Visible = true;
		    }

		    this.SetPosition();
	    }

	    public void SetPosition()
        {
            #region //设置显示的位置

            //1.	处于城市的位置时候，在城市男士内部显示 【人的脸】
            //2.	两座城市之间，人物在城市的旁边【当前Screen就需要绑定】
            //3.	也在将领的接口中显示【将领在背景图上堆叠显示】没有绑定的动画
            //4.	信息的状态会随着时间自动消失

            if (Travel != null)
            {
                // Left-facing armies get an unflipped bubble near the unit. Every other direction
                // shifts it 193 pixels further left and flips it. Both subtract the map's
                // screenPos to convert to screen coordinates.
                if (Travel.Direction == Direction.Left || Travel.Direction == Direction.LeftUp ||
                    Travel.Direction == Direction.LeftDown)
                {
                    TalkMode = TalkMode.Left1;
                    Position = Travel.nowPos + new Vector2(-25, -77) - MainGameScreen.Current.screenPos;
                    IsLeft = true;
                }
                else
                {
                    TalkMode = TalkMode.Right2;
                    Position = Travel.nowPos + new Vector2(-218, -77) - MainGameScreen.Current.screenPos;
                    IsLeft = false;
                }
            }
            else if (CityData != null)
            {
                // Uses the side picked at random in the city constructor.
                Position = CityData.City.Position - MainGameScreen.Current.screenPos +
                           (TalkMode == TalkMode.Left1 ? new Vector2(-22, -76) : new Vector2(-215, -76));
            }
			else if (gen != null)
			{
				// Left1 and Right1 share the right-hand offset (35, -30); Left2 and every other
				// mode use (-156, -30). Only the Left modes draw unflipped.
				if (TalkMode == TalkMode.Left1)
				{
					Position = gen.Position + new Vector2(35, -30);
					IsLeft = true;
				}
				else if (TalkMode == TalkMode.Left2)
				{
					Position = gen.Position + new Vector2(-156, -30);
					IsLeft = true;
				}
				else if (TalkMode == TalkMode.Right1)
				{
					Position = gen.Position + new Vector2(35, -30);
					IsLeft = false;
				}
				else
				{
                    Position = gen.Position + new Vector2(-156, -30);
                    IsLeft = false;
				}
			}

            // The status bar sits at the bubble's far end (x + 156) for left bubbles and at x + 0
            // otherwise. The icons are 27 pixels apart, and the soldier icon is 2 pixels lower.
            Vector2 barV = Position + new Vector2(IsLeft ? 156 : 0, -2);
	        StatusBanners[0].Position = StatusBanners[1].Position = barV;
			StatusBanners[2].Position = StatusBanners[3].Position = barV + new Vector2(27, 0);
	        StatusBanners[4].Position = StatusBanners[5].Position = barV + new Vector2(54, 2);
            #endregion
        }

        public void Update(float elapsed)
        {
	        this.StatusBanners.ForEach(
		        st =>
		        {
			        st.UpdateFrame(elapsed);
		        });

            // When Time is 0, lines advance only through external MoveNext calls.
            if (Time != 0)
            {
                elapsedTime += elapsed;
                if (elapsedTime >= Time)
                {
                    
                    MoveNext();
                    elapsedTime = 0;
                }
            }
        }
        /// <summary>
        /// Example with two texts: the first call moves textIndex to 1, and the second moves it to
        /// 2, which ends the talk. Later calls keep it at 2 and repeat the removal or NextTalk
        /// step. The event fires only once because it is cleared after invoking.
        /// </summary>
        public void MoveNext()
        {
            if (Texts != null && textIndex < Texts.Length)
            {
                textIndex++;
            }
            elapsedTime = 0;
            if (Texts == null || textIndex == Texts.Length)
            {
                if (OnElapsedTimeOut != null)
                {
                    OnElapsedTimeOut(null, null);
                    OnElapsedTimeOut = null;
                }
                if (Travel != null || CityData != null)
                {
                    if (MainGameScreen.Current != null && MainGameScreen.Current.TalkTextureList != null)
                    {
                        // The removal check and the Remove happen while the list object is locked.
                        lock (MainGameScreen.Current.TalkTextureList)
                        {
                            if (MainGameScreen.Current.TalkTextureList.Contains(this))
                            {
                                MainGameScreen.Current.TalkTextureList.Remove(this);
                            }
                        }
                    }
                }
                else
                {
                    //战争界面moveNext到final结束
                    if (BattleFieldScreen.Current != null)
                    {
                        BattleFieldScreen.Current.NextTalk();
                    }
                }
            }
        }

        /// <summary>
        /// Reads Speakers and Texts at textIndex, so it expects textIndex to be below Texts.Length.
        /// </summary>
        public override void Draw()
        {
            if (Visible)
            {
                #region //背景框
                CacheManager.Draw("Share\\TalkBanner", Position, null, Color.White * 0.7f,
                    IsLeft
                        ? SpriteEffects.None
                        : SpriteEffects.FlipHorizontally, 1);
                #endregion

                #region //头像
                // A null speaker falls back to "Civilian" for the avatar lookup; the avatar is
                // drawn at the left end for left bubbles and the right end otherwise.
                CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(CommonTools.NullToString(Speakers[textIndex], "Civilian"), Session.Singleton.GameDataExpand),
                    Position + (IsLeft ? new Vector2(5, 5) : new Vector2(194, 5)) + new Vector2(-3, -3), 1, 0.55F);
                #endregion

                #region //帮派和名字

                // The badge and speaker name are drawn only when an owner is set. A general-less
                // battle bubble never sets one, so it shows neither.
                if (!string.IsNullOrEmpty(displayOwner))
                {
                    CacheManager.Draw("Share\\HeroGrid-Big", displayOwner,
                        Position + (IsLeft ? new Vector2(50, 8) : new Vector2(172, 8)), Color.White);

                    CacheManager.DrawString(CoreGame.Current.LightAncient, GeneralManager.ConvertGeneralName(CommonTools.NullToString(Speakers[textIndex], "Civilian")),
                        Position + (IsLeft ? new Vector2(74, 5) : new Vector2(84, 5)),
                        Color.Black, false, false);
                }
                #endregion

                #region //状态
				this.StatusBanners.ForEach(
					st =>
					{
						st.DrawFrame();
					});
                #endregion

                #region //文字
				CacheManager.DrawString(CoreGame.Current.LightAncient, Texts[textIndex],
					Position + (IsLeft ? new Vector2(46, 32) : new Vector2(1, 32)), SeasonColor.ShadowBlack, false,
					false);
				#endregion
			}
        }

    }
}
