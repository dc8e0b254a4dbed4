/*
 * Keeps the game's shared state in static members and moves it through loading, merging, starting,
 * saving and display setup. InitGameData loads GameData and must run first, because
 * InitGameDataUser, UnionGeneralList and InitTravelLines all read it. StartGameDataExpand loads a
 * scenario onto a fresh singleton, and the public Start overloads prepare it and then call the
 * private Start, which trims hero chapters, creates the AI and refreshes server status in the
 * background. For battle scenarios, BattleExtend holds local edits. UnionCityList,
 * CombineExpandExtend and the Restore methods merge these edits with the scenario, always letting
 * BattleExtend entries win when names match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameObjects.GameDataManager;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;
using SanguoSeason.GamePanels.ControlPanels;
using SanguoSeason.GameManager;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Nearly every member is static. The one instance property, GameDataExpand, is reached through
    /// Singleton, and that instance is replaced each time a scenario starts.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Set to true by InitGameData once GameData has been deserialized. ResumeGame does nothing
        /// while it is false.
        /// </summary>
        public static bool IsEnglish = false;
        public static bool InitReady = false;

        /// <summary>
        /// Guards the Add calls on GameDataExpand.GeneralList and GeneralDataList in
        /// TakeOneGenNameToSession and in Start.
        /// </summary>
        public static object WorkLock = new object();

        /// <summary>
        /// Starts out with a null GameDataExpand. StartGameDataExpand and Start(GameDataExpand)
        /// each assign a new Session here.
        /// </summary>
        static Session singleton = new Session();
        public static Dictionary<string, TextureRecs> TextureRecs;
        /// <summary>
        /// Maps each travel line's Name to its city lines. InitTravelLines rebuilds it from scratch
        /// on every call.
        /// </summary>
        public static Dictionary<string, List<CityLine>> TravelLineList;

        public static Random random = new Random();

        public static int CommonTravelSpeed = 20;
        public static int QuickTravelSpeed = 25;
        /// <summary>
        /// Defaults to 1024 by 768. The Resolution setter overwrites both values, and ChangeDisplay
        /// uses them for the back buffer and the input scale.
        /// </summary>
        public static int ResolutionX = 1024;
        public static int ResolutionY = 768;
        /// <summary>
        /// Assigned only on the Android path of ChangeDisplay.
        /// </summary>
        public static string RealResolution = "";

        /// <summary>
        /// The background task in the private Start clears this before ServerStatusManager.Refresh.
        /// If the refresh throws, it stores a message here instead of letting the exception escape
        /// the task.
        /// </summary>
        public static string LoadChatsError = null;
        public static string LoadRequestServerError = null;

        public static GameUser GameUser = null;

        /// <summary>
        /// Built by UnionGeneralList. User generals come first, followed by the base generals that
        /// the user has not overridden.
        /// </summary>
        public static List<General> AllGeneralList = null;
        public static List<GeneralData> AllGeneralDataList = null;
        public static List<CityData> AllCityDataList = null;

        public static List<Country> AllCountryList = null;

        /// <summary>
        /// Returns whichever instance is current. Holding the result across a scenario start keeps
        /// a reference to the old GameDataExpand.
        /// </summary>
        public static Session Singleton
        {
            get { return singleton; }
        }


        public static GameAI CurrentGameAI { get; set; }

        /// <summary>
        /// The general editor open now (the general page), which takes a general picked from the system list.
        /// </summary>
        internal static GeneralGameScreen CurGeneralControl
        {
            get { return GeneralGameScreen.Current; }
        }

        public static string Resolution
        {
            // Returns an empty string until Setting.Current exists.
            get
            {
                if (Setting.Current == null)
                {
                    return "";
                }
                else
                {
                    return Setting.Current.Resolution;
                }
            }
            // Expects "W*H". For example, "1136*640" sets ResolutionX to 1136 and ResolutionY to
            // 640. A value without '*' is ignored. A part that fails int.TryParse becomes 0.
            // Setting.Current keeps the string only when it exists, so ResolutionX and ResolutionY
            // can change while the getter still returns "".
            set
            {
                if (!string.IsNullOrEmpty(value) && value.Contains("*"))
                {
                    int.TryParse(value.Split('*')[0].Trim(), out ResolutionX);
                    int.TryParse(value.Split('*')[1].Trim(), out ResolutionY);
                    if (Setting.Current != null)
                    {
                        Setting.Current.Resolution = value;
                    }
                }
            }
        }

        /// <summary>
        /// ChangeDisplay runs first so that each screen and the control panel compute their
        /// positions from the scale values it has just set.
        /// </summary>
        public static void ApplyGraphics()
        {
            ChangeDisplay(false);
            foreach (GameScreen screen in CoreGame.Current.ScreenManager.Screens)
            {
                screen.SetPosition();
            }
            if (ControlPanel.Current != null)
            {
                ControlPanel.Current.SetPosition();
            }
        }

        public static string NickName
        {
            get
            {
                // Falls back to a fixed placeholder name when there is no user or the stored user
                // name is empty.
                if (GameUser != null && !string.IsNullOrEmpty(GameUser.UserIdentity.UserName))
                {
                    return GameUser.UserIdentity.UserName;
                }
                return "无名氏";
            }
        }

        public static List<SeasonAct> SeasonActList
        {
            get
            {
                // Picks the hero whose English name equals the scenario's HeroName. Otherwise it
                // uses the first hero, so GameData.HeroList must not be empty.
                if (Singleton != null && Singleton.GameDataExpand != null && !string.IsNullOrEmpty(Singleton.GameDataExpand.HeroName))
                {
                    var hero = GameData.HeroList.FirstOrDefault(he => he.English == Singleton.GameDataExpand.HeroName);
                    if (hero != null)
                    {
                        return hero.SeasonActList.NullToEmptyList();
                    }
                }
                return GameData.HeroList[0].SeasonActList.NullToEmptyList();
            }
        }

        public static GameData GameData { get; set; }

        public GameDataExpand GameDataExpand { get; set; }

        /// <summary>
        /// GameDataUser holds the player's own generals and is stored in GameDataUser.jso.
        /// BattleExtend holds local battle edits, saved as GameDataExtend-{BattleName}.jso.
        /// </summary>
        public static GameDataExtend GameDataUser { get; set; }
        public static GameDataExtend BattleExtend { get; set; }

        /// <summary>
        /// Reads the user file when it exists, and falls back to a new GameDataExtend when the file
        /// is missing or deserializes to null. GameData must already be loaded, because
        /// UnionGeneralList reads GameData.GeneralList.
        /// </summary>
        public static void InitGameDataUser()
        {
            if (SeasonBase.Current.UserFileExist("GameDataUser.jso")[0])
            {
                GameDataUser = SimpleSerializer.DeserializeJsonFile<GameDataExtend>("GameDataUser.jso", true, true, true);
            }
            if (GameDataUser == null)
            {
                GameDataUser = new GameDataExtend();
            }
            GameDataUser.GeneralList = GameDataUser.GeneralList.NullToEmptyList();
            GameDataUser.GeneralDataList = GameDataUser.GeneralDataList.NullToEmptyList();
            UnionGeneralList();
        }

        public static void UnionGeneralList()
        {
            // A base general is kept only if no user general has the same English name, so a user
            // entry overrides the base entry of that name.
            var gens = GameData.GeneralList.Where(ge => GameDataUser.GeneralList.NullToEmptyList().FirstOrDefault(g => g.English == ge.English) == null).NullToEmptyList();
            // User generals keep their stored order and come first, followed by the remaining base
            // generals sorted by English. For example, user [X] and base [B, X, A] give [X (user),
            // A, B].
            AllGeneralList = GameDataUser.GeneralList.NullToEmptyList().Union(gens.OrderBy(ge => ge.English).NullToEmptyList()).NullToEmptyList();

            // GeneralData is matched by Name against the base general's English. Each base general
            // without user data gets a new GeneralData that points at that general.
            var gens1 = GameData.GeneralList.Where(ge => GameDataUser.GeneralDataList.NullToEmptyList().FirstOrDefault(g => g.Name == ge.English) == null).NullToEmptyList();
            var gena = gens1.Select(ge => new GeneralData { Name = ge.English, General = ge }).NullToEmptyList();
            AllGeneralDataList = GameDataUser.GeneralDataList.NullToEmptyList().Union(gena.OrderBy(ge => ge.Name).NullToEmptyList()).NullToEmptyList();

            // User data entries that have no General reference are linked by name to
            // AllGeneralList, which can resolve to a user-defined or a base general.
            foreach (var ge in AllGeneralDataList)
            {
                if (ge.General == null)
                {
                    ge.General = AllGeneralList.FirstOrDefault(g => g.English == ge.Name);
                }
            }
        }

        public static void UnionCityList(bool processOwnGens)
        {
            // Does nothing unless both BattleExtend and the current scenario exist. Countries list
            // BattleExtend's entries before the scenario's, with duplicates removed by Union.
            if (BattleExtend != null && Singleton.GameDataExpand != null)
            {
                BattleExtend.CityDataList = BattleExtend.CityDataList.NullToEmptyList();
                BattleExtend.CountryList = BattleExtend.CountryList.NullToEmptyList();
                AllCountryList = BattleExtend.CountryList.Union(Singleton.GameDataExpand.CountryList.NullToEmptyList()).NullToEmptyList();
                if (processOwnGens)
                {
                    foreach (var city in Singleton.GameDataExpand.CityDataList)
                    {
                        // Keeps the names from city.Generals whose GeneralData has an Emperor
                        // equal to the city's Owner. Names without data drop out at the null
                        // check. For example, Generals "A,B", where only A's Emperor is the Owner,
                        // gives OwnGenerals "A".
                        var exGeneral = city.Generals.NullToString().Split(',').RemoveEmptyEntryAndTrim().Select(ge => Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(g => g.Name == ge)).NullToEmptyList()
                            .Where(ge => ge != null && !string.IsNullOrEmpty(ge.Emperor) && ge.Emperor == city.Owner).NullToEmptyList();
                        if (exGeneral != null && exGeneral.Count > 0)
                        {
                            city.OwnGenerals = string.Join(",", exGeneral.Select(ge => ge.Name).NullToEmptyArray());
                        }
                        else
                        {
                            city.OwnGenerals = "";
                        }
                    }
                }
                // A scenario city is added only when BattleExtend has no city with the same Name,
                // so the local copy replaces the scenario copy in AllCityDataList.
                var notAtLocal = Singleton.GameDataExpand.CityDataList.Where(ci => BattleExtend.CityDataList.FirstOrDefault(c => c.Name == ci.Name) == null).NullToEmptyList();
                AllCityDataList = BattleExtend.CityDataList.Union(notAtLocal).NullToEmptyList();
            }
        }

        /// <summary>
        /// Moves a general out of whichever BattleExtend city lists it. It then returns the general
        /// to the BattleExtend copy of the city where the scenario places it, with its own flag
        /// taken from the scenario's OwnGenerals. If that city has no local copy, the general is
        /// only removed.
        /// </summary>
        public static void RestoreOneGeneral(string gen)
        {
            CityData city = null;
            CityData exCity = null;
            CityData atCity = null;
            if (BattleExtend != null && BattleExtend.CityDataList != null && BattleExtend.CityDataList.Count > 0)
            {
                // Names are split on ',' without trimming, so a match needs the exact text of the
                // name.
                city = BattleExtend.CityDataList.FirstOrDefault(ci => ci.Generals.NullToString().Split(',').NullToEmptyList().Contains(gen));
                if (city != null)
                {
                    city.RemoveOneGen(gen);
                    if (Singleton.GameDataExpand != null && Singleton.GameDataExpand.CityDataList != null && Singleton.GameDataExpand.CityDataList.Count > 0)
                    {
                        exCity = Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Generals.NullToString().Split(',').NullToEmptyList().Contains(gen));
                        if (exCity != null)
                        {
                            bool own = exCity.OwnGenerals.NullToString().Split(',').NullToEmptyList().Contains(gen);
                            atCity = BattleExtend.CityDataList.FirstOrDefault(ci => ci.Name == exCity.Name);
                            if (atCity != null)
                            {
                                // When the general goes back into the same city it was just
                                // removed from, it is added with own set to false.
                                if (city.Name == atCity.Name)
                                {
                                    own = false;
                                }
                                atCity.AddOneGen(gen, own);
                            }
                        }
                        //是否需要移除临时据点
                        CheckSimilarDel(exCity, atCity);
                    }
                }
            }
        }

        /// <summary>
        /// The loop runs over an array taken before any change, so RestoreOneGeneral can edit
        /// city.Generals safely during iteration. After every listed general has been restored, the
        /// local city is dropped. If it was the given country's capital, the capital is cleared, so
        /// currentCountry must be non-null whenever the city exists.
        /// </summary>
        public static void RestoreOneCity(string cityId, Country currentCountry)
        {
            var city = BattleExtend.CityDataList.FirstOrDefault(ci => ci.Name == cityId);
            if (city != null)
            {
                var gens = city.Generals.NullToString().Split(',').NullToEmptyArray();
                foreach (var gen in gens)
                {
                    RestoreOneGeneral(gen);
                }
            }
            BattleExtend.CityDataList.Remove(city);
            if (city != null && currentCountry.Capital == city.Name)
            {
                currentCountry.Capital = "";
            }
        }

        //是否需要移除临时据点
        public static void CheckSimilarDel(CityData exCity, CityData atCity)
        {
            // The local copy counts as redundant only when owner, money, provender, soldier and
            // credit all equal the scenario city's values.
            if (exCity != null && atCity != null
                && exCity.Owner == atCity.Owner && exCity.Money == atCity.Money
                && exCity.Provender == atCity.Provender && exCity.Soldier == atCity.Soldier
                && exCity.Credit == atCity.Credit)
            {
                // Sorting before joining makes the comparison ignore order, so "B,A" and "A,B"
                // both become "A,B".
                var exGen = string.Join(",", exCity.Generals.NullToString().Split(',').NullToEmptyList().OrderBy(ge => ge).NullToEmptyList());
                var atGen = string.Join(",", atCity.Generals.NullToString().Split(',').NullToEmptyList().OrderBy(ge => ge).NullToEmptyList());
                if (exGen == atGen)
                {
                    var exOwnGen = string.Join(",", exCity.OwnGenerals.NullToString().Split(',').NullToEmptyList().OrderBy(ge => ge).NullToEmptyList());
                    var atOwnGen = string.Join(",", atCity.OwnGenerals.NullToString().Split(',').NullToEmptyList().OrderBy(ge => ge).NullToEmptyList());
                    if (exOwnGen == atOwnGen)
                    {
                        // After the local copy is removed, UnionCityList(false) rebuilds
                        // AllCityDataList so that the scenario city shows again, while OwnGenerals
                        // is left as it is.
                        BattleExtend.CityDataList.NullToEmptyList().Remove(atCity);
                        UnionCityList(false);
                    }
                }
            }
        }

        public static void SaveGameDataUser()
        {
            // Writes to the same file name that InitGameDataUser reads.
            SimpleSerializer.SerializeJsonFile<GameDataExtend>(GameDataUser, "GameDataUser.jso", true, true);
        }

        /// <summary>
        /// Normalizes all four lists before writing. With checkChange set and a save file already
        /// present, it writes only when something differs. That means a different country or city
        /// count, a saved country whose OwnerFlag or Capital differs or is missing, or a saved city
        /// whose Generals, ViewName or Satrap differs or is missing. A change only to fields such
        /// as Money is not written in that mode.
        /// </summary>
        public static void SaveBattleExtend(bool checkChange)
        {
            if (BattleExtend != null)
            {
                BattleExtend.CountryList = BattleExtend.CountryList.NullToEmptyList();
                BattleExtend.CityDataList = BattleExtend.CityDataList.NullToEmptyList();
                BattleExtend.GeneralDataList = BattleExtend.GeneralDataList.NullToEmptyList();
                BattleExtend.GeneralList = BattleExtend.GeneralList.NullToEmptyList();
                bool saveAllowed = true;
                string fileName = string.Format("GameDataExtend-{0}.jso", BattleExtend.BattleName);
                if (checkChange && SeasonBase.Current.UserFileExist(fileName)[0])
                {
                    saveAllowed = false;
                    // A null result sets saveAllowed true, so an unreadable existing file is
                    // overwritten in this mode.
                    var ex = SimpleSerializer.DeserializeJsonFile<GameDataExtend>(fileName, true, true, true);
                    if (ex != null)
                    {
                        if (ex.CountryList.Count != BattleExtend.CountryList.Count || ex.CityDataList.Count != BattleExtend.CityDataList.Count)
                        {
                            saveAllowed = true;
                        }
                        else
                        {
                            // The loops do not stop at the first difference. They only set
                            // saveAllowed to true, never back to false.
                            foreach (var country in ex.CountryList)
                            {
                                var coun = BattleExtend.CountryList.FirstOrDefault(co => co.CountryName == country.CountryName);
                                if (coun == null || coun.OwnerFlag != country.OwnerFlag || coun.Capital != country.Capital)
                                {
                                    saveAllowed = true;
                                }
                            }
                            foreach (var cityData in ex.CityDataList)
                            {
                                var city = BattleExtend.CityDataList.FirstOrDefault(ci => ci.Name == cityData.Name);
                                if (city == null || city.Generals != cityData.Generals || city.ViewName != cityData.ViewName || city.Satrap != cityData.Satrap)
                                {
                                    saveAllowed = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        saveAllowed = true;
                    }
                }
                if (saveAllowed)
                {
                    SimpleSerializer.SerializeJsonFile<GameDataExtend>(BattleExtend, fileName, true, true);
                    if (checkChange)
                    {
                        SummaryManager.CollectLocalExtendList();
                        // Any existing summary entry for this battle name is dropped before
                        // AddToExtend adds it. The summary is then saved and the cloud status
                        // re-initialized.
                        if (SummaryManager.LocalSummary.ExtendList.FirstOrDefault(ex => ex.BattleName == BattleExtend.BattleName) != null)
                        {
                            SummaryManager.LocalSummary.ExtendList = SummaryManager.LocalSummary.ExtendList.Where(ex => ex.BattleName != BattleExtend.BattleName).NullToEmptyList();
                        }
                        SummaryManager.AddToExtend(BattleExtend.BattleName, BattleExtend.BattleName);
                        SummaryManager.SaveLocalSummary();
                        SummaryManager.InitCloudStatus(false);
                    }
                }
            }
        }

        public static void SaveBattleExpand()
        {
            // Uses the same file name pattern that StartGameDataExpand reads when battleEdit is
            // true. Needs a current scenario.
            string fileName = string.Format("GameDataExpand-{0}.jso", Singleton.GameDataExpand.BattleName);
            SimpleSerializer.SerializeJsonFile<GameDataExpand>(Singleton.GameDataExpand, fileName, true, true);
        }

        public static int CreateNewGeneralIndex()
        {
            // Takes the highest Index among user generals whose English starts with "Custom", plus
            // one, and returns 0 when there are none. For example, indexes 0 and 3 give 4. Gaps
            // are not reused.
            var times = GameDataUser.GeneralList.NullToEmptyList().Where(ge => ge.English.StartsWith("Custom"));
            if (times != null && times.Count() > 0)
            {
                return times.Max(ge => ge.Index) + 1;
            }
            return 0;
        }

        public static string CreateNewTimeGuidID()
        {
            // Produces 14 digits of local time, a hyphen and the first five hex characters of a
            // new GUID, 20 characters in all. Two IDs made in the same second differ only by those
            // five characters.
            string time = DateTime.Now.ToString("yyyyMMddHHmmss");
            string guid = Guid.NewGuid().ToString().Substring(0, 5);
            return time + "-" + guid;
        }

        /// <summary>
        /// The order matters. GameData must be deserialized before InitReady is set and before
        /// InitGameDataUser and InitTravelLines, which both read from it.
        /// </summary>
        public static void InitGameData()
        {
            SeasonBase.Current.PlaySong("Music/TravelSuzhou");

            if (SeasonBase.Current.ProcessGameData)
            {
                ProcessManager.ProcessGameData();
            }
            if (SeasonBase.Current.AssetsPng)
            {
                ProcessManager.ProcessTextures();
            }

            SeasonBase.SessionActive = true;
            GameData = SimpleSerializer.DeserializeJsonFile<GameData>("GameData.jso", false, true, true);
            InitReady = true;
            InitGameDataUser();
            if (SeasonBase.Product != "CreatorsSeason" && MainMenuScreen.Current != null)
            {
                MainMenuScreen.Current.atStart.Reset();
            }
            InitTravelLines();
            if (MainGameScreen.Current != null)
            {
                MainGameScreen.Current.SetScreenSize();
                MainGameScreen.Current.SetPosition();
            }
        }

        static void ProcessGameData()
        {
        }

        static void ProcessGameData1()
        {
            // Gives each city a banner scene at the origin and a corner scene at x 388.
            // GetListRandom receives, as its second argument, the IDs that neighboring cities use
            // in the same slot. Neighbors without scenes contribute "".
            string[] Banner4150 = new string[] { "Banner1", "Banner2", "Banner3", "Banner4" };
            string[] Corner4150 = new string[] { "Corner1", "Corner2", "Corner3", "Corner4" };

            foreach (var city in GameData.CityList)
            {
                var cities = SanguoSeason.GameObjects.GameDataManager.CityDataManager.GetNearCities(city);
                var exIDs = cities.Select(li => li.SceneArray != null ? li.SceneArray[0].ID : "").ToArray();
                string bannerName = GenericTools.GetListRandom(Banner4150.ToList(), exIDs.ToList());
                var cIDs = cities.Select(li => li.SceneArray != null ? li.SceneArray[1].ID : "").ToArray();
                string cornerName = GenericTools.GetListRandom(Corner4150.ToList(), cIDs.ToList());
                city.SceneArray = new Scene[] {
                    new Scene {ID = bannerName,Position = new Vector2(0)},
                    new Scene {ID = cornerName,Position = new Vector2(388,0)}
                };
            }
        }

        /// <summary>
        /// The result depends on whether the "SouthChina" product is owned. If it is, Common lines
        /// are skipped. If it is not, SouthChina lines are skipped. Lines of any other chapter are
        /// always kept. A duplicate line Name makes Dictionary.Add throw.
        /// </summary>
        public static void InitTravelLines()
        {
            TravelLineList = new Dictionary<string, List<CityLine>>();
            foreach (var tra in GameData.TravelLineList)
            {
                GamePay pay = null;
                if (InAppPaymentBase.Current.ContainProduct("SouthChina", ref pay))
                {
                    if (tra.TravelChapter == TravelChapter.Common)
                    {
                        continue;
                    }
                }
                else
                {
                    if (tra.TravelChapter == TravelChapter.SouthChina)
                    {
                        continue;
                    }
                }

                var list = SanguoSeason.GameDataManager.TravelLineManager.GetTravelCityLineList(tra);
                TravelLineList.Add(tra.Name, list);
            }
        }

        /// <summary>
        /// Replaces every character that the LightAncient font cannot draw with '*'. For example,
        /// "ab" where the font lacks 'b' gives "a*". Null or empty input gives "". LightAncient
        /// must be loaded, and ResumeGame sets it to null.
        /// </summary>
        public static string ProcessStar(string origin)
        {
            if (!string.IsNullOrEmpty(origin))
            {
                char[] chs = origin.ToCharArray();
                for (int i = 0; i < chs.Length; i++)
                {
                    char ch = chs[i];
                    if (!CoreGame.Current.LightAncient.Characters.Contains(ch))
                    {
                        chs[i] = '*';
                    }
                }
                return new string(chs);
            }
            return "";
        }

        /// <summary>
        /// Copied from the scenario's SeasonDate in the private Start.
        /// </summary>
        public static int StartYear;
        public static int StartMonth;
        internal const float floatPerHour = 0.05f;

        /// <summary>
        /// Requires a current scenario. The hero being played is reloaded from
        /// GameData_{English}.jso when its first act has no chapters. Every other hero's acts lose
        /// their chapters. First() throws if that hero has no acts.
        /// </summary>
        static void Start()
        {
            for (int i = 0; i < GameData.HeroList.Count; i++)
            {
                Hero hero = GameData.HeroList[i];
                if (hero.English == singleton.GameDataExpand.HeroName)
                {
                    if (hero.SeasonActList.First().ChapterArray == null || hero.SeasonActList.First().ChapterArray.Length == 0)
                    {
                        GameData.HeroList[i] = null;
                        GameData.HeroList[i] = SimpleSerializer.DeserializeJsonFile<Hero>("GameData_" + hero.English + ".jso", false, true, true);
                    }
                }
                else
                {
                    foreach (var act in hero.SeasonActList)
                    {
                        act.ChapterArray = null;
                    }
                }
            }

            // Runs after the hero data is prepared and before the new GameAI is created, so the AI
            // starts on processed scenario data.
            ProcessManager.ProcessEveryGameDataExpand();

            CoreGame.Current.err = "";
            CurrentGameAI = new GameAI();
            StartYear = singleton.GameDataExpand.SeasonDate.Year;
            StartMonth = singleton.GameDataExpand.SeasonDate.Month;
            // The server refresh runs as a SeasonTask, so Start returns without waiting for it.
            var task = new SeasonTask(delegate
            {
                try
                {
                    Session.LoadChatsError = null;
                    ServerStatusManager.Refresh();
                }
                catch (Exception)
                {
                    Session.LoadChatsError = "获取信息数据失败，请检查网络……";
                }
            });
            task.Start();
        }

        /// <summary>
        /// Always replaces the singleton. With battleEdit, the file is read as saved. Otherwise
        /// ProcessGameDataExpand may run first, and the read passes false as the first flag.
        /// </summary>
        public static void StartGameDataExpand(string name, bool battleEdit)
        {
            singleton = new Session();
            if (battleEdit)
            {
                singleton.GameDataExpand = SimpleSerializer.DeserializeJsonFile<GameDataExpand>("GameDataExpand-" + name + ".jso", true, true, true);
            }
            else
            {
                if (SeasonBase.Current.ProcessGameData)
                {
                    ProcessManager.ProcessGameDataExpand(name);
                }
                singleton.GameDataExpand = SimpleSerializer.DeserializeJsonFile<GameDataExpand>("GameDataExpand-" + name + ".jso", false, true, true);
            }
        }

        public static void CombineExpandExtend(GameDataExtend extend)
        {
            // For battles, the general and city unions are rebuilt first. UnionCityList(false)
            // reads BattleExtend and the scenario as they are before the extend below is merged.
            if (Singleton.GameDataExpand.GameType == GameType.Battle)
            {
                UnionGeneralList();
                UnionCityList(false);
            }

            if (extend != null)
            {
                var ctyList = Singleton.GameDataExpand.CountryList.NullToEmptyList();
                // Extend countries are listed first and extend cities replace scenario cities that
                // have the same Name. Scenario cities without a local copy are appended.
                Singleton.GameDataExpand.CountryList = extend.CountryList.NullToEmptyList().Union(ctyList).NullToEmptyList();

                var cityDatas = Singleton.GameDataExpand.CityDataList.NullToEmptyList().Where(ci => extend.CityDataList.NullToEmptyList().FirstOrDefault(c => c.Name == ci.Name) == null).NullToEmptyList();
                Singleton.GameDataExpand.CityDataList = extend.CityDataList.NullToEmptyList().Union(cityDatas).NullToEmptyList();
            }
            Singleton.GameDataExpand.GeneralList = Singleton.GameDataExpand.GeneralList.NullToEmptyList();
            Singleton.GameDataExpand.GeneralDataList = Singleton.GameDataExpand.GeneralDataList.NullToEmptyList();

            List<string> notFindGens = new List<string>();
            // Pulls every general named in a city, and every country's emperor, into the scenario
            // lists. Names that cannot be found are collected and reported together in one
            // warning.
            foreach (var ci in Singleton.GameDataExpand.CityDataList)
            {
                foreach (var gen in ci.GetGenNames())
                {
                    TakeOneGenNameToSession(gen, ref notFindGens);
                }
            }

            foreach (var country in Singleton.GameDataExpand.CountryList)
            {
                var emperor = country.Emperor;
                if(!string.IsNullOrEmpty(emperor))
                {
                     TakeOneGenNameToSession(emperor, ref notFindGens);
                }
            }

            if (notFindGens.Count > 0)
            {
                var trials = string.Join(",", notFindGens);
                WebTools.TakeWarnMsg("未检索到武将:" + trials, Singleton.GameDataExpand.BattleName + Singleton.GameDataExpand.BattleHeroName.NullToString(), null);
            }
        }

        public static void TakeOneGenNameToSession(string genName, ref List<string> notFindGens)
        {
            // The General is looked up by English and the GeneralData by Name. Whichever one the
            // scenario lacks is copied from the All lists. A name missing there too is recorded
            // with the prefix "1" for General or "2" for GeneralData, so "Xyz" missing from both
            // adds "1Xyz" and "2Xyz".
            var fg = Singleton.GameDataExpand.GeneralList.FirstOrDefault(ge => ge.English == genName);
            var fg1 = Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == genName);
            if (fg == null)
            {
                fg = AllGeneralList.FirstOrDefault(ge => ge.English == genName);
                if (fg != null)
                {
                    lock (WorkLock)
                    {
                        Singleton.GameDataExpand.GeneralList.Add(fg);//add
                    }
                }
                else
                {
                    notFindGens.Add("1" + genName);
                }
            }
            if (fg1 == null)
            {
                fg1 = AllGeneralDataList.FirstOrDefault(ge => ge.Name == genName);
                if (fg1 != null)
                {
                    lock (WorkLock)
                    {
                        Singleton.GameDataExpand.GeneralDataList.Add(fg1);//add
                    }
                }
                else
                {
                    notFindGens.Add("2" + genName);
                }
            }
            if (fg1 != null)
            {
                // When the data entry came from AllGeneralDataList, it is the same object, so its
                // General reference is cleared in that list as well.
                fg1.General = null;
            }
        }

        public static void Start(string name, string battleHeroName, bool startGameDataExpand, GameDataExtend extend)
        {
            if (startGameDataExpand)
            {
                StartGameDataExpand(name, false);
            }

            // For battles, the extend is merged first. Then ownership is rebuilt from each city's
            // OwnGenerals.
            if (Singleton.GameDataExpand.GameType == GameType.Battle)
            {
                CombineExpandExtend(extend);
                var genDatas = Singleton.GameDataExpand.GeneralDataList.Where(ge => GameDataUser.GeneralDataList.FirstOrDefault(g => g.Name == ge.Name) == null)
                    .NullToEmptyList();
                // Every Emperor is cleared first, so a general listed in no city's OwnGenerals
                // ends with an empty Emperor. For example, a city with Owner "W" and OwnGenerals
                // "A,B" sets A's and B's Emperor to "W". A Satrap "C" who is not among them is
                // cleared.
                Singleton.GameDataExpand.GeneralDataList.ForEach(ge => ge.Emperor = "");
                foreach (var city in Singleton.GameDataExpand.CityDataList)
                {
                    genDatas = city.OwnGenerals.NullToString().Split(',').RemoveEmptyEntryAndTrim().Select(ge =>
                    Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(g => g.Name == ge)).RemoveNullOrEmpty();
                    genDatas.ForEach(ge => ge.Emperor = city.Owner);
                    if (!string.IsNullOrEmpty(city.Satrap) && genDatas.FirstOrDefault(ge => ge.Name == city.Satrap) == null)
                    {
                        city.Satrap = "";
                    }
                }
            }

            // Makes sure every GeneralData has its General in the scenario's GeneralList, copying
            // it from AllGeneralList when it is found there.
            foreach (var genData in singleton.GameDataExpand.GeneralDataList)
            {
                if (genData != null)
                {
                    var gen = Singleton.GameDataExpand.GeneralList.FirstOrDefault(ge => ge.English == genData.Name);
                    if (gen == null)
                    {
                        gen = AllGeneralList.FirstOrDefault(ge => ge.English == genData.Name);
                        if (gen != null)
                        {
                            lock (WorkLock)
                            {
                                Singleton.GameDataExpand.GeneralList.Add(gen);//add
                            }
                        }
                    }
                }
            }

            // Generals with an empty Name get a fixed placeholder surname and first name.
            foreach (var gen in Singleton.GameDataExpand.GeneralList)
            {
                if (string.IsNullOrEmpty(gen.Name))
                {
                    gen.SurName = "无名";
                    gen.FirstName = "氏";
                }
            }
            // A new run records StartTime as now and clears RefreshTime and EndTime, unlike
            // Start(GameDataExpand), which keeps the previous times.
            singleton.GameDataExpand.StartTime = DateTime.Now.ToSeasonDateTime();
            singleton.GameDataExpand.RefreshTime = "";
            singleton.GameDataExpand.EndTime = "";
            singleton.GameDataExpand.BattleHeroName = battleHeroName;
            singleton.GameDataExpand.IsTutorialMode = true;
            Start();
        }

        /// <summary>
        /// Resumes a loaded scenario on a fresh Session. The previous EndTime moves to RefreshTime
        /// and EndTime becomes now.
        /// </summary>
        public static void Start(GameDataExpand gameDataExpand)
        {
            gameDataExpand.IsTutorialMode = true;
            singleton = new Session();
            singleton.GameDataExpand = gameDataExpand;
            singleton.GameDataExpand.RefreshTime = singleton.GameDataExpand.EndTime;
            singleton.GameDataExpand.EndTime = DateTime.Now.ToSeasonDateTime();
            Start();
        }


        public static void Save<T>(T gameData, string name)
        {
            SimpleSerializer.SerializeJsonFile<T>(gameData, name, true, true);
        }

        public static void Save(int currentIndex, bool screen)
        {
            try
            {
                // The slot is one above the zero-based index, so currentIndex 0 for a Battle game
                // writes "Battle-1.jso".
                SimpleSerializer.SerializeJsonFile<GameDataExpand>(Singleton.GameDataExpand, Singleton.GameDataExpand.GameType.ToString() + "-" + (currentIndex + 1) + ".jso", true, true);
                if (screen)
                {
                    // A screenshot with the same base name and ".jpg" is requested only when no
                    // capture is already pending.
                    if (!CoreGame.Current.takePicture.HasValue || CoreGame.Current.takePicture == false)
                    {
                        CoreGame.Current.takePicture = true;
                        CoreGame.Current.picture = Singleton.GameDataExpand.GameType.ToString() + "-" + (currentIndex + 1) + ".jpg";
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through TakeWarnMsg and are not rethrown.
                WebTools.TakeWarnMsg("保存游戏记录失败:" + currentIndex + " " + screen, "Save(int currentIndex, bool screen)", ex);
            }
        }

        public static int GetLastEmptySaveIndex()
        {
            string prefix = Singleton.GameDataExpand.GameType.ToString();
            string fileName = "";
            // Scans slots 30 down to 2 and returns the highest number whose file is missing, or -1
            // when slots 2 to 30 all exist. Slot 1 is never checked. The value is the number in
            // the file name, which Save writes for a currentIndex one lower.
            for (int i = 30; i > 1; i--)
            {
                fileName = string.Format("{0}-{1}.jso", prefix, i);
                if (!SeasonBase.Current.UserFileExist(fileName)[0])
                {
                    return i;
                }
            }
            return -1;
        }

        public static void Update(float gameTime)
        {
            // Does nothing until the private Start has created the AI.
            if (CurrentGameAI != null)
            {
                CurrentGameAI.Update(gameTime);
            }
        }
        /// <summary>
        /// Each index points to the next track of its playlist and persists between calls.
        /// </summary>
        public static int startIndex;
        public static int mapIndex;
        public static int cityIndex;
        public static int battleIndex = 0;
        public static string[] StartMusics = new string[] { "Music/TravelSuzhou", "Music/SpringFlower" };
        public static string[] MapMusics = new string[] { "Music/WaterTown1", "Music/TellStory", "Music/WaterTown2", "Music/Dream", "Music/SpringFlower", "Music/Wolongyin" };
        public static string[] CityMusics = new string[] { "Music/ChineseDance", "Music/Glad", "Music/TravelSuzhou", "Music/Wolongyin" };
        public static string[] BattleMusics = new string[] { "Music/Drum", "Music/Nervous", "Music/MoveOn", "Music/Wolongyin" };

        public static void PlayMusic(string music)
        {
            // A MusicType name is replaced by the next track of that playlist, and the index wraps
            // to 0 once it passes the end. For example, with six map tracks, mapIndex 6 resets to
            // 0, plays the first track and leaves mapIndex at 1. Any other string is played as an
            // asset name.
            if (music == MusicType.Start.ToString())
            {
                if (startIndex > StartMusics.Length - 1)
                {
                    startIndex = 0;
                }
                music = StartMusics[startIndex++];
            }
            else if (music == MusicType.Map.ToString())
            {
                if (mapIndex > MapMusics.Length - 1)
                {
                    mapIndex = 0;
                }
                music = MapMusics[mapIndex++];
            }
            else if (music == MusicType.City.ToString())
            {
                if (cityIndex > CityMusics.Length - 1)
                {
                    cityIndex = 0;
                }
                music = CityMusics[cityIndex++];
            }
            else if (music == MusicType.Battle.ToString())
            {
                if (battleIndex > BattleMusics.Length - 1)
                {
                    battleIndex = 0;
                }
                music = BattleMusics[battleIndex++];
            }
            SeasonBase.Current.PlaySong(music);
        }

        public static void InitGameUser()
        {
            History.GameUser historyUser = null;
            // If the current format fails to load, throws, or has no UserIdentity, the same file
            // is read again in the History.GameUser shape. PrepareGameUser always runs afterward,
            // even when no file exists.
            if (SeasonBase.Current.UserFileExist("GameUser.jso")[0])
            {
                bool gameUserError = false;
                try
                {
                    GameUser = SimpleSerializer.DeserializeJsonFile<GameUser>("GameUser.jso", true, true, true);
                    if (GameUser == null || GameUser.UserIdentity == null)
                    {
                        gameUserError = true;
                    }
                }
                catch (Exception ex)
                {
                    gameUserError = true;
                    WebTools.TakeWarnMsg("读取用户信息失败:GameUser.jso", "Session.GameUser:", ex);
                }
                if (gameUserError)
                {
                    historyUser = SimpleSerializer.DeserializeJsonFile<History.GameUser>("GameUser.jso", true, true, true);
                }
            }
            PrepareGameUser(historyUser);
        }

        public static void PrepareGameUser(History.GameUser historyUser)
        {
            if (GameUser == null)
            {
                GameUser = new GameUser();
            }
            // Credit and Products are kept only when the stored identity has the same device ID as
            // the current device.
            if (!string.IsNullOrEmpty(GameUser.Credit) || !string.IsNullOrEmpty(GameUser.Products))
            {
                if (GameUser.UserIdentity == null || GameUser.UserIdentity.DeviceId != SeasonBase.Current.GetDeviceID())
                {
                    GameUser.Credit = "";
                    GameUser.Products = "";
                }
            }
            // The identity is replaced after the device check, so that check uses the identity
            // read from the file.
            GameUser.UserIdentity = SeasonTools.GetUserIdentity();
            if (!GameUser.HasUserInfo(true) && historyUser != null)
            {
                GameUser.UserIdentity.UserID = historyUser.UserID;
                GameUser.UserIdentity.UserName = historyUser.UserName;
                GameUser.UserIdentity.Contact = historyUser.Email;
                GameUser.PassWord = historyUser.PassWord;
                GameUser.UserRole = historyUser.UserRole;
                // CreateTime is copied only when its year passes this check. Otherwise the new
                // user keeps its own value.
                if (historyUser.CreateTime.Year > 2000)
                {
                    GameUser.CreateTime = historyUser.CreateTime;
                }
                GameUser.Credit = "0";
                if (historyUser.UserRole.NullToString().Contains("Credit"))
                {
                    try
                    {
                        // Takes the '|' segment that starts with "Credit" and uses the text after
                        // its first comma. For example, "Admin|Credit,120" gives "120". If the
                        // parse fails, it is logged and Credit stays "0".
                        GameUser.Credit = historyUser.UserRole.Split('|').FirstOrDefault(sp => sp.StartsWith("Credit")).Split(',')[1].Trim();
                    }
                    catch (Exception ex)
                    {
                        WebTools.TakeWarnMsg("解析用户银两失败:" + historyUser.UserRole.NullToString(), "PrepareGameUser", ex);
                    }
                }
            }
        }

        public static void ChangeDisplay(bool setScale = false)
        {
            // WP skips every step except orientation setup and the final input values.
            if (Season.PlatForm != SeasonContracts.PlatForm.WP)
            {
                SeasonBase.Current.SetFullScreen(Setting.Current.DisplayMode == "Full");
            }
            SeasonBase.Current.SetOrientations();
            if (Season.PlatForm != SeasonContracts.PlatForm.WP)
            {
                float scaleX = 1f;
                float scaleY = 1f;
                if (Season.PlatForm == SeasonContracts.PlatForm.Android || Season.PlatForm == SeasonContracts.PlatForm.WinRT)
                {
                    SeasonBase.Current.PreparePhone();
                }

                // Android, and the CreatorsSeason product on WinRT, always draw at 800*480 scaled
                // to the preferred size. For example, a PreferResolution of "1600*960" gives a
                // scale of 2 by 2.
                if (Season.PlatForm == SeasonContracts.PlatForm.Android
                    || (SeasonBase.Product == "CreatorsSeason" && Season.PlatForm == SeasonContracts.PlatForm.WinRT))
                {
                    // int.Parse throws if PreferResolution is not "W*H".
                    int pWidth = int.Parse(Season.PreferResolution.Split('*')[0]);
                    int pHeight = int.Parse(Season.PreferResolution.Split('*')[1]);

                    string resolution = "800*480";
                    // The setter also makes ResolutionX and ResolutionY 800 and 480, and the final
                    // input size uses those values.
                    Resolution = resolution;
                    RealResolution = resolution;
                    scaleX = Convert.ToSingle(pWidth) / 800;
                    scaleY = Convert.ToSingle(pHeight) / 480;
                    InputManager.ScaleDraw = new Vector2(1, 1);
                    if (setScale)
                    {
                        CoreGame.Current.disScale = true;
                    }
                    else
                    {
                        CoreGame.Current.disScale = true;
                    }
                    CoreGame.Current.SpriteScale = Matrix.CreateScale(scaleX, scaleY, 1);
                    InputManager.Scale = new Vector2(scaleX, scaleY);
                    Season.SetGraphicsWidthHeight(800, 480);
                }
                else
                {
                    // These ratios are used only by the "1024*768" branch, where ScaleDraw is
                    // 1024/800 = 1.28 on both axes, and the 2048 branch overwrites them. The back
                    // buffer gets the full ResolutionX and ResolutionY before any preset rewrites
                    // Resolution.
                    scaleX = Convert.ToSingle(ResolutionX) / 800;
                    scaleY = Convert.ToSingle(ResolutionY) / 480;
                    Season.SetGraphicsWidthHeight(ResolutionX, ResolutionY);
                    if (Resolution == "800*480")
                    {
                        InputManager.ScaleDraw = new Vector2(1f, 1f);
                        CoreGame.Current.disScale = false;
                        InputManager.Scale = new Vector2(1f, 1f);
                    }
                    else if (Resolution == "960*640")
                    {
                        if (setScale)
                        {
                            CoreGame.Current.disScale = false;
                        }
                        else
                        {
                            CoreGame.Current.disScale = true;
                        }
                        InputManager.ScaleDraw = new Vector2(1.0f, 1f);
                        CoreGame.Current.SpriteScale = Matrix.CreateScale(1.2f, 1.2f, 1);
                        InputManager.Scale = new Vector2(1.2f, 1.2f);
                    }
                    else if (Resolution == "1136*640")
                    {
                        if (setScale)
                        {
                            CoreGame.Current.disScale = false;
                        }
                        else
                        {
                            CoreGame.Current.disScale = true;
                        }
                        InputManager.ScaleDraw = new Vector2(1.2f, 1f);
                        CoreGame.Current.SpriteScale = Matrix.CreateScale(1.2f, 1.2f, 1);
                        InputManager.Scale = new Vector2(1.2f, 1.2f);
                    }
                    else if (Resolution == "1704*960")
                    {
                        CoreGame.Current.disScale = true;
                        InputManager.ScaleDraw = new Vector2(1.2f, 1f);
                        CoreGame.Current.SpriteScale = Matrix.CreateScale(1.8f, 1.8f, 1);
                        InputManager.Scale = new Vector2(1.8f, 1.8f);
                        // Rewriting Resolution also resets ResolutionX and ResolutionY through the
                        // setter. The final SWidth, SHeight and RealScale then use 1136 by 640
                        // while drawing is scaled by 1.8.
                        Resolution = "1136*640";
                    }
                    else if (Resolution == "1334*750")
                    {
                        CoreGame.Current.disScale = true;
                        InputManager.ScaleDraw = new Vector2(1.39f, 1.172f);
                        CoreGame.Current.SpriteScale = Matrix.CreateScale(1.41f, 1.41f, 1);
                        InputManager.Scale = new Vector2(1.41f, 1.41f);
                        Resolution = "1136*640";
                    }
                    else if (Resolution == "1024*768")
                    {
                        CoreGame.Current.disScale = false;
                        InputManager.ScaleDraw = new Vector2(scaleX, scaleX);
                        InputManager.Scale = new Vector2(1, 1);
                    }
                    else if (Resolution == "2048*1536")
                    {
                        CoreGame.Current.disScale = true;
                        scaleX = 1.28f;
                        scaleY = 1.6f;
                        InputManager.ScaleDraw = new Vector2(scaleX, scaleX);
                        InputManager.Scale = new Vector2(2, 2);
                        CoreGame.Current.isRetina = true;
                        CoreGame.Current.SpriteScale = Matrix.CreateScale(2f, 2f, 1f);
                        // The back buffer is already 2048 by 1536. From here on, the logical size
                        // is 1024 by 768 and the sprite scale is 2.
                        Resolution = "1024*768";
                    }
                    else if (Resolution == "2208*1242")
                    {
                        CoreGame.Current.disScale = true;

                        InputManager.ScaleDraw = new Vector2(1.39f, 1.172f);
                        CoreGame.Current.SpriteScale = Matrix.CreateScale(2.3328001f, 2.3328001f, 1);
                        InputManager.Scale = new Vector2(2.3328001f, 2.3328001f);
                        Resolution = "1136*640";
                    }
                }
                SeasonBase.Current.ProcessViewChanged();
                if (Season.PlatForm != SeasonContracts.PlatForm.Desktop)
                {
                    Season.GraphicsApplyChanges();
                }
            }
            // RealScale is the destination size divided by the logical size. For example, a
            // destination 2048 wide with ResolutionX 1024 gives 2.
            InputManager.SWidth = ResolutionX;
            InputManager.SHeight = ResolutionY;
            InputManager.RealScale = new Vector2(Convert.ToSingle(CoreGame.Current.fullScreenDestination.Width) / ResolutionX,
                Convert.ToSingle(CoreGame.Current.fullScreenDestination.Height) / ResolutionY);
        }

        public static void PauseGame()
        {
            // The popup game menu opens only while the map, the city view or the battlefield
            // screen is current.
            if (MainGameScreen.Current != null || SanguoSeason.GameScreens.CityView.CityViewScreen.Current != null || BattleFieldScreen.Current != null)
            {
                GameMenuScreen gameScreen = new GameMenuScreen();
                gameScreen.AfterExiting += delegate { };
                gameScreen.IsPopup = true;
                CoreGame.Current.ScreenManager.AddScreen(gameScreen);
            }
        }

        public static void ResumeGame()
        {
            // Clears the live cache and unloads content, setting the four fonts to null.
            // ProcessStar reads LightAncient, so that font must be loaded again before it is
            // called.
            if (InitReady)
            {
                CacheManager.Clear(CacheType.Live);
                CoreGame.Current.contentManager.Unload();
                CoreGame.Current.LightAncient = CoreGame.Current.LightAncientM = CoreGame.Current.LightAncientL = CoreGame.Current.LightAncientE = null;
            }
        }

        public static void LoadAncientContent(string language)
        {
            CoreGame.Current.AncientContent.Unload();
            // "cn" and "简体" load the LightAncientS font, and any other language loads
            // LightAncient. The cached texts are then cleared under CacheManager.CacheLock.
            if (language == "cn" || language == "简体")
            {
                CoreGame.Current.LightAncient = CoreGame.Current.AncientContent.Load<SpriteFont>(SeasonBase.Current.PlatformPre + "LightAncientS");
            }
            else
            {
                CoreGame.Current.LightAncient = CoreGame.Current.AncientContent.Load<SpriteFont>(SeasonBase.Current.PlatformPre + "LightAncient");
            }
            lock (CacheManager.CacheLock)
            {
                if (CacheManager.DicTexts != null)
                {
                    CacheManager.DicTexts.Clear();
                }
            }
        }
    }
}
