using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SeasonContracts;

namespace SanguoSeason.Tools
{
    /// <summary>
    /// The player's identity and the calls to the game's server (status, account, chat, rank and
    /// record exchange, reports), market packages and small layout helpers.
    /// </summary>
    public static class SeasonTools
    {
        public enum LoginStatus
        {
            AccountNotExist,
            PassWordError,
            AccountNotActive,
            LoginFailured
        }

        public enum RegStatus
        {
            UserNameExist,
            EmailExist,
            Success
        }

        /// <summary>
        /// True while RefreshGameUser waits for the server.
        /// </summary>
        public static bool isProcessing = false;

        #region 身份与服务

        /// <summary>
        /// This device and build, plus the account of the current user when there is one.
        /// </summary>
        public static UserIdentity GetUserIdentity()
        {
            UserIdentity identity = new UserIdentity()
            {
                Guid = Setting.Current != null ? Setting.Current.UserGuid : "",
                DeviceId = Setting.Current != null && !string.IsNullOrEmpty(Setting.Current.DeviceID) ? Setting.Current.DeviceID : SeasonBase.Current.GetDeviceID(),
                Product = SeasonBase.Product,
                Platform = Season.PlatForm.ToString(),
                Channel = SeasonBase.Current.Channel,
                Version = SeasonBase.GameVersion,
                UserName = ""
            };
            if (Session.GameUser != null && Session.GameUser.UserIdentity != null)
            {
                identity.UserID = Session.GameUser.UserIdentity.UserID;
                identity.UserName = Session.GameUser.UserIdentity.UserName ?? "";
                identity.Contact = Session.GameUser.UserIdentity.Contact;
            }
            return identity;
        }

        /// <summary>
        /// Null when the server cannot be reached; the error goes to ex1 (kind) and ex2 (text).
        /// </summary>
        public static ServerStatus GetServerStatus(ClientStatus client, ref string ex1, ref string ex2)
        {
            try
            {
                return WebTools.Post(client, typeof(ServerStatus), null, null) as ServerStatus;
            }
            catch (Exception ex)
            {
                ex1 = ex.GetType().Name;
                ex2 = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// The account action named by request.Action. Returns the server's user on success, else
        /// null with the server's status code in status, or the transport error in warn.
        /// </summary>
        public static GameUser GameUserAction(GameUser request, ref string status, ref string warn)
        {
            try
            {
                GameUser result = WebTools.Post(request, typeof(GameUser), null, null) as GameUser;
                status = result.ResultStatus;
                if (status == RegStatus.Success.ToString())
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                warn = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Fetches the logged-in user again (silver and products) and keeps it.
        /// </summary>
        public static void RefreshGameUser()
        {
            if (Session.GameUser == null || !Session.GameUser.HasUserInfo(true))
            {
                return;
            }
            isProcessing = true;
            new SeasonTask(() =>
            {
                try
                {
                    string status = "", warn = "";
                    GameUser user = GameUserAction(new GameUser()
                    {
                        Action = SeasonContracts.GameUserAction.Info.ToString(),
                        UserIdentity = GetUserIdentity(),
                        PassWord = Session.GameUser.PassWord
                    }, ref status, ref warn);
                    if (user != null)
                    {
                        GameUserManager.SaveGameUser(user);
                    }
                }
                catch (Exception ex)
                {
                    SendErrMsg("RefreshGameUser", ex);
                }
                isProcessing = false;
            }).Start();
        }

        /// <summary>
        /// Sends a record (Market, ExpandDetail, Summary) and returns the server's record of the
        /// same type. payload is the package that goes with it (the market zip in base64). On
        /// failure: null, err holds the server's code (e.g. NotEnoughUserCredit) and msg is never
        /// empty. state is not used.
        /// </summary>
        public static object SeasonMessage(object request, string payload, ref string err, ref string msg, object state = null)
        {
            try
            {
                string query = null;
                Market market = request as Market;
                if (market != null && !string.IsNullOrEmpty(market.Search))
                {
                    query = "?search=" + Uri.EscapeDataString(market.Search);
                }
                object result = WebTools.Post(request, request.GetType(), payload, query);
                RecordBase record = result as RecordBase;
                if (record != null && record.ResultStatus != RegStatus.Success.ToString())
                {
                    err = record.ResultStatus;
                    msg = string.IsNullOrEmpty(record.ErrorMsg) ? record.ResultStatus : record.ErrorMsg;
                    return null;
                }
                return result;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// The same exchange for callers that pass out arguments.
        /// </summary>
        public static object SeasonMessage(object request, string payload, out string err, out string msg)
        {
            err = "";
            msg = "";
            return SeasonMessage(request, payload, ref err, ref msg);
        }

        /// <summary>
        /// "" when the server took the line, else the reason.
        /// </summary>
        public static string AddToChats(Chat chat)
        {
            try
            {
                Chat result = WebTools.Post(chat, typeof(Chat), null, null) as Chat;
                return result.ResultStatus == RegStatus.Success.ToString() ? "" : result.ResultStatus;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The player's standing in the game being played; null when no game is loaded.
        /// </summary>
        public static GamerRank GetCurrentGamerRank()
        {
            if (Session.Singleton == null || Session.Singleton.GameDataExpand == null || !SeasonBase.SessionActive)
            {
                return null;
            }
            GameDataExpand gde = Session.Singleton.GameDataExpand;
            Country country = gde.Country;
            GeneralData hero = gde.BattleHero;
            CityData capital = country != null ? country.CapitalCityData : null;

            int chapterIndex = 0;
            if (gde.GameType == GameType.Hero && !string.IsNullOrEmpty(gde.CurrentChapter))
            {
                List<string> chapters = Session.SeasonActList.Where(act => act.ChapterArray != null)
                    .SelectMany(act => act.ChapterArray).Select(ch => ch.ChapterName).ToList();
                chapterIndex = chapters.IndexOf(gde.CurrentChapter) + 1;
            }
            int score = GamerRankManager.ComputeCurrentScore();

            GamerRank rank = new GamerRank()
            {
                UserIdentity = GetUserIdentity(),
                CreateTime = DateTime.Now,
                GameType = gde.GameType.ToString(),
                Act = gde.CurrentAct,
                Chapter = gde.CurrentChapter,
                Section = gde.CurrentSection,
                ChapterIndex = chapterIndex,
                HeroID = gde.HeroID,
                HeroEnglish = gde.BattleHeroName,
                HeroName = hero != null ? hero.ViewName : gde.BattleHeroName,
                BattleEnglish = gde.BattleName,
                BattleName = gde.Battle != null ? gde.Battle.Name : gde.Title,
                Year = gde.SeasonDate.Year.ToString(),
                Month = gde.SeasonDate.Month.ToString(),
                City = capital != null ? capital.ViewName : "",
                Credit = country != null ? country.Credit : 0,
                CitiesNumber = country != null && country.OwnCityList != null ? country.OwnCityList.Count : 0,
                CurrentScore = score,
                TotalScore = score,
                UserScore = (Setting.Current != null && Setting.Current.UserScore.HasValue ? Setting.Current.UserScore.Value : 0) + score,
                EndTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            if (ServerStatusManager.Current != null && ServerStatusManager.Current.GamerRankInfo != null)
            {
                rank.RankScore = Seasons.StatusManager.ComputeHeroBattleRank(ServerStatusManager.Current, rank);
            }
            return rank;
        }

        /// <summary>
        /// Sends the rank in the background; a null rank is passed over.
        /// </summary>
        public static void WriteGamerRank(GamerRank rank)
        {
            if (rank == null)
            {
                return;
            }
            new SeasonTask(() =>
            {
                try
                {
                    WebTools.Post(rank, typeof(GamerRank), null, null);
                }
                catch (Exception ex)
                {
                    WebTools.TakeWarnMsg("排行上传失败:" + ex.Message, "WriteGamerRank:");
                }
            }).Start();
        }

        public static void SendErrMsg(string where, Exception ex = null)
        {
            WebTools.Report("Error", where, ex);
        }

        #endregion

        #region 打包

        /// <summary>
        /// Packs the user files into the user file zipName; files that are not there are left out.
        /// Returns the size of the zip in bytes.
        /// </summary>
        public static long ZipFile(string zipName, string[] userFiles)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (string file in userFiles.Where(fi => SeasonBase.Current.UserFileExist(fi)[0]).Distinct())
                    {
                        using (Stream input = SeasonBase.Current.LoadUserFileStream(file))
                        using (Stream output = zip.CreateEntry(file).Open())
                        {
                            input.CopyTo(output);
                        }
                    }
                }
                byte[] bytes = ms.ToArray();
                SeasonBase.Current.SaveUserFile(zipName, bytes);
                return bytes.Length;
            }
        }

        /// <summary>
        /// Unpacks a zip from the user folder into the user folder.
        /// </summary>
        public static void UnZipFile(string zipUserFile)
        {
            using (Stream input = SeasonBase.Current.LoadUserFileStream(zipUserFile))
            using (ZipArchive zip = new ZipArchive(input, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(en => !string.IsNullOrEmpty(en.Name)))
                {
                    using (Stream stream = entry.Open())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        SeasonBase.Current.SaveUserFile(entry.Name, ms.ToArray());
                    }
                }
            }
        }

        #endregion

        #region 图像与布局

        public static void PreMultiplyAlphas(Texture2D texture)
        {
            Color[] data = new Color[texture.Width * texture.Height];
            texture.GetData(data);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Color.FromNonPremultiplied(data[i].ToVector4());
            }
            texture.SetData(data);
        }

        /// <summary>
        /// Where a box of size sits when centred in the area that starts at origin.
        /// </summary>
        public static Vector2 ComputerCenterPos(Vector2 origin, Vector2 area, Vector2 size)
        {
            return origin + (area - size) / 2;
        }

        /// <summary>
        /// Top-left corner of a width x height box centred on the screen (also as 357.ComputeCenterBasePosition()).
        /// </summary>
        public static Vector2 ComputeCenterBasePosition(this int width, int height = 0)
        {
            return ComputeCenterBasePosition(new Vector2(width, height), true, true);
        }

        /// <summary>
        /// Centres the box on the screen along the axes asked for; the other axis stays 0.
        /// </summary>
        public static Vector2 ComputeCenterBasePosition(Vector2 size, bool centerX, bool centerY)
        {
            return new Vector2(centerX ? (GameScreens.GameScreen.SWidth - size.X) / 2 : 0,
                centerY ? (GameScreens.GameScreen.SHeight - size.Y) / 2 : 0);
        }

        /// <summary>
        /// A row of count positions from (x, y), step pixels apart.
        /// </summary>
        public static Vector2[] ComputeAreaPosition(int x, int y, int count, int step)
        {
            Vector2[] positions = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                positions[i] = new Vector2(x + i * step, y);
            }
            return positions;
        }

        /// <summary>
        /// Centres a line of Chinese text, whose glyphs are all as wide as the font is high (24 at
        /// scale 1; half that when halfWidth).
        /// </summary>
        public static Vector2 ComputerChineseCenterPos(string text, bool halfWidth, float scale, bool centerX, bool centerY)
        {
            float glyph = (halfWidth ? 12 : 24) * scale;
            return ComputeCenterBasePosition(new Vector2((text ?? "").Length * glyph, glyph), centerX, centerY);
        }

        /// <summary>
        /// The scale that makes width x height fit into maxWidth x maxHeight.
        /// </summary>
        public static float AutoSetScale(int width, int height, int maxWidth, int maxHeight)
        {
            return Math.Min((float)maxWidth / width, (float)maxHeight / height);
        }

        public static bool IsPosInArea(Vector2 origin, int width, int height, Vector2 pos)
        {
            return pos.X >= origin.X && pos.X <= origin.X + width && pos.Y >= origin.Y && pos.Y <= origin.Y + height;
        }

        #endregion
    }
}
