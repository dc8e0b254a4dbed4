/*
 * Builds GameUser records from separate fields or from a delimited text row, runs an automatic
 * login with the locally held user, and stores the result. AutoLogin sends the session user's
 * name, password and products with a fresh identity to SeasonTools.GameUserAction and passes any
 * non-null reply to SaveGameUser. SaveGameUser replaces Session.GameUser, keeps the previous Guid
 * and DeviceId when a previous user exists, keeps local credit and products in in-app pay mode,
 * then writes the user to a JSON file.
 */
using SeasonContracts;
using SanguoSeason.Tools;
using System;
using System.Linq;

namespace SanguoSeason.GameManager
{
    public static class GameUserManager
    {
        public static string AvatarLocal(this GameUser gameUser)
        {
            // The cut starts at the last '/', so the slash is kept: "a/b/c.png" gives "/c.png",
            // and a value with no slash comes back whole.
            return gameUser.Avatar.Substring(gameUser.Avatar.Contains('/') ? gameUser.Avatar.LastIndexOf('/') : 0);
        }

        public static GameUser GameUser(int userid, string username, string password, string userrole, string fullname, string nickname, string sex, string description, string email, string qq, string avatar, string createtime, string question, string answer, bool isactive, string accreditKey)
        {
            return new GameUser
            {
                UserIdentity = new UserIdentity { UserID = userid, UserName = username, Contact = email },
                PassWord = password,
                UserRole = userrole,
                FullName = fullname,
                NickName = nickname,
                Sex = sex,
                Description = description,
                QQ = qq,
                Avatar = avatar,
                CreateTime = DateTime.TryParse(createtime, out DateTime created) ? created : DateTime.Now,
                IsActive = isactive
            };
        }

        public static GameUser GameUser(string row)
        {
            // Fields are split on ";|" in the order id, name, password, role, contact, avatar and
            // optional description; with fewer than six fields the indexing throws, and a
            // non-numeric id makes int.Parse throw.
            string[] values = row.Split(new string[] { ";|" }, StringSplitOptions.None);

            return new GameUser
            {
                UserIdentity = new UserIdentity { UserID = int.Parse(values[0]), UserName = values[1], Contact = values[4] },
                PassWord = values[2],
                UserRole = (values[3]),
                Avatar = (values[5]),
                Description = (values.Length > 6 ? values[6] : "")
            };
        }
        /// <summary>
        /// 启动后自动登陆
        /// </summary>
        public static void AutoLogin()
        {
            // 本地获取身份
            if (Session.GameUser != null && Session.GameUser.HasUserInfo(true))
            {
                string loginResult = "";
                string systemMessage = "";
                // The identity comes fresh from SeasonTools, and only the user name is copied from
                // the session.
                var currentUserIdentity = SeasonTools.GetUserIdentity();

                currentUserIdentity.UserName = Session.GameUser.UserIdentity.UserName;

                    var gameUser = SeasonTools.GameUserAction(
                        new GameUser()
                        {
                            Action = GameUserAction.LoginAuto.ToString(),
                            UserIdentity = currentUserIdentity,
                            PassWord = Session.GameUser.PassWord,
                            Products = Session.GameUser.Products
                        }, ref loginResult, ref systemMessage);
                // On a null reply the session user stays as it was.
                if (gameUser != null)
                {
                    SaveGameUser(gameUser);
                }
            }

        }

        public static void SaveGameUser(GameUser newUser)
        {
            // The old values are captured here because the next assignment to Session.GameUser
            // replaces them.
            string localCredit = "", localProducts = "";
            UserIdentity localUserIdentity = null;
            if (Session.GameUser != null)
            {
                localCredit = Session.GameUser.Credit;
                localProducts = Session.GameUser.Products;
                localUserIdentity = Session.GameUser.UserIdentity;
            }
            

            Session.GameUser = newUser;

            if (SummaryManager.LocalSummary != null)
            {
                SummaryManager.LocalSummary.UserIdentity = Session.GameUser.UserIdentity;
            }
            // UserIdentity
            if (localUserIdentity != null)
            {
                // The device-side Guid and DeviceId from the previous identity override whatever
                // the new user carries.
                Session.GameUser.UserIdentity.Guid = localUserIdentity.Guid;
                Session.GameUser.UserIdentity.DeviceId = localUserIdentity.DeviceId;
            }
            // 应用内购买模式下保留本地的积分和购买记录
            if (SeasonBase.Product != "CreatorsSeason" && SeasonBase.Current.PayMode == SeasonPayMode.InApp)
            {
                Session.GameUser.Credit = localCredit;
                Session.GameUser.Products = localProducts;
            }
            SimpleSerializer.SerializeJsonFile<GameUser>(Session.GameUser, "GameUser.jso", true, true);
        }
    }
}
