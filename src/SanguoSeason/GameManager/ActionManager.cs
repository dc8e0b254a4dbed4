/*
 * Runs the scripted story flow: finding the play for the current act, chapter and section, moving
 * between the map, city and building views, showing pop-ups, announcing a new chapter, staging a
 * scripted battle and returning to the menus. Most methods read or change
 * Session.Singleton.GameDataExpand, which holds the current act, chapter and section, the city,
 * general and travel lists, and the IDs of events already run. Delayed steps subscribe a handler
 * to Session.CurrentGameAI.SeasonEvent and then set SeasonEventTime. Screen swaps are ordered
 * through the LoadingScreen hooks LoadScreenEvent1, LoadScreenEvent2 and AfterExiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.GameScreens.CityView;
using SanguoSeason.GamePanels;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.Tools;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// 游戏内部的操作
    /// </summary>
    public static class ActionManager
    {
        /// <summary>
        /// Searches the current section's plays first and falls back to the chapter's own plays. A
        /// null or empty filter matches anything, so city "X" with build and person null returns
        /// the first play set in X. Returns null when neither level has a match.
        /// </summary>
        public static SeasonPlay GetSeasonPlay(string city, string build, string person = null)
        {
            SeasonPlay seasonPlay = null;
            // The current act and chapter must be in SeasonActList; First throws
            // InvalidOperationException when no chapter has the current name.
            var current = Session.SeasonActList.FirstOrDefault(sa => sa.ActName == Session.Singleton.GameDataExpand.CurrentAct)
                .ChapterArray.First(sc => sc.ChapterName == Session.Singleton.GameDataExpand.CurrentChapter);
            // A missing section or a section without plays leaves seasonPlay null, so the
            // chapter-level search below still runs.
            SeasonSection sectionForPerson = current.SectionArray.ToList()
                .FirstOrDefault(sp => sp.SectionName == Session.Singleton.GameDataExpand.CurrentSection);
            //章节
            if (sectionForPerson != null
                && sectionForPerson.PlayArray != null)
                seasonPlay = sectionForPerson.PlayArray.ToList().FirstOrDefault(sp => (string.IsNullOrEmpty(city) || sp.City == city) && (string.IsNullOrEmpty(build) || sp.Build == build) && (string.IsNullOrEmpty(person) || sp.Person == person));

            //季
            if (seasonPlay == null && current.PlayArray != null)
                seasonPlay = current.PlayArray.ToList().FirstOrDefault(sp => (string.IsNullOrEmpty(city) || sp.City == city) && (string.IsNullOrEmpty(build) || sp.Build == build) && (string.IsNullOrEmpty(person) || sp.Person == person));

            return seasonPlay;
        }

        /// <summary>
        /// Every entry gets 0 as the first Dialogue constructor argument and has its content
        /// trimmed; EventPlayID and PopUpBasic are copied across unchanged.
        /// </summary>
        public static List<Dialogue> GetDialogueList(this DialogueBasic[] dialogues)
        {
            return dialogues.Select(db => new Dialogue(0, db.Speaker, db.Content.Trim(), db.ContentParams, db.SpeakIndex) { EventPlayID = db.EventPlayID, PopUpBasic = db.PopUpBasic }).ToList();
        }

        /// <summary>
        /// Opens the building detail only while a city view is open; otherwise it reports the game
        /// environment, with the building type as the exception message, and changes nothing.
        /// </summary>
        public static void EntryCityBuildView(BuildingType bt)
        {
            if (CityViewScreen.Current != null)
                CityViewScreen.Current.EntryDetailPanel(bt);
            else
            {
                SeasonTools.SendErrMsg("EntryCityBuildViewError:CityViewScreen.CurrentIsNull" + GameAI.GetGameEnvironment(), new Exception(bt.ToString()));
            }
        }

        /// <summary>
        /// Calls CityViewScreen.Current directly, so a city view must already be open.
        /// </summary>
        public static void ExitCityBuildView()
        {
            CityViewScreen.Current.ExitDetailPanel();
        }

        public static void EntryCityView(string city)
        {
            // Looks the city up by name with FirstOrDefault, so an unknown name passes null to the
            // control panel.
            ControlPanel.Current.EntryCityView(Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == city));
        }

        public static void ExitCityView()
        {
            // The map music starts even when no city view is open.
            Session.PlayMusic(MusicType.Map.ToString());
            if (CityViewScreen.Current != null)
            {
                CityViewScreen.Current.ExitScreen();
                // Closes the city's open contents and lets the control panel restore itself before
                // the screen is left.
                if (CityViewScreen.Current.currentCityContent != null)
                    CityViewScreen.Current.currentCityContent.Exit();
                if (CityViewScreen.Current.currentContent != null)
                    CityViewScreen.Current.currentContent.Exit();
                if (CityViewScreen.Current.controlPanel != null)
                    CityViewScreen.Current.controlPanel.ActiveOnExitCityView();
                CityViewScreen.Current.ExitScreen();
            }
        }

        /// <summary>
        /// Clears the error text, quick-exits every screen except the main menu, new-game and
        /// creators screens, then adds a loading screen that drops the game data and plays the
        /// start music once it has gone.
        /// </summary>
        public static void ExitGame()
        {
            CoreGame.Current.err = "";
            LoadingScreen loadingScreen = new LoadingScreen() { LoadingMode = LoadingMode.None };
            loadingScreen.LoadScreenEvent1 += (sender0, event0) => 
            {
                // Discards the whole game session; the helpers here that read GameDataExpand
                // cannot be used until new data is set.
                Session.Singleton.GameDataExpand = null;
            };
            loadingScreen.LoadScreenEvent2 += (sender1, event1) => 
            {

            };
            loadingScreen.AfterExiting += (sender2, event2) => 
            {
                // A failure to start the music is reported rather than thrown, so leaving the game
                // still completes.
                try
                {
                    Session.PlayMusic(MusicType.Start.ToString());
                }
                catch (Exception ex)
                {
                    SeasonTools.SendErrMsg("Session.PlayMusic", ex);
                }
            };
            // Walks from the top down, so a screen removed by QuickExitScreen does not shift the
            // ones still to visit. MainMenuScreen, NewGameScreen and CreatorsMenuScreen are kept.
            for (int i = CoreGame.Current.ScreenManager.Screens.Count - 1; i >= 0; i--)
            {
                var screen = CoreGame.Current.ScreenManager.Screens[i];
                if (!(screen is MainMenuScreen) && !(screen is NewGameScreen) && !(screen is CreatorsMenuScreen))
                    screen.QuickExitScreen();
            }

            // Added after the loop so the new loading screen is not itself quick-exited.
            CoreGame.Current.ScreenManager.AddScreen(loadingScreen);
        }

        /// <summary>
        /// Checks the same collection AddEventID writes to, so a caller can run a scripted event
        /// only once.
        /// </summary>
        public static bool AlreadyEventID(string eventID)
        {
            return Session.Singleton.GameDataExpand.AlreadyEventIDs.Contains(eventID);
        }

        public static void AddEventID(string eventID)
        {
            Session.Singleton.GameDataExpand.AlreadyEventIDs.Add(eventID);
        }

        public static void PerformPopUpPanel(PopUpPanel panel)
        {
            // The panel goes to the battle screen first, then the city view, and otherwise the
            // main game screen.
            if (BattleFieldScreen.Current != null)
                BattleFieldScreen.Current.PopUpPanel = panel;
            else if (CityViewScreen.Current != null)
                CityViewScreen.Current.PopUpPanel = panel;
            else
                MainGameScreen.Current.PopUpPanel = panel;
        }

        /// <summary>
        /// Uses two delays: time (default 0.5) before the chapter panel appears, then time (default
        /// 1) after it closes before control returns. Passing time = 2 makes both delays 2.
        /// </summary>
        public static void PerformNewChapter(float? time = null, EventHandler<EventArgs> ending = null)
        {
            Session.CurrentGameAI.SeasonEvent += (sender1, e1) =>
            {
                ControlPanel.Current.Visible = false;
                // The act number comes from the first space-separated token of CurrentAct with 第
                // and 幕 removed, minus one. If ConverToDigit turns what remains into 3, act is 2.
                // The saved SeasonAct is only ever raised, and saved only when raised.
                string[] sssss = Session.Singleton.GameDataExpand.CurrentAct.Split(' ');
                int act = sssss[0].Replace("第", "").Replace("幕", "").ConverToDigit() - 1;
                if (act > Setting.Current.SeasonAct.Value) { Setting.Current.SeasonAct = act; Setting.Save(); }
                var cbbb = Session.Singleton.GameDataExpand.CurrentChapter.Split(' ');
                // In English, title1 is the act text without its first token, followed by the
                // chapter's first token. In Chinese it is the act's second token plus the
                // chapter's first token. For a chapter "A B C", the Chinese title2 is "B C".
                var title1 = (Session.IsEnglish ? Session.Singleton.GameDataExpand.CurrentAct.Replace(sssss[0], "").Trim() + " " : Session.Singleton.GameDataExpand.CurrentAct.Split(' ')[1]) + " " + cbbb[0];
                var title2 = Session.IsEnglish ? Session.Singleton.GameDataExpand.CurrentChapter.Replace(cbbb[0], "").Trim() : cbbb[1] + " " + cbbb[2];
                var nextChapterPanel = new SeasonActPanel(title1, title2, null, true);
                nextChapterPanel.AfterExiting += (sender2, e2) =>
                {
                    Session.CurrentGameAI.SeasonEvent += (sender3, e3) =>
                        {
                            if (ending != null)
                                ending(null, null);
                            ControlPanel.Current.EntryTime = 0;
                            ControlPanel.Current.Visible = true;
                        };
                    // Armed from AfterExiting, so the control panel comes back only after the
                    // chapter panel has closed.
                    Session.CurrentGameAI.SeasonEventTime = time == null ? 1f : (float)time;
                };
                MainGameScreen.Current.SeasonActPanel = nextChapterPanel;
            };
            Session.CurrentGameAI.SeasonEventTime = time == null ? 0.5f : (float)time;
        }

        /// <summary>
        /// The generals in generals1 fight for BattleHeroName and those in generals2 for
        /// defendOwner. The first name in each array becomes captain, so both arrays must be
        /// non-empty. The two travels exist only for this battle. On a win the attackers' original
        /// Emperor values are restored and ending is called; on a loss the game exits.
        /// </summary>
        public static void PerformBattle(string[] generals1, string[] generals2, string defendOwner, int? soldierNumber, 
                                            string city, string[] words1, string[] words2, 
                                            string winWords,string failureWords, string speaker,
                                            EventHandler<EventArgs> opening, EventHandler<EventArgs> ending)
        {
            // The list follows GeneralDataList order, not generals1 order; attachEmperors is taken
            // in that same order so index i restores the right general after a win.
            List<GeneralData> attachGeneralDataList = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => generals1.Contains(ge.Name)).ToList();
            var attachEmperors = attachGeneralDataList.Select(ge => ge.Emperor).ToArray();
            attachGeneralDataList.ForEach(ge => 
            { 
                // Each attacker has at least 600 soldiers: 350 becomes 600, while 800 is kept.
                if (ge.SoldierNumber < 600) ge.SoldierNumber = 600;
                ge.Emperor = Session.Singleton.GameDataExpand.BattleHeroName;
            });
            
            Travel attachTravel = new Travel() 
            {
                Owner = Session.Singleton.GameDataExpand.BattleHeroName, 
                FromCity = city, 
                Captain = generals1[0], 
                TargetCity = city, 
                GeneralDataList = attachGeneralDataList, 
                Money = 500, 
                Provender = 500 
            };
            List<GeneralData> defendGeneralDataList = Session.Singleton.GameDataExpand.GeneralDataList.Where(ge => generals2.Contains(ge.Name)).ToList();
            // Defender soldier counts are replaced only when soldierNumber has a value; every
            // defender's Emperor is set to "King".
            defendGeneralDataList.ForEach(ge => { if(soldierNumber.HasValue)ge.SoldierNumber = soldierNumber.Value; ge.Emperor = "King"; });
            Travel defendTravel = new Travel() 
            {
                Owner = defendOwner, 
                FromCity = city, 
                Captain = generals2[0], 
                TargetCity = city, 
                GeneralDataList = defendGeneralDataList, 
                Money = 500, 
                Provender = 500 
            };
            // Morale is recomputed after soldier counts and owners are set, since both travels
            // were just built.
            attachTravel.ReComputeMorale(); defendTravel.ReComputeMorale();
            // Adding and the later removal both lock TravelList, so the two travels go in and out
            // together.
            lock (Session.Singleton.GameDataExpand.TravelList)
            {
                Session.Singleton.GameDataExpand.TravelList.Add(attachTravel);
                Session.Singleton.GameDataExpand.TravelList.Add(defendTravel);
            }
            // Produces "Battle Of A-B" in English or "A-B之战" in Chinese, from the hero and
            // defender names.
            string z = $"{(Session.IsEnglish ? "Battle Of " : "")}{Session.Singleton.GameDataExpand.BattleHeroName.ConvertGeneralName() + "-" + defendTravel.Owner.ConvertGeneralName()}{(Session.IsEnglish ? "" : "之战")}";
            BattleField battleField = new BattleField(attachTravel, BattleFieldType.AttachTravel, null, defendTravel, BattleViewType.Common, z);
            BattleFieldScreen battleFieldScreen = null;
            // LoadScreenEvent1 builds the battle screen and wires its callbacks. LoadScreenEvent2
            // then inserts it just below the loading screen, which stays on top until it exits.
            LoadingScreen loadingScreen = new LoadingScreen() { LoadingMode = LoadingMode.FlyAway };
            loadingScreen.LoadScreenEvent1 += (sender21, e22) =>
            {
                Session.PlayMusic(MusicType.Battle.ToString());
                battleFieldScreen = new BattleFieldScreen(battleField) 
                {
                    StartRoundWords1 = words1, 
                    StartRoundWords2 = words2 
                };
                battleFieldScreen.LoadContent();
                battleFieldScreen.Opening+=(sender22,e23)=>
                {
                    if(opening!=null)
                    {
                        opening(null,null);
                    }
                };
                // When the battle screen closes, both temporary travels are taken out of
                // TravelList before the result pop-up is scheduled.
                battleFieldScreen.AfterBattleFieldExiting += (sender23, e24) =>
                {
                    lock (Session.Singleton.GameDataExpand.TravelList)
                    {
                        Session.Singleton.GameDataExpand.TravelList.Remove(attachTravel);
                        Session.Singleton.GameDataExpand.TravelList.Remove(defendTravel);
                    }
                    Session.CurrentGameAI.SeasonEvent += (sender24, e25) =>
                    {
                        // The hero wins only when battleField.Winner equals BattleHeroName. The
                        // pop-up then shows winWords, otherwise failureWords, spoken by speaker.
                        string[] uuuu = new string[] { battleField.Winner == Session.Singleton.GameDataExpand.BattleHeroName ? winWords : failureWords };
                        PopUpPanel loss = new PopUpPanel(ShowScenePicType.DengGaoWangYuan, uuuu, new string[] { speaker });
                        if (battleField.Winner != Session.Singleton.GameDataExpand.BattleHeroName)
                            loss.Accepted += (sender25, e26) =>
                            {
                                // Losing the scripted battle ends the session and returns to the
                                // menus.
                                ExitGame();
                            };
                        else
                            loss.Accepted += (sender25, e26) =>
                            {
                                for (int i = 0; i < attachEmperors.Length; i++)
                                {
                                    attachGeneralDataList[i].Emperor = attachEmperors[i];
                                }
                                if (ending != null)
                                    ending(null, null);
                            };
                        PerformPopUpPanel(loss);
                    };
                    // The result pop-up appears after a 0.5 delay.
                    Session.CurrentGameAI.SeasonEventTime = 0.5f;
                };
            };
            loadingScreen.LoadScreenEvent2 += (sender23, e23) =>
            {
                CoreGame.Current.ScreenManager.InsertScreen(battleFieldScreen, CoreGame.Current.ScreenManager.Screens.Count - 1);
            };
            CoreGame.Current.ScreenManager.AddScreen(loadingScreen);
        }
    }
}
