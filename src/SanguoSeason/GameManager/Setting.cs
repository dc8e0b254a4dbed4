/*
 * Holds the player's stored preferences and progress as one static instance, loaded from and
 * written back to the JSON file Setting.config. Init must run before Current is read. It loads the
 * file when the platform reports that it exists, fills in any missing values through Prepare, and
 * saves at once so the defaults reach disk. If no file exists or loading fails, a fresh instance
 * gets the same defaults and is saved. Save writes whatever Current holds at the time it is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SanguoSeason.Tools;
using SeasonContracts;

namespace SanguoSeason.GameManager
{
    /// <summary>
    /// Only members marked DataMember go into the file; the static Current field is not part of the
    /// stored data.
    /// </summary>
    [DataContract]
    public class Setting
    {
        [DataMember]
        public string UserGuid { get; set; }

        [DataMember]
        public string DeviceID { get; set; }

        [DataMember]
        public string Language { get; set; }

        /// <summary>
        /// These ints are nullable so Prepare can tell a value missing from the file apart from a
        /// stored zero, and give defaults only to the missing ones.
        /// </summary>
        [DataMember]
        public int? MusicVolume { get; set; }

        [DataMember]
        public int? SoundVolume { get; set; }

        [DataMember]
        public string DisplayMode { get; set; }

        [DataMember]
        public string Resolution { get; set; }

        [DataMember]
        public string NickName { get; set; }

        [DataMember]
        public NewsBoard NewsBoard { get; set; }

        [DataMember]
        public int? LoadIndex { get; set; }

        [DataMember]
        public string LastChatTime { get; set; }

        [DataMember]
        public int? UserScore { get; set; }

        [DataMember]
        public int? SeasonAct { get; set; }

        [DataMember]
        public string UnknownTexts { get; set; }

        /// <summary>
        /// StoryIndex and Credit are not nullable, and Prepare gives them no default; a fresh
        /// instance starts them at 0.
        /// </summary>
        [DataMember]
        public int StoryIndex { get; set; }

        [DataMember]
        public Dictionary<string, int> AvatarCount { get; set; }

        [DataMember]
        public string[] CreditTrans { get; set; }

        [DataMember]
        public int Credit { get; set; }

        /// <summary>
        /// Shared by the whole program; it is null until Init assigns it.
        /// </summary>
        public static Setting Current;

        public static void Init()
        {
            try
            {
                string fileName = "Setting.config";
                // UserFileExist takes an array of names and returns one flag per name, so index 0
                // answers for Setting.config.
                bool[] array = SeasonBase.Current.UserFileExist(new string[]
				{
					fileName
				});

                if (array[0])
                {
                    // Any failure while reading or preparing is swallowed here; if the read
                    // throws, the null check after the outer catch builds a fresh instance.
                    try
                    {
                        Setting.Current = SimpleSerializer.DeserializeJsonFile<Setting>(fileName, true, false, true);
                        Setting.Prepare();
                        // Saving right after Prepare writes newly filled defaults, such as a
                        // generated UserGuid, back to the file so they stay the same on the next
                        // start.
                        Setting.Save();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when the existence check itself throws; the warning is logged and
                // start-up continues with defaults below.
                WebTools.TakeWarnMsg("初始用户设置失败:Setting.config", "Init:", e);
            }
            // Covers a missing file, an unreadable file and a failed existence check alike.
            if (Setting.Current == null)
            {
                Setting.Current = new Setting();
                Setting.Prepare();
                Setting.Save();
            }
            // On iOS the session resolution is set to the preferred resolution after Prepare,
            // replacing whatever Prepare copied from the settings.
            if (Season.PlatForm == PlatForm.iOS)
            {
                var resolution = Season.PreferResolution;
                Session.Resolution = resolution;
                Session.RealResolution = resolution;
            }
        }

        public static void Save()
        {
            // Must match the name Init reads, or saved settings would not be found on the next
            // start.
            string fileName = "Setting.config";
            SimpleSerializer.SerializeJsonFile<Setting>(Setting.Current, fileName, false, true);
        }

        /// <summary>
        /// Fills each absent value on Current with a default in place, leaving stored values
        /// untouched; does nothing when Current is null.
        /// </summary>
        private static void Prepare()
        {
            if (Setting.Current != null)
            {
                if (string.IsNullOrEmpty(Setting.Current.UserGuid))
                {
                    Setting.Current.UserGuid = Guid.NewGuid().ToString();
                }
                if (string.IsNullOrEmpty(Setting.Current.DeviceID))
                {
                    Setting.Current.DeviceID = SeasonBase.Current.GetDeviceID();
                }
                if (string.IsNullOrEmpty(Setting.Current.DisplayMode))
                {
                    Setting.Current.DisplayMode = SeasonBase.Current.PreferFullMode;
                }
                // Defaults are music 30, sound 50, SeasonAct 1, and 0 for LoadIndex and UserScore.
                if (!Setting.Current.MusicVolume.HasValue)
                {
                    Setting.Current.MusicVolume = new int?(30);
                }
                if (!Setting.Current.SoundVolume.HasValue)
                {
                    Setting.Current.SoundVolume = new int?(50);
                }
                if (!Setting.Current.SeasonAct.HasValue)
                {
                    Setting.Current.SeasonAct = new int?(1);
                }
                if (!Setting.Current.LoadIndex.HasValue)
                {
                    Setting.Current.LoadIndex = new int?(0);
                }
                if (!Setting.Current.UserScore.HasValue)
                {
                    Setting.Current.UserScore = new int?(0);
                }
                if (string.IsNullOrEmpty(Setting.Current.Language))
                {
                    string userLanguage = "";
                    // If reading the platform language throws, the empty string stays and the
                    // language falls to "tw".
                    try
                    {
                        userLanguage = SeasonBase.Current.CurrentLanguage;
                    }
                    catch (Exception)
                    {
                    }
                    // The match ignores case: "zh-CN" becomes "zh-cn", which contains "cn" and
                    // selects "cn"; anything else, such as "zh-TW" or "en-US", selects "tw".
                    if (userLanguage.ToLower().Contains("cn"))
                    {
                        Setting.Current.Language = "cn";
                    }
                    else
                    {
                        Setting.Current.Language = "tw";
                    }
                }
                if (string.IsNullOrEmpty(Session.Resolution))
                {
                    Session.Resolution = Season.PreferResolution;
                }
                // This copies the stored or default resolution into the session.
                string resolution = Setting.Current.Resolution;
                Session.Resolution = resolution;
                Session.RealResolution = resolution;
                // After this, callers can add to AvatarCount without checking for null.
                if (Setting.Current.AvatarCount == null)
                {
                    Setting.Current.AvatarCount = new Dictionary<string, int>();
                }
            }
        }
    }
}
