/*
 * Builds the skill panel for a marching army; a city yields no buttons. The constructor gathers
 * the army-wide travel skills, the captain's learned map skills and map skills granted by the
 * captain's treasures, and turns each into a button. Update pages through those buttons five at a
 * time and disables any the army cannot currently afford or that is already queued in the main
 * screen's SkillPlayList. Pressing a button either changes the army's TravelState and runs the
 * skill at once, or puts the main screen into target selection and runs the skill once a target is
 * picked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.Tools;
using SeasonContracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SanguoSeason.GamePanels.ControlPanels
{
	public class ControlPanelStrategy : ControlPanelBase
	{
		CityData viewCity;

		Travel viewTravel;

		/// <summary>
		/// Static, so every instance shares one list and each new panel replaces it in its
		/// constructor; all instances then page, update and draw the buttons of the most recently
		/// built panel.
		/// </summary>
		public static List<ButtonTexture> btStrategies;

		private List<ButtonTexture> btStrategiesPaged
		{
			get
			{
				return btStrategies.GetPageList(pageid.ToString(), 5, out count, out page);
			}
		}

		public ControlPanelStrategy(CityData city, Travel travel) : base(true)
		{
			viewCity = city;
			viewTravel = travel;
			// Only an army fills the list; for a city it stays empty.
			btStrategies = new List<ButtonTexture>();

            if (viewTravel != null)
            {
                // An army without a captain is only reported; it is then offered the army
                // skills alone.
                if (string.IsNullOrEmpty(viewTravel.Captain) || viewTravel.CaptainGeneralData == null)
                {
                    WebTools.TakeWarnMsg("兵营主将为空:" + viewTravel.Captain, "ControlPanelStrategy:" + String.Join(",", viewTravel.Generals.NullToEmptyArray()),null);
                }

                // Every TravelSkill in the game data becomes available to the army and is credited
                // to the captain's name, even when that name is empty.
                List<SkillOwner> sosc = Session.GameData.SkillList.Where(sk =>
                    { return sk.SkillCategory == SkillCategory.TravelSkill; }).Select(sk =>
                    { return new SkillOwner(sk.Name,
                        viewTravel.Captain); }).NullToEmptyList();

				// The captain's learned MapSkill entries, rewrapped with the army's captain name;
				// missing captain data gives none.
				List<SkillOwner> sosc1 = (viewTravel.CaptainGeneralData == null ? null : viewTravel.CaptainGeneralData.SkillOwnerList).NullToEmptyList().Where(sk =>
					{ return sk.Skill.SkillCategory == SkillCategory.MapSkill; }).Select(sk =>
					{ return new SkillOwner(sk.Name,
						viewTravel.Captain); }).NullToEmptyList();


				// A treasure's map skill is added only when no learned skill of the same name is
				// already in sosc1, so a treasure does not repeat a skill the captain already has.
				List<SkillOwner> sosc2 = (viewTravel.CaptainGeneralData == null ? null : viewTravel.CaptainGeneralData.TreasureOwnerList).NullToEmptyList().Where(to =>
					{ return to.TreasureSkill != null && to.TreasureSkill.SkillCategory == SkillCategory.MapSkill && sosc1.FirstOrDefault(t=>t.Name == to.TreasureSkill.Name) == null; }).Select(to =>
					{ return new SkillOwner(to.TreasureSkill.Name,
						viewTravel.Captain); }).NullToEmptyList();

				// Union keeps the order of its inputs: army skills first, then learned map skills,
				// then treasure skills, which fixes the button order and so which page each skill
				// lands on.
				List<SkillOwner> sos =sosc.Union(sosc1).Union(sosc2).ToList();

                for (int i = 0; i < sos.Count; i++)
                {
                    // show skill
                    SkillOwner so = sos[i];
                    // Rows cycle every five like the page size, so index 6 sits at 185 + 47 = 232,
                    // the same row as index 1.
                    ButtonTexture btStrategy = new ButtonTexture("MainGame\\GeneralSelect", "GeneralSelect",
                        new Vector2(5, 185 + 47 * (i % 5)));
                    btStrategy.ID = so.Name;
                    btStrategy.ViewText = so.ViewName;
                    btStrategy.ViewTextPos = new Vector2(60, 12);

                    btStrategy.Sender = so;
                    btStrategy.OnButtonPress += (sender0, e0) =>
                    {
                        SkillOwner sender = (SkillOwner) ((ButtonTexture) sender0).Sender;
                        string skillName = sender.Name;

                        // Forward, Backward, Battalion and Farm need no target: they set the
                        // army's TravelState, and for the first two the MoveBack direction, before
                        // running the skill against the control panel's current city and army and
                        // the main screen's selection.
                        if (skillName == "Forward")
                        {
                            viewTravel.TravelState = TravelState.NormalSpeed;
                            viewTravel.MoveBack = false;
                            SkillPlayManager.ProcessSkill(sender, ControlPanel.Current.nowCity,
                                ControlPanel.Current.nowTravel,
                                MainGameScreen.Current.SelectCityData, MainGameScreen.Current.SelectTravel);
                        }
                        else if (skillName == "Backward")
                        {
                            viewTravel.TravelState = TravelState.NormalSpeed;
                            viewTravel.MoveBack = true;
                            SkillPlayManager.ProcessSkill(sender, ControlPanel.Current.nowCity,
                                ControlPanel.Current.nowTravel,
                                MainGameScreen.Current.SelectCityData, MainGameScreen.Current.SelectTravel);
                        }
                        else if (skillName == "Battalion")
                        {
                            viewTravel.TravelState = TravelState.Residence;
                            SkillPlayManager.ProcessSkill(sender, ControlPanel.Current.nowCity,
                                ControlPanel.Current.nowTravel,
                                MainGameScreen.Current.SelectCityData, MainGameScreen.Current.SelectTravel);
                        }
                        else if (skillName == "Farm")
                        {
                            viewTravel.TravelState = TravelState.FarmStation;
                            SkillPlayManager.ProcessSkill(sender, ControlPanel.Current.nowCity,
                                ControlPanel.Current.nowTravel,
                                MainGameScreen.Current.SelectCityData, MainGameScreen.Current.SelectTravel);
                        }
                        else
                        {
                            // Any other skill enters targeting mode: the skill and the target type
                            // are stored on the main screen, and the skill runs only when
                            // OnSelectedTarget fires, using whatever city or army is selected at
                            // that moment.
                            MainGameScreen.Current.SelectSkillOwner = sender;
                            MainGameScreen.Current.SelectTargetType = SelectTargetType.UseSkill;

                            SelectTargetPanel stp = new SelectTargetPanel();
                            stp.Message = "请选择技能 " + sender.Skill.Display + " 施用目标";

                            MainGameScreen.Current.OnSelectedTarget += (sender1, e1) =>
                            {
                                SkillPlayManager.ProcessSkill(sender, ControlPanel.Current.nowCity,
                                    ControlPanel.Current.nowTravel,
                                    MainGameScreen.Current.SelectCityData, MainGameScreen.Current.SelectTravel);
                            };
                            // Assigning the panel shows the prompt built above, which names the
                            // skill by its Display text.
                            MainGameScreen.Current.selectTargetPanel = stp;
                        }

                    };

                    btStrategies.Add(btStrategy);
                }
            }
        }


		public override void Update(Vector2 vecBackBase, float elapsedTime)
		{
			var listPaged = btStrategiesPaged;
			// Enable is recomputed every frame for the visible page only; buttons on other pages
			// keep their last state until they are paged in.
			if (listPaged != null && listPaged.Count > 0)
			{
				for (int i = 0; i < listPaged.Count; i++)
				{
					var bt = listPaged[i];
					if (bt != null)
					{
						bt.Update(vecBackBase);
						var so = (SkillOwner)bt.Sender;
                        if (so != null && viewTravel != null)
                        {
                            // A button is disabled when its cost exceeds the army's current skill
                            // points, for example Consume 30 against SkillCurrent 20, or when the
                            // same skill by the same general is already waiting in SkillPlayList.
                            if (so.Skill.Consume > viewTravel.SkillCurrent ||
                                MainGameScreen.Current.SkillPlayList.FirstOrDefault(sk =>
                                    sk.SkillOwner.Name == so.Name && sk.SkillOwner.General == so.General) != null)
                            {
                                bt.Enable = false;
                            }
                            else
                            {
                                bt.Enable = true;
                            }
                        }
					}
				}
			}
			base.Update(vecBackBase, elapsedTime);
		}


		public override void Draw(Vector2 vecBackBase, Color alphaColor, float alpha)
		{
			btStrategiesPaged.ForEach(bt =>
			{
				bt.Draw(vecBackBase, alphaColor);
				// Over each button, the icon that the skill's ID names in the MainGame\Flag-Skills
				// asset is drawn at the button's position.
				CacheManager.Draw("MainGame\\Flag-Skills", bt.ID, vecBackBase + bt.Position, Color.White);

			});
			base.Draw(vecBackBase, alphaColor, alpha);
		}
	}
}
