/*
 * Builds the side panel that describes either a city or a marching army. The constructor turns the
 * relevant generals into one button each, and Update and Draw work only on the page of five that
 * the base class's pageid selects. Draw also paints the city or army statistics and a remark line
 * above those buttons. Pressing a general's button opens a GeneralPanel on the city view screen
 * when one is current, otherwise on the main game screen, and hooks its exit so that screen's
 * content view returns to none.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GamePanels.ContentPanels;
using SanguoSeason.Tools;
using SeasonContracts;
using System.Collections.Generic;

namespace SanguoSeason.GamePanels.ControlPanels
{
	public class ControlPanelInfo : ControlPanelBase
	{
		/// <summary>
		/// Draw shows army data whenever viewTravel is set and falls back to viewCity otherwise.
		/// </summary>
		CityData viewCity;

		Travel viewTravel;

		public List<ButtonTexture> btGenerals;

		/// <summary>
		/// Asks GetPageList for page pageid of btGenerals at five buttons per page, writing back
		/// count and page through out parameters; it is evaluated afresh on every Update and Draw.
		/// </summary>
		private List<ButtonTexture> btGeneralsPaged
		{
			get
			{
				return btGenerals.GetPageList(pageid.ToString(), 5, out count, out page);
			}
		}

		public ControlPanelInfo(CityData city, Travel travel) : base(true)
		{
			viewCity = city;
			viewTravel = travel;
			btGenerals = new List<ButtonTexture>();


			// With neither a city nor an army, btGenerals stays empty and no buttons exist.
			if (viewCity != null || viewTravel != null)
			{

				// When both are given, the owner and satrap come from the city while the general
				// list below comes from the army; for an army alone, the captain takes the
				// satrap's place in the sort.
				var satrap = viewCity != null ? viewCity.Owner : viewTravel.Owner;
				var master = viewCity != null ? viewCity.Satrap : viewTravel.Captain;

				var genDatas = (viewTravel != null ? viewTravel.GeneralDataList : viewCity.GeneralDataList).NullToEmptyList();
				genDatas = genDatas.SortGeneralDatas(satrap, master);
				if (genDatas != null && genDatas.Count > 0)
				{
					
					for (int i = 0; i < genDatas.Count; i++)
					{
						var gd = genDatas[i];
						// The y position cycles every five buttons, matching the page size: index
						// 7 gives 185 + 47 * 2 = 279, the same row as index 2, so each page fills
						// the same five rows.
						var btGeneral = new ButtonTexture("MainGame\\GeneralSelect", "GeneralSelect",
							new Vector2(5, 185 + 47 * (i % 5)));
						// The ID holds the general's name, which the press handler and the avatar
						// lookup in Draw both use, while Sender keeps the GeneralData for the
						// Emperor check in Draw.
						btGeneral.ID = gd.Name;
						btGeneral.ViewText = gd.ViewName;
						btGeneral.ViewTextPos = new Vector2(85, 12);

						btGeneral.Sender = gd;
						btGeneral.OnButtonPress += (sender, e) =>
						{
							var bt = (ButtonTexture)sender;
							if (bt != null)
							{
								// The general is looked up again by name instead of being taken
								// from Sender, so the panel shows GeneralManager's current record.
								var gp = new GeneralPanel(GeneralManager.GetGeneralData(bt.ID));
								if (CityViewScreen.Current != null)
								{
									// Only the city view clears its army panel; both branches
									// clear the treasure panel before installing the general
									// panel.
									CityViewScreen.Current.armyPanel = null;
									CityViewScreen.Current.MainContentView = MainContentView.OneGeneral;
									// The exit hook resets the same screen's content view that was
									// switched to OneGeneral just above.
									gp.OnExit += (sender0, e0) =>
									{
										CityViewScreen.Current.MainContentView = MainContentView.None;
									};
									// Replacing a general panel that is already open sets the new
									// one's tranTime to 0.5; a first opening keeps the panel's own
									// value.
									if(CityViewScreen.Current.generalPanel != null)
									{
										gp.tranTime = 0.5f;
									}
									CityViewScreen.Current.treasurePanel = null;
									CityViewScreen.Current.generalPanel = gp;
								}
								else
								{
									MainGameScreen.Current.MainContentView = MainContentView.OneGeneral;
									gp.OnExit += (sender0, e0) =>
									{
										MainGameScreen.Current.MainContentView = MainContentView.None;
									};
									if(MainGameScreen.Current.generalPanel != null)
									{
										gp.tranTime = 0.5f;
									}
									MainGameScreen.Current.treasurePanel = null;
									MainGameScreen.Current.generalPanel = gp;
								}
						
							}
						};

						btGenerals.Add(btGeneral);
					}
				}
			}
		}


		public override void Update(Vector2 vecBackBase, float elapsedTime)
		{

			btGeneralsPaged.ForEach(bt => bt.Update(vecBackBase));
			base.Update(vecBackBase, elapsedTime);
		}


		public override void Draw(Vector2 vecBackBase, Color alphaColor, float alpha)
		{
			CacheManager.Draw("MainGame\\InfoPanel", vecBackBase + new Vector2(0, 53), alphaColor);
			// Both remarks start empty, so if CalculateRemarks fills neither, the remark line is
			// just the two-space separator.
			string dangerous = "", abundance = "";

			if (viewTravel != null)
			{
				CacheManager.DrawString(CoreGame.Current.LightAncient, "主将", vecBackBase + new Vector2(10, 75),
					SeasonColor.DarkRed * alpha);
				CacheManager.DrawString(CoreGame.Current.LightAncient,
					GeneralManager.ConvertGeneralName(viewTravel.Captain), vecBackBase + new Vector2(65, 75),
					SeasonColor.DarkBlue * alpha);

				CacheManager.DrawString(CoreGame.Current.LightAncient, "军师", vecBackBase + new Vector2(115, 75),
					SeasonColor.DarkRed * alpha);
				// An army without an advisor passes "Civilian" to the name conversion instead of
				// null.
				CacheManager.DrawString(CoreGame.Current.LightAncient,
					GeneralManager.ConvertGeneralName(viewTravel.BrainMan.NullToString("Civilian")),
					vecBackBase + new Vector2(175, 75),
					SeasonColor.DarkBlue * alpha);

				CacheManager.DrawString(CoreGame.Current.LightAncient, "士气", vecBackBase + new Vector2(10, 115),
					SeasonColor.DarkRed * alpha);
				CacheManager.DrawString(CoreGame.Current.LightAncient, viewTravel.Morale.ToString(),
					vecBackBase + new Vector2(70, 115),
					SeasonColor.DarkBlue * alpha);

				CacheManager.DrawString(CoreGame.Current.LightAncient, "兵力", vecBackBase + new Vector2(115, 115),
					SeasonColor.DarkRed * alpha);
				CacheManager.DrawString(CoreGame.Current.LightAncient,
					ChineseNumberUtil.ConvertToChinese(viewTravel.SoldierNumber), vecBackBase + new Vector2(175, 115),
					SeasonColor.DarkBlue * alpha);

				// The first flag marks this as an army rather than a city, the second says whether
				// it has no owner, and morale takes the place of the city's credit.
				CityDataManager.CalculateRemarks(false, string.IsNullOrEmpty(viewTravel.Owner), viewTravel.Morale, ref dangerous, ref abundance);
			}
			else
			{
				CacheManager.DrawString(CoreGame.Current.LightAncient, "太守", vecBackBase + new Vector2(10, 75),
					SeasonColor.DarkRed * alpha);


				CacheManager.DrawString(CoreGame.Current.LightAncient,
					GeneralManager.ConvertGeneralName(viewCity.Satrap.NullToString()), vecBackBase + new Vector2(65, 75),
					SeasonColor.DarkBlue * alpha);

				CacheManager.DrawString(CoreGame.Current.LightAncient, "民望", vecBackBase + new Vector2(10, 115),
					SeasonColor.DarkRed * alpha);
				CacheManager.DrawString(CoreGame.Current.LightAncient, viewCity.Credit.ToString(),
					vecBackBase + new Vector2(70, 115),
					SeasonColor.DarkBlue * alpha);

				CacheManager.DrawString(CoreGame.Current.LightAncient, "兵力", vecBackBase + new Vector2(115, 115),
					SeasonColor.DarkRed * alpha);
				CacheManager.DrawString(CoreGame.Current.LightAncient,
					ChineseNumberUtil.ConvertToChinese(viewCity.AllBattleSoldier), vecBackBase + new Vector2(175, 115),
					SeasonColor.DarkBlue * alpha);

				CityDataManager.CalculateRemarks(true, string.IsNullOrEmpty(viewCity.Owner), viewCity.Credit, ref dangerous, ref abundance);
			}


			CacheManager.DrawString(CoreGame.Current.LightAncient, dangerous + "  " + abundance, vecBackBase + new Vector2(10, 150),
	SeasonColor.WhiteSilver * alpha, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0, false, false);


			btGeneralsPaged.ForEach(bt =>
			{
				bt.Draw(vecBackBase, alphaColor, alpha);
				var genData = (GeneralData)bt.Sender;
				// A general whose Emperor is empty gets an extra marker glyph drawn beside its
				// name.
				if (genData != null && string.IsNullOrEmpty(genData.Emperor))
				{
					CacheManager.DrawString(CoreGame.Current.LightAncient, "野", bt.Position + vecBackBase + new Vector2(57, 13),
						SeasonColor.CyanWhite * alpha);
				}
				if (!string.IsNullOrEmpty(bt.ID))
				{
					// The two offsets add up to (12, -1) from the button's corner, so the avatar
					// sits just left of the name text at x 85.
					CacheManager.DrawGeneralAvatar(CountryManager.GetGeneralAvatar(bt.ID, Session.Singleton.GameDataExpand),
						vecBackBase + bt.Position + new Vector2(15, 2) + new Vector2(-3, -3),
						alpha, 0.5f);
				}
			});

			base.Draw(vecBackBase, alphaColor, alpha);

		}
	}
}
