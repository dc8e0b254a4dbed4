/*
 * ProcessCloudStatus runs every frame, follows the screen on top and calls InitCloudStatus, which
 * fetches the server's records on a background task when needed and then runs ComputeCloudStatus.
 * ComputeCloudStatus hashes the scene's present files and checks their names and hashes against
 * the local scene record, and the server record's time against the local one, which yields one of
 * four ready states. SummaryServerDownload and SummaryLocalUpload start StartSync, which runs
 * Download or Upload on a task kept per scene, reports progress 0 to 100 in ParamArray, then
 * rewrites both scene records and recomputes the status. ComputeCloudStatus always runs under
 * summaryLock, which also guards LocalSummary and serverSummary across the tasks and the caller's
 * thread. LoadUserLocalSummary has to run before any other member touches LocalSummary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GameScreens;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// NeedLogin and CloudSave come from CurrentCloudStatus's checks, Prepare is set while a check
    /// runs, LocalReady, ServerReady, LocalServerReady and Already come from ComputeCloudStatus,
    /// and Error and Unavailable from a failed fetch or sync. SummaryManager never assigns Free or
    /// Working itself, though InitCloudStatus returns early on Working.
    /// </summary>
    public enum CloudStatus
    {
        NeedLogin,
        Free,
        CloudSave,
        Prepare,
        LocalReady,
        ServerReady,
        LocalServerReady,
        Already,
        Working,
        Error,
        Unavailable
    }

    /// <summary>
    /// The part of the summary that a screen syncs: generals (custom generals and portraits),
    /// saves, or battles (own, downloaded and their extends).
    /// </summary>
    public enum CloudStatusScene
    {
        General,
        Save,
        Battle
    }

    /// <summary>
    /// Picks the save-file prefix in GetExpandLite: HeroMode gives Hero-n files and the current act
    /// as the default title, BattleMode gives Battle-n files and the battle's name.
    /// </summary>
    public enum GamePlayMode
    {
        HeroMode,
        BattleMode
    }

    /// <summary>
    /// The local summary of the user's saves, battles, generals and portraits (Summary.jso), and
    /// its sync with the copy that the server keeps for the account. The files of each scene are
    /// sent whole; ExtraList holds one record per scene ("Cloud-Save"...) with the files, their
    /// hashes and the server's time of the last sync, which tell what changed on either side.
    /// </summary>
    public static class SummaryManager
    {
        /// <summary>
        /// Kept in the user folder; LoadUserLocalSummary reads it and SaveLocalSummary writes it.
        /// </summary>
        const string SummaryFile = "Summary.jso";
        /// <summary>
        /// Scene records in ExtraList are keyed by this prefix plus the scene's enum name
        /// (Cloud-General, Cloud-Save, Cloud-Battle), so renaming a CloudStatusScene member would
        /// stop SceneRecord finding its stored record.
        /// </summary>
        const string RecordPrefix = "Cloud-";

        /// <summary>
        /// Taken around reads and writes of LocalSummary and serverSummary, which run both on
        /// SeasonTask threads and on the caller's thread.
        /// </summary>
        static readonly object summaryLock = new object();
        /// <summary>
        /// The raw status; the CurrentCloudStatus getter can report something else. While it still
        /// holds its starting NeedLogin and the getter says Prepare, ProcessCloudStatus calls
        /// InitCloudStatus.
        /// </summary>
        static CloudStatus cloudStatus = CloudStatus.NeedLogin;
        /// <summary>
        /// The cloud's records, as last fetched.
        /// </summary>
        static Summary serverSummary;
        /// <summary>
        /// Results of the last ComputeCloudStatus, shown by GetCurrentLocalStatus and
        /// GetCurrentServerStatus.
        /// </summary>
        static int localFileCount;
        /// <summary>
        /// True when the scene's present files differ in names or content from the ones recorded at
        /// the last sync.
        /// </summary>
        static bool localChanged;
        /// <summary>
        /// True when the cloud's scene record carries a server time other than the one stored in
        /// the local record.
        /// </summary>
        static bool serverChanged;

        /// <summary>
        /// Null until LoadUserLocalSummary runs; after that, every one of its lists is non-null.
        /// </summary>
        public static Summary LocalSummary { get; private set; }

        /// <summary>
        /// Login and the CloudSave pack come first; a status computed before either was there
        /// reads as Prepare until it is computed again.
        /// </summary>
        public static CloudStatus CurrentCloudStatus
        {
            get
            {
                // Login is checked before the pack, so a logged-out user sees NeedLogin whether or
                // not the pack is owned.
                if (Session.GameUser == null || !Session.GameUser.HasUserInfo(true))
                {
                    return CloudStatus.NeedLogin;
                }
                if (!InAppPaymentBase.Current.ContainProduct("CloudSave"))
                {
                    return CloudStatus.CloudSave;
                }
                if (cloudStatus == CloudStatus.NeedLogin || cloudStatus == CloudStatus.CloudSave)
                {
                    return CloudStatus.Prepare;
                }
                return cloudStatus;
            }
            set
            {
                // Sets only the raw field; the getter's login and pack checks still come first
                // when it is read.
                cloudStatus = value;
            }
        }

        /// <summary>
        /// StartSync copies this back into the status when a sync throws; SummaryManager itself
        /// only reads it.
        /// </summary>
        public static CloudStatus PreCloudStatus { get; set; }

        /// <summary>
        /// Changed only by ProcessCloudStatus; ComputeCloudStatus and new syncs work on the scene
        /// it holds.
        /// </summary>
        public static CloudStatusScene CurrentCloudStatusScene { get; private set; }

        /// <summary>
        /// "Loading" while the server is asked, "Error" when it failed, else "".
        /// </summary>
        public static string SummaryMessage { get; private set; } = "";

        /// <summary>
        /// Each is set while a sync of its scene runs and null afterwards, through SetSceneTask;
        /// its ParamArray[0] carries progress as a percentage string.
        /// </summary>
        public static SeasonTask GeneralSeasonTask { get; private set; }

        public static SeasonTask SaveSeasonTask { get; private set; }

        public static SeasonTask BattleSeasonTask { get; private set; }

        #region 本地摘要

        public static void LoadUserLocalSummary()
        {
            lock (summaryLock)
            {
                Summary summary = null;
                // UserFileExist returns one flag per name passed; [0] is the flag for Summary.jso.
                if (SeasonBase.Current.UserFileExist(SummaryFile)[0])
                {
                    summary = SimpleSerializer.DeserializeJsonFile<Summary>(SummaryFile);
                }
                // A null result, or no file at all, gives a fresh empty summary.
                if (summary == null)
                {
                    summary = new Summary();
                }
                // Null lists become empty ones so the rest of the class uses them without checks;
                // a file written with lists missing loads with them empty.
                summary.HeroList = summary.HeroList.NullToEmptyList();
                summary.BattleList = summary.BattleList.NullToEmptyList();
                summary.CreateBattleList = summary.CreateBattleList.NullToEmptyList();
                summary.DownBattleList = summary.DownBattleList.NullToEmptyList();
                summary.ExtendList = summary.ExtendList.NullToEmptyList();
                summary.GeneralList = summary.GeneralList.NullToEmptyList();
                summary.AvatarList = summary.AvatarList.NullToEmptyList();
                summary.ExtraList = summary.ExtraList.NullToEmptyList();
                // The identity is taken from the logged-in user at each load; with no user, the
                // value read from the file stays.
                if (Session.GameUser != null)
                {
                    summary.UserIdentity = Session.GameUser.UserIdentity;
                }
                LocalSummary = summary;
            }
        }

        public static void ReadLocalSummary()
        {
            LoadUserLocalSummary();
        }

        /// <summary>
        /// Held under summaryLock, so writers that also take the lock cannot change the summary
        /// while it is serialized.
        /// </summary>
        public static void SaveLocalSummary()
        {
            lock (summaryLock)
            {
                SimpleSerializer.SerializeJsonFile<Summary>(LocalSummary, SummaryFile);
            }
        }

        /// <summary>
        /// Matches the extend list to the GameDataExtend files in the user folder.
        /// </summary>
        public static void CollectLocalExtendList()
        {
            string[] files = SeasonBase.Current.GetUserFileNames("GameDataExtend-*.jso");
            // Entries whose file is no longer in the user folder are dropped.
            List<GameDataExtendLite> list = LocalSummary.ExtendList.Where(ex => files.Contains(ex.File)).ToList();
            foreach (string file in files.Where(fi => list.All(ex => ex.File != fi)))
            {
                // Strips the 15-character prefix and the 4-character ".jso":
                // GameDataExtend-Chibi.jso (24 characters) gives Substring(15, 5), which is Chibi,
                // used as both battle and full name.
                string battle = file.Substring("GameDataExtend-".Length, file.Length - "GameDataExtend-".Length - ".jso".Length);
                list.Add(NewExtendLite(battle, battle));
            }
            LocalSummary.ExtendList = list;
        }

        /// <summary>
        /// Appends even when the battle already has an entry; a later CollectLocalExtendList keeps
        /// every entry whose file exists.
        /// </summary>
        public static void AddToExtend(string battleName, string fullName)
        {
            LocalSummary.ExtendList.Add(NewExtendLite(battleName, fullName));
        }

        static GameDataExtendLite NewExtendLite(string battleName, string fullName)
        {
            // Create and refresh times are both the current time, converted by ToSeasonDateTime.
            string file = "GameDataExtend-" + battleName + ".jso";
            return new GameDataExtendLite()
            {
                File = file,
                BattleName = battleName,
                FullName = fullName,
                DataFileLite = new DataFileLite()
                {
                    FileNames = new[] { file },
                    CreateTime = DateTime.Now.ToSeasonDateTime(),
                    RefreshTime = DateTime.Now.ToSeasonDateTime()
                }
            };
        }

        /// <summary>
        /// Deletes the files of an own battle (data, extend, cover); its entry stays, marked "Del"
        /// by the caller, until the deletion has gone to the cloud.
        /// </summary>
        public static void DelExpandAndExtend(string english)
        {
            // The cover picture's name is known only from the battle's entry; with no entry, the
            // third name passed is null.
            GameDataExpandLite lite = LocalSummary.CreateBattleList.FirstOrDefault(ba => ba.English == english);
            SeasonBase.Current.DelUserFiles(new[] { "GameDataExpand-" + english + ".jso", "GameDataExtend-" + english + ".jso", lite != null ? lite.Picture : null });
            // Only the extend entries of that battle are dropped here; its CreateBattleList entry
            // is left to the caller.
            LocalSummary.ExtendList = LocalSummary.ExtendList.Where(ex => ex.BattleName != english).ToList();
            SaveLocalSummary();
            // Recomputes the current scene's status, asking the server only if it has never been
            // asked.
            InitCloudStatus(false);
        }

        /// <summary>
        /// Lists the custom portraits that are in the user folder now, so replaced ones drop out.
        /// </summary>
        public static void ClearLocalAvatars()
        {
            // Only Avatar-M- and Avatar-F- files count; other Avatar- files are ignored.
            string[] files = SeasonBase.Current.GetUserFileNames("Avatar-*.*")
                .Where(fi => fi.StartsWith("Avatar-M-") || fi.StartsWith("Avatar-F-")).ToArray();
            // Existing entries are kept by file name, so their create times survive; new files get
            // fresh entries, and entries whose file is gone vanish.
            LocalSummary.AvatarList = files.Select(fi => LocalSummary.AvatarList.FirstOrDefault(av => av.English == fi) ?? new AvatarLite()
            {
                English = fi,
                DataFileLite = new DataFileLite()
                {
                    FileNames = new[] { fi },
                    CreateTime = DateTime.Now.ToSeasonDateTime(),
                    RefreshTime = DateTime.Now.ToSeasonDateTime()
                }
            }).ToList();
        }

        /// <summary>
        /// Fills a save slot's entry from its game; changed tells whether anything shown differs.
        /// </summary>
        public static void GetExpandLite(GameDataExpandLite lite, int index, GameDataExpand gde, GamePlayMode mode, ref bool changed)
        {
            // The slot index is 0-based and the files are 1-based: HeroMode with index 0 gives
            // Hero-1.jso and Hero-1.jpg.
            string prefix = mode == GamePlayMode.HeroMode ? "Hero" : "Battle";
            string file = prefix + "-" + (index + 1) + ".jso";
            string picture = prefix + "-" + (index + 1) + ".jpg";
            string heroName = gde.BattleHeroName;
            List<CityData> cities = gde.CityDataList.NullToEmptyList();

            // Searches the save's own generals first, then Session.AllGeneralList, or the base
            // game's list when that is null; the first English match wins.
            General general = gde.GeneralList.NullToEmptyList()
                .Concat(Session.AllGeneralList ?? (Session.GameData != null ? Session.GameData.GeneralList : null).NullToEmptyList())
                .FirstOrDefault(ge => ge.English == heroName);
            Country country = gde.CountryList.NullToEmptyList().FirstOrDefault(co => co.Emperor == heroName);
            // Finds a city whose comma-separated Generals list names the hero; padding both sides
            // with commas keeps a hero named X from matching a general named XY. Failing that, the
            // capital of the country the hero rules.
            CityData residence = cities.FirstOrDefault(ci => ("," + ci.Generals + ",").Contains("," + heroName + ","));
            if (residence == null && country != null)
            {
                residence = cities.FirstOrDefault(ci => ci.Name == country.Capital);
            }
            // The display city from base game data, matched by English name; when there is none,
            // the residence's own name is used instead.
            City city = residence != null && Session.GameData != null && Session.GameData.CityList != null
                ? Session.GameData.CityList.FirstOrDefault(ci => ci.English == residence.Name) : null;

            string title = gde.Title;
            // With no saved title, HeroMode shows the current act, and BattleMode the battle's
            // display name, or its English name when base data lacks the battle.
            if (string.IsNullOrEmpty(title))
            {
                Battle battle = Session.GameData != null && Session.GameData.BattleList != null
                    ? Session.GameData.BattleList.FirstOrDefault(ba => ba.English == gde.BattleName) : null;
                title = mode == GamePlayMode.HeroMode ? gde.CurrentAct : (battle != null ? battle.Name : gde.BattleName);
            }

            // Fourteen shown fields in a fixed order; olds lists the entry's fields in the same
            // order, and the assignments below read them by index. The last field joins the save's
            // distinct custom portraits with commas, which SceneFiles splits back into file names.
            string[] values =
            {
                mode == GamePlayMode.HeroMode ? gde.HeroName : gde.BattleName,
                title,
                gde.HeroName,
                general != null ? general.Name : heroName,
                general != null ? general.Avatar : "",
                gde.CurrentAct,
                gde.CurrentChapter,
                city != null ? city.Name : (residence != null ? residence.Name : ""),
                cities.Count(ci => ci.Owner == heroName).ToString(),
                gde.SeasonDate != null ? gde.SeasonDate.Year.ToString() : "",
                gde.SeasonDate != null ? gde.SeasonDate.Month.ToString() : "",
                file,
                picture,
                string.Join(",", gde.GeneralList.NullToEmptyList().Select(ge => ge.Avatar)
                    .Where(av => !string.IsNullOrEmpty(av) && av.StartsWith("Avatar")).Distinct())
            };
            string[] olds =
            {
                lite.English, lite.Title, lite.HeroName, lite.HeroViewName, lite.Avatar, lite.Act, lite.Chapter, lite.Residence,
                lite.CitiesNumber, lite.Year, lite.Month, lite.File, lite.Picture, lite.CustomAvatars
            };
            // Null counts as empty on both sides, so null against "" is no change; changed is only
            // ever raised here, never cleared, so one flag can gather several slots.
            if (!values.Select(va => va ?? "").SequenceEqual(olds.Select(ol => ol ?? "")))
            {
                changed = true;
            }
            lite.English = values[0];
            lite.Title = values[1];
            lite.HeroName = values[2];
            lite.HeroViewName = values[3];
            lite.Avatar = values[4];
            lite.Act = values[5];
            lite.Chapter = values[6];
            lite.Residence = values[7];
            lite.CitiesNumber = values[8];
            lite.Year = values[9];
            lite.Month = values[10];
            lite.File = values[11];
            lite.Picture = values[12];
            lite.CustomAvatars = values[13];
            // The create time is set only the first time; the file names are rewritten on every
            // call.
            if (lite.DataFileLite == null)
            {
                lite.DataFileLite = new DataFileLite() { CreateTime = DateTime.Now.ToSeasonDateTime() };
            }
            lite.DataFileLite.FileNames = new[] { file, picture };
            lite.GameDataLoadState = GameDataLoadState.Complete;
        }

        #endregion

        #region 云端同步

        /// <summary>
        /// Works out the cloud status of the current scene again. The server is asked when force is
        /// set or it has not been asked yet; otherwise the last answer is compared with the files.
        /// </summary>
        public static void InitCloudStatus(bool force = false)
        {
            // Read through the getter, so no login, no pack, or a Working status returns here with
            // the status untouched.
            CloudStatus status = CurrentCloudStatus;
            if (status == CloudStatus.NeedLogin || status == CloudStatus.CloudSave || status == CloudStatus.Working)
            {
                return;
            }
            // Decided before the task starts, so the task follows this call's choice even if
            // serverSummary changes meanwhile.
            bool fetch = force || serverSummary == null;
            // Set before the task starts, so screens show Prepare until the task has finished.
            cloudStatus = CloudStatus.Prepare;
            if (fetch)
            {
                SummaryMessage = "Loading";
            }
            new SeasonTask(() =>
            {
                try
                {
                    if (fetch)
                    {
                        string err = "", msg = "";
                        // GetList asks for the account's records. When no result comes back, an
                        // empty err reads as Unavailable and a filled one as Error.
                        Summary result = SeasonTools.SeasonMessage(new Summary()
                        {
                            UserIdentity = SeasonTools.GetUserIdentity(),
                            SummaryStatus = "GetList"
                        }, null, ref err, ref msg) as Summary;
                        if (result == null)
                        {
                            SummaryMessage = "Error";
                            cloudStatus = string.IsNullOrEmpty(err) ? CloudStatus.Unavailable : CloudStatus.Error;
                            return;
                        }
                        // Assigned outside summaryLock; ComputeCloudStatus below reads it under
                        // the lock.
                        serverSummary = result;
                        SummaryMessage = "";
                    }
                    lock (summaryLock)
                    {
                        ComputeCloudStatus();
                    }
                }
                catch (Exception ex)
                {
                    // Any throw, including one while hashing files in ComputeCloudStatus, ends in
                    // Error and a warning report.
                    cloudStatus = CloudStatus.Error;
                    WebTools.TakeWarnMsg("云端状态获取失败:" + CurrentCloudStatusScene, "InitCloudStatus:", ex);
                }
            }).Start();
        }

        /// <summary>
        /// Called every frame by the screens that sync: follows the screen on top and picks up a
        /// login or a CloudSave pack that came since the status was worked out.
        /// </summary>
        public static void ProcessCloudStatus()
        {
            CloudStatusScene scene = CurrentCloudStatusScene;
            // The General screen is checked first, then Save, then Battle; with none of them open,
            // the scene stays as it was.
            if (GeneralGameScreen.Current != null)
            {
                scene = CloudStatusScene.General;
            }
            else if (SaveGameScreen.Current != null)
            {
                scene = CloudStatusScene.Save;
            }
            else if (BattleGameScreen.Current != null)
            {
                scene = CloudStatusScene.Battle;
            }
            // A new scene is recomputed without a fetch unless the server has never been asked.
            if (scene != CurrentCloudStatusScene)
            {
                CurrentCloudStatusScene = scene;
                InitCloudStatus(false);
            }
            else if ((cloudStatus == CloudStatus.NeedLogin || cloudStatus == CloudStatus.CloudSave) && CurrentCloudStatus == CloudStatus.Prepare)
            {
                // Login or the pack came after the status was last set: the field still holds
                // NeedLogin or CloudSave while the getter says Prepare. InitCloudStatus then
                // writes Prepare into the field, so this branch runs only once.
                InitCloudStatus(false);
            }
        }

        /// <summary>
        /// Replaces the local files and entries of the current scene with the cloud's.
        /// </summary>
        public static void SummaryServerDownload()
        {
            // Runs on a SeasonTask, so the call returns at once.
            StartSync(false);
        }

        /// <summary>
        /// Replaces the cloud's files and entries of the current scene with the local ones.
        /// </summary>
        public static void SummaryLocalUpload()
        {
            StartSync(true);
        }

        public static string GetCurrentLocalStatus()
        {
            // Reflects the last ComputeCloudStatus, not the files as they are at this moment.
            return "本地：" + localFileCount + "个文件，" + (localChanged ? "有改动尚未保存至云端。" : "与上次同步时一致。");
        }

        public static string GetCurrentServerStatus()
        {
            // No record, or a record with no server time, reads as an empty cloud.
            ExtraLite record = SceneRecord(serverSummary, CurrentCloudStatusScene);
            if (record == null || record.DataFileLite == null || string.IsNullOrEmpty(record.DataFileLite.ServerTime))
            {
                return "云端：尚无数据。";
            }
            return "云端：" + record.DataFileLite.FileNames.NullToEmptyArray().Length + "个文件，保存于" + record.DataFileLite.ServerTime
                + (serverChanged ? "，有本机尚未读取的数据。" : "。");
        }

        static void StartSync(bool upload)
        {
            // Captured now, so switching screens during the sync does not change which scene is
            // synced or which task slot is cleared.
            CloudStatusScene scene = CurrentCloudStatusScene;
            SeasonTask task = null;
            // Declared first so that the lambda can hand its own task to Upload or Download for
            // progress reports.
            task = new SeasonTask(() =>
            {
                try
                {
                    SummaryMessage = "Loading";
                    if (upload)
                    {
                        Upload(scene, task);
                    }
                    else
                    {
                        Download(scene, task);
                    }
                    SummaryMessage = "";
                }
                catch (Exception ex)
                {
                    SummaryMessage = "Error";
                    // On failure the status goes back to PreCloudStatus rather than being
                    // recomputed.
                    cloudStatus = PreCloudStatus;
                    WebTools.TakeWarnMsg("云端同步失败:" + scene, upload ? "SummaryLocalUpload:" : "SummaryServerDownload:", ex);
                }
                // Reached on both success and failure, clearing the scene's task slot.
                SetSceneTask(scene, null);
            });
            // Progress is 0 before the task is registered and started, so anyone reading the
            // scene's task first sees 0.
            task.ParamArray = new[] { "0" };
            SetSceneTask(scene, task);
            task.Start();
        }

        static void Upload(CloudStatusScene scene, SeasonTask task)
        {
            List<string> names;
            // The lock is held only while the names are listed; the files are read afterwards
            // without it.
            lock (summaryLock)
            {
                names = SceneFiles(scene);
            }
            string[] datas = new string[names.Count];
            string[] hashes = new string[names.Count];
            for (int i = 0; i < names.Count; i++)
            {
                byte[] bytes = SeasonBase.Current.GetUserFile(names[i]).ToArray();
                datas[i] = Convert.ToBase64String(bytes);
                hashes[i] = Hash(bytes);
                // Reading the files covers 0 to 80 percent; 5 files report 16, 32, 48, 64 and 80.
                // With no files, the loop never divides by zero.
                task.ParamArray = new[] { ((i + 1) * 80 / names.Count).ToString() };
            }
            // Update sends the whole scene: every present file as base64, plus the scene's entry
            // lists copied in below.
            Summary request = new Summary()
            {
                UserIdentity = SeasonTools.GetUserIdentity(),
                SummaryStatus = "Update",
                ExtraList = new List<ExtraLite>()
                {
                    new ExtraLite() { English = RecordPrefix + scene, DataFileLite = new DataFileLite() { FileNames = names.ToArray(), BinaryDatas = datas } }
                }
            };
            lock (summaryLock)
            {
                // The request gets the local lists of this scene, including entries still marked
                // Del.
                CopySceneLists(LocalSummary, request, scene);
            }
            Summary result = Exchange(request);
            // The reply has to carry the scene record: without it this line throws, and StartSync
            // reports the failure. Its ServerTime becomes the sync mark on both sides.
            string serverTime = SceneRecord(result, scene).DataFileLite.ServerTime;
            lock (summaryLock)
            {
                serverSummary = serverSummary ?? new Summary();
                // The local record keeps the hashes in BinaryDatas for ComputeCloudStatus; the
                // cloud copy keeps only names and time.
                SetRecord(LocalSummary, scene, names.ToArray(), hashes, serverTime);
                SetRecord(serverSummary, scene, names.ToArray(), null, serverTime);
                // Deletions have reached the cloud; what is left is in step with it.
                foreach (var lites in SceneLists(LocalSummary, scene))
                {
                    lites.RemoveAll(li => li.DataFileLite != null && li.DataFileLite.Action == "Del");
                    lites.Where(li => li.DataFileLite != null).ToList().ForEach(li =>
                    {
                        li.DataFileLite.Action = "";
                        li.DataFileLite.ServerTime = serverTime;
                    });
                }
                SaveLocalSummary();
                // With the hashes just stored and the times equal, unchanged files give no change
                // on either side.
                ComputeCloudStatus();
            }
            task.ParamArray = new[] { "100" };
        }

        static void Download(CloudStatusScene scene, SeasonTask task)
        {
            // GetOne asks for a single scene record together with its file contents.
            Summary result = Exchange(new Summary()
            {
                UserIdentity = SeasonTools.GetUserIdentity(),
                SummaryStatus = "GetOne",
                ExtraList = new List<ExtraLite>() { new ExtraLite() { English = RecordPrefix + scene } }
            });
            // A reply without the scene record throws here, and StartSync catches it.
            DataFileLite record = SceneRecord(result, scene).DataFileLite;
            string[] names = record.FileNames.NullToEmptyArray();
            string[] hashes = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // In a server reply BinaryDatas holds base64 file contents, one per name in the
                // same order; in the local record the same field holds hashes.
                byte[] bytes = Convert.FromBase64String(record.BinaryDatas[i]);
                // Files are written one by one as decoded; a failure partway leaves the earlier
                // files replaced and the summary as it was.
                SeasonBase.Current.SaveUserFile(names[i], bytes);
                hashes[i] = Hash(bytes);
                task.ParamArray = new[] { ((i + 1) * 80 / names.Length).ToString() };
            }
            lock (summaryLock)
            {
                // The reply's entry lists replace the local ones for this scene.
                CopySceneLists(result, LocalSummary, scene);
                serverSummary = serverSummary ?? new Summary();
                SetRecord(LocalSummary, scene, names, hashes, record.ServerTime);
                SetRecord(serverSummary, scene, names, null, record.ServerTime);
                SaveLocalSummary();
                ComputeCloudStatus();
            }
            // Downloaded generals take effect at once by reloading user game data, when base game
            // data is loaded.
            if (scene == CloudStatusScene.General && Session.GameData != null)
            {
                Session.InitGameDataUser();
            }
            task.ParamArray = new[] { "100" };
        }

        /// <summary>
        /// On failure err and msg go into the exception, which StartSync catches and reports.
        /// </summary>
        static Summary Exchange(Summary request)
        {
            string err = "", msg = "";
            Summary result = SeasonTools.SeasonMessage(request, null, ref err, ref msg) as Summary;
            if (result == null)
            {
                throw new Exception(err + " " + msg);
            }
            return result;
        }

        /// <summary>
        /// Compares the scene's files with the record of the last sync, and the cloud's time with
        /// the one recorded then.
        /// </summary>
        static void ComputeCloudStatus()
        {
            // Hashes every present file of the scene on each call, so its cost grows with the
            // files' sizes.
            CloudStatusScene scene = CurrentCloudStatusScene;
            List<string> names = SceneFiles(scene);
            string[] hashes = names.Select(na => Hash(SeasonBase.Current.GetUserFile(na).ToArray())).ToArray();
            ExtraLite local = SceneRecord(LocalSummary, scene);
            ExtraLite server = SceneRecord(serverSummary, scene);
            localFileCount = names.Count;
            // With no local record, any present file counts as a change; with one, the names
            // (sorted by SceneFiles) and the hashes must match in order.
            localChanged = local == null ? names.Count > 0
                : !(names.SequenceEqual(local.DataFileLite.FileNames.NullToEmptyArray()) && hashes.SequenceEqual(local.DataFileLite.BinaryDatas.NullToEmptyArray()));
            // A missing record or time reads as "": a cloud time with no local record counts as a
            // server change, and both absent counts as none.
            serverChanged = (server == null ? "" : server.DataFileLite.ServerTime ?? "") != (local == null ? "" : local.DataFileLite.ServerTime ?? "");
            // The two flags give four states: both set gives LocalServerReady, local only
            // LocalReady, server only ServerReady, and neither Already.
            if (localChanged)
            {
                cloudStatus = serverChanged ? CloudStatus.LocalServerReady : CloudStatus.LocalReady;
            }
            else
            {
                cloudStatus = serverChanged ? CloudStatus.ServerReady : CloudStatus.Already;
            }
        }

        /// <summary>
        /// The user files that make up a scene, as far as they are there.
        /// </summary>
        static List<string> SceneFiles(CloudStatusScene scene)
        {
            List<string> names = new List<string>();
            if (scene == CloudStatusScene.General)
            {
                // GameDataUser.jso, the listed portraits, and the custom portraits of generals
                // that are not marked Del.
                names.Add("GameDataUser.jso");
                names.AddRange(LocalSummary.AvatarList.Select(av => av.English));
                names.AddRange(LocalSummary.GeneralList.Where(ge => ge.DataFileLite == null || ge.DataFileLite.Action != "Del").Select(ge => ge.Avatar)
                    .Where(av => av != null && av.StartsWith("Avatar")));
            }
            else if (scene == CloudStatusScene.Save)
            {
                foreach (GameDataExpandLite lite in LocalSummary.HeroList.Concat(LocalSummary.BattleList).Where(li => !string.IsNullOrEmpty(li.File)))
                {
                    // Each slot brings its data, its picture and a .bin file: Hero-1.jso also
                    // lists Hero-1.jpg and Hero-1.bin, followed by its custom portraits.
                    names.AddRange(new[] { lite.File, lite.Picture, lite.File.Replace(".jso", ".bin") });
                    // An empty CustomAvatars splits into one "" entry, which the filter below
                    // drops.
                    names.AddRange((lite.CustomAvatars ?? "").Split(','));
                }
            }
            else
            {
                foreach (GameDataExpandLite lite in LocalSummary.CreateBattleList.Concat(LocalSummary.DownBattleList)
                    .Where(li => li.DataFileLite == null || li.DataFileLite.Action != "Del"))
                {
                    // Own and downloaded battles not marked Del bring their expand and extend
                    // files, their File, Picture and Detail, and any names in their file record.
                    names.AddRange(new[] { "GameDataExpand-" + lite.English + ".jso", "GameDataExtend-" + lite.English + ".jso", lite.File, lite.Picture, lite.Detail });
                    if (lite.DataFileLite != null)
                    {
                        names.AddRange(lite.DataFileLite.FileNames.NullToEmptyArray());
                    }
                }
                names.AddRange(LocalSummary.ExtendList.Select(ex => ex.File));
            }
            // Empty names are dropped and duplicates merged, and the ordinal sort keeps names and
            // hashes in the same order on every call.
            names = names.Where(na => !string.IsNullOrEmpty(na)).Distinct().OrderBy(na => na, StringComparer.Ordinal).ToList();
            bool[] exist = SeasonBase.Current.UserFileExist(names.ToArray());
            // Names whose file is missing are left out, so a listed but absent file is neither
            // uploaded nor counted.
            return names.Where((na, i) => exist[i]).ToList();
        }

        /// <summary>
        /// The General scene has no entry lists here, so Upload has no Del entries to clear for it.
        /// </summary>
        static List<List<GameDataExpandLite>> SceneLists(Summary summary, CloudStatusScene scene)
        {
            if (scene == CloudStatusScene.Save)
            {
                return new List<List<GameDataExpandLite>>() { summary.HeroList, summary.BattleList };
            }
            if (scene == CloudStatusScene.Battle)
            {
                return new List<List<GameDataExpandLite>>() { summary.CreateBattleList, summary.DownBattleList };
            }
            return new List<List<GameDataExpandLite>>();
        }

        /// <summary>
        /// Lists are assigned, not copied: where a list is not null, both summaries end up holding
        /// the same list object.
        /// </summary>
        static void CopySceneLists(Summary from, Summary to, CloudStatusScene scene)
        {
            if (scene == CloudStatusScene.General)
            {
                to.GeneralList = from.GeneralList.NullToEmptyList();
                to.AvatarList = from.AvatarList.NullToEmptyList();
            }
            else if (scene == CloudStatusScene.Save)
            {
                to.HeroList = from.HeroList.NullToEmptyList();
                to.BattleList = from.BattleList.NullToEmptyList();
            }
            else
            {
                to.CreateBattleList = from.CreateBattleList.NullToEmptyList();
                to.DownBattleList = from.DownBattleList.NullToEmptyList();
                to.ExtendList = from.ExtendList.NullToEmptyList();
            }
        }

        static ExtraLite SceneRecord(Summary summary, CloudStatusScene scene)
        {
            // Records without DataFileLite are skipped, so callers read DataFileLite without a
            // null check.
            return summary == null ? null : summary.ExtraList.NullToEmptyList().FirstOrDefault(ex => ex.English == RecordPrefix + scene && ex.DataFileLite != null);
        }

        static void SetRecord(Summary summary, CloudStatusScene scene, string[] names, string[] hashes, string serverTime)
        {
            // Any earlier record of the scene is dropped first, so each summary holds at most one
            // record per scene.
            summary.ExtraList = summary.ExtraList.NullToEmptyList().Where(ex => ex.English != RecordPrefix + scene).ToList();
            summary.ExtraList.Add(new ExtraLite()
            {
                English = RecordPrefix + scene,
                DataFileLite = new DataFileLite() { FileNames = names, BinaryDatas = hashes, ServerTime = serverTime }
            });
        }

        static void SetSceneTask(CloudStatusScene scene, SeasonTask task)
        {
            if (scene == CloudStatusScene.General)
            {
                GeneralSeasonTask = task;
            }
            else if (scene == CloudStatusScene.Save)
            {
                SaveSeasonTask = task;
            }
            else
            {
                BattleSeasonTask = task;
            }
        }

        static string Hash(byte[] bytes)
        {
            // SHA-256 of the bytes as base64; SetRecord stores these in the local record, and
            // ComputeCloudStatus compares them.
            return Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(bytes));
        }

        #endregion
    }
}
