/*
 * Holds the latest ServerStatus in static fields and derives whether a newer game version exists
 * and whether the news differs from the copy in Setting. Refresh calls RequestServer when no
 * status is held, when its ClientTime can't be parsed, or when it is older than RefreshTime
 * minutes. RequestServer stores the reply, runs CheckNewsChange, then saves the newest news item;
 * on failure it still leaves Current non-null.
 */
using System;
using System.Linq;
using SeasonContracts;
using SanguoSeason.Tools;

namespace SanguoSeason.GameManager {
    public class ServerStatusManager {
        public static ServerStatus Current = new ServerStatus();
        private static float RefreshTime = 10; //刷新的间隔（分钟）
        public static bool HasNewVer=false;
        public static bool NewsChanged=false;
        public static string UpdatingStatus = "";

        /// <summary>
        /// An empty string comes back when the chosen news item is missing.
        /// </summary>
        public static string GetNewsBoard(bool fromSetting) {
            var item = fromSetting ?
                (Setting.Current != null ? Setting.Current.NewsBoard : null) :
                 ((Current != null && Current.NewsBoardList != null) ? Current.NewsBoardList.FirstOrDefault() : null);
            if (item != null) {
                return "最新版本：" +  item.Version + ", " + item.Status + "……\r\n" + item.Detail;
            }
            return "";
        }

        public static void CheckNewsChange() {
            HasNewVer = false;
            NewsChanged = false;

            //版本有变化
            var item = Current.NewsBoardList.FirstOrDefault();
            if (item != null) {
                // Dots are dropped and the rest is read as an integer, so "1.2.3" becomes 123; a
                // non-digit makes int.Parse throw, which RequestServer catches.
                int newestVer = int.Parse(item.Version.Replace(".", ""));
                int currentVer = int.Parse(SeasonBase.GameVersion.Replace(".", ""));
                if (item.Version != SeasonBase.GameVersion && newestVer>currentVer) {
                    HasNewVer = true;
                }
            }

            //news比较
            if (Setting.Current == null
                || ((Setting.Current.NewsBoard != null)
                && Current != null && Current.NewsBoardList != null
                && Current.NewsBoardList.FirstOrDefault() != null
                && Setting.Current.NewsBoard.Detail != Current.NewsBoardList.FirstOrDefault().Detail))
            {
                NewsChanged = true;
            }
        }

        public static string RequestServer() {
            Session.LoadRequestServerError = "";
            
            
            // Empty on success and "Failed" after the catch block runs.
            string returnVal = "";
			string ex1 = "";
			string ex2 = "";
            try {
				ClientStatus client = new ClientStatus() {
                    DeviceInfo = SeasonBase.Current.GetDeviceInfo(),
                    SystemInfo = SeasonBase.Current.GetSystemInfo(),
                    UserInfo = SeasonBase.Current.CurrentLanguage + " " + Session.Resolution,
                    CreateTime = DateTime.Now,
                    UserIdentity = SeasonTools.GetUserIdentity()
                };

                Current = SeasonTools.GetServerStatus(client, ref ex1,ref ex2);

                if (Current == null)
                    throw new Exception("Current=null"+ex2);
                // Stored as a string so Refresh can parse it to decide when the next request is
                // due.
                Current.ClientTime = client.CreateTime.ToSeasonDateTime();
                
                if (SeasonBase.Current.PayMode != PayMode.GooglePay) {
                    InAppPaymentBase.pricesLoaded = true;
                }

                // This must run before the new item is saved into Setting, or the compared details
                // would match and NewsChanged would stay false.
                CheckNewsChange();
                if (Setting.Current!=null)
                    Setting.Current.NewsBoard = Current.NewsBoardList.FirstOrDefault();
            } catch (Exception ex) {
                Session.LoadRequestServerError = returnVal ="Failed";
                if (Current == null)
                   Current = new SeasonContracts.ServerStatus();
                if (Current.GamerRankInfo == null) {
                   Current.GamerRankInfo = new SeasonContracts.GamerRankInfo();
                    
                }

                // The report's category is chosen by searching the combined ex1 and ex2 text.
                var err=ex1 + ex2;
                if(err.Contains("request timed out")){
                    SeasonTools.SendErrMsg("请求超时:"+err, ex);
                }
                else if(err.Contains("Current=null")){
                    SeasonTools.SendErrMsg("请求失败:", ex);
                }
                else
                    SeasonTools.SendErrMsg("请求意外:"+err, ex);
                
                
            }
            return returnVal;
        }

        public static void Refresh() {
            if (Current == null) {
                RequestServer();
                return;
            }
            
            DateTime clientTime;
            // If ClientTime can't be parsed, the request is made at once.
            if (DateTime.TryParse(Current.ClientTime, out clientTime)) {
                // With RefreshTime at 10, a status stamped 11 minutes ago is requested again; one
                // stamped 9 minutes ago is kept.
                if ((DateTime.Now - clientTime).TotalMinutes > RefreshTime) {
					RequestServer();
				}
            } else {
                RequestServer();
            }
            
        }

        
    }
}
