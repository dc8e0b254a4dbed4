// Stand-in for the game's own server, which is not to be had. A small HTTP server on 127.0.0.1
// that does the work for the calls the game makes: server status (news, ranks, chats, prices,
// params), accounts, silver and market battles bought with it, chat, gamer ranks, the battle
// market with its comments, files under /Docs, cloud saves, and error reports. The game posts the
// DataContract JSON of a record to /Season/<record type> (a payload may follow the JSON after a
// line break) and gets the same type back, with ResultStatus "Success" or a refusal code.
// Everything it keeps is in SeasonServer.json and the Docs and Cloud folders of its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using SeasonContracts;

namespace SeasonServer
{
    public class Server
    {
        const string StateFile = "SeasonServer.json";
        const string Success = "Success";

        readonly string dataFolder;
        readonly object stateLock = new object();
        HttpListener listener;

        public ServerState State { get; private set; }

        /// <summary>
        /// Takes up the state kept in dataFolder, or else the starting state beside the program.
        /// </summary>
        public Server(string dataFolder)
        {
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            string path = Path.Combine(dataFolder, StateFile);
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), StateFile);
            }
            State = File.Exists(path) ? Read<ServerState>(File.ReadAllText(path)) : new ServerState();
            State.FillLists();
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                if (context.Request.HttpMethod == "GET" && path.StartsWith("/Docs/"))
                {
                    ServeFile(context, path);
                }
                else if (context.Request.HttpMethod == "POST" && path.StartsWith("/Season/"))
                {
                    Answer(context, path.Substring("/Season/".Length));
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }

        void ServeFile(HttpListenerContext context, string path)
        {
            string[] parts = path.Substring(1).Split('/');
            string file = Path.Combine(new[] { dataFolder }.Concat(parts).ToArray());
            if (parts.Any(pa => pa == "" || pa == "." || pa == "..") || !File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            context.Response.ContentType = "application/octet-stream";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        void Answer(HttpListenerContext context, string action)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int line = body.IndexOf('\n');
            string json = line < 0 ? body : body.Substring(0, line);
            string payload = line < 0 ? "" : body.Substring(line + 1);
            object answer;
            lock (stateLock)
            {
                switch (action)
                {
                    case "ClientStatus":
                        answer = Status(Read<ClientStatus>(json), context.Request.RemoteEndPoint.Address.ToString());
                        break;
                    case "GameUser":
                        answer = UserAction(Read<GameUser>(json));
                        break;
                    case "Chat":
                        answer = AddChat(Read<Chat>(json));
                        break;
                    case "GamerRank":
                        answer = AddRank(Read<GamerRank>(json));
                        break;
                    case "Market":
                        answer = MarketAction(Read<Market>(json), payload, context.Request.QueryString["search"]);
                        break;
                    case "ExpandDetail":
                        answer = DetailAction(Read<ExpandDetail>(json));
                        break;
                    case "Summary":
                        answer = CloudAction(Read<Summary>(json));
                        break;
                    case "Record":
                        answer = Report(Read<Record>(json));
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        return;
                }
                if (action != "ClientStatus" && action != "Record")
                {
                    File.WriteAllText(Path.Combine(dataFolder, StateFile), Write(State));
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(Write(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        #region Status, chat, ranks, reports

        ServerStatus Status(ClientStatus client, string address)
        {
            UserIdentity identity = client.UserIdentity ?? new UserIdentity();
            identity.UserIP = address;
            GamerRankInfo rankInfo = Copy(State.GamerRankInfo);
            rankInfo.HeroRanks = TopRanks(true);
            rankInfo.BattleRanks = TopRanks(false);
            return new ServerStatus()
            {
                ServerTime = Now(),
                SeasonParams = State.SeasonParams,
                NewsBoardList = State.NewsBoardList.Where(nb => ForPlatform(nb.Platform, identity.Platform)).ToList(),
                PaymentList = State.PaymentList.Where(pa => pa.Enable && ForPlatform(pa.Platform, identity.Platform)).ToList(),
                GamePriceList = State.GamePriceList.Where(gp => gp.Enable).ToList(),
                GamePayList = State.GamePayList,
                GamerRankInfo = rankInfo,
                ChatList = State.Chats.Skip(Math.Max(0, State.Chats.Count - 50)).ToList(),
                UserIdentity = identity
            };
        }

        static bool ForPlatform(string platforms, string platform)
        {
            return string.IsNullOrEmpty(platforms) || platforms.Split(',').Any(pl => string.Equals(pl.Trim(), platform, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each player's best result per hero (or battle), best first, thirty at most.
        /// </summary>
        List<GamerRank> TopRanks(bool hero)
        {
            return State.Ranks.Where(ra => (ra.GameType == "Hero") == hero)
                .GroupBy(ra => ra.UserIdentity.UserName + "|" + ra.UserIdentity.Guid + "|" + (hero ? ra.HeroID : ra.BattleEnglish))
                .Select(gr => gr.OrderByDescending(ra => ra.RankScore).First())
                .OrderByDescending(ra => ra.RankScore).Take(30).ToList();
        }

        Chat AddChat(Chat chat)
        {
            if (chat.UserIdentity == null || string.IsNullOrWhiteSpace(chat.Content))
            {
                return new Chat() { ResultStatus = "EmptyContent", ErrorMsg = "EmptyContent" };
            }
            chat.UserIdentity.UserName = chat.UserIdentity.UserName ?? "";
            chat.RecordID = State.Chats.Select(ch => ch.RecordID).DefaultIfEmpty(0).Max() + 1;
            chat.CreateTime = DateTime.Now;
            chat.IsActive = true;
            chat.ResultStatus = Success;
            State.Chats.Add(chat);
            return chat;
        }

        GamerRank AddRank(GamerRank rank)
        {
            // The rank screen shows a hero's chapter as "第N篇 name".
            if (rank.UserIdentity == null || (rank.GameType == "Hero" && (rank.Chapter == null || !rank.Chapter.Contains("篇"))))
            {
                return new GamerRank() { ResultStatus = "IncompleteRank", ErrorMsg = "IncompleteRank" };
            }
            rank.CreateTime = DateTime.Now;
            rank.ResultStatus = Success;
            State.Ranks.Add(rank);
            return rank;
        }

        /// <summary>
        /// Errors and warnings of the game are kept in Reports.log.
        /// </summary>
        Record Report(Record record)
        {
            File.AppendAllText(Path.Combine(dataFolder, "Reports.log"), Write(record) + "\n");
            return new Record() { ResultStatus = Success };
        }

        #endregion

        #region Accounts

        GameUser UserAction(GameUser request)
        {
            UserIdentity identity = request.UserIdentity ?? new UserIdentity();
            GameUser user;
            string refusal;
            switch (request.Action)
            {
                case "Register":
                    if (string.IsNullOrWhiteSpace(identity.UserName) || string.IsNullOrEmpty(request.PassWord))
                    {
                        return Refuse(request, "LoginFailured");
                    }
                    if (State.Users.Any(us => SameName(us.UserIdentity.UserName, identity.UserName)))
                    {
                        return Refuse(request, "UserNameExist");
                    }
                    if (State.Users.Any(us => SameName(us.UserIdentity.Contact, identity.Contact)))
                    {
                        return Refuse(request, "EmailExist");
                    }
                    user = new GameUser()
                    {
                        UserIdentity = new UserIdentity()
                        {
                            UserID = State.Users.Select(us => us.UserIdentity.UserID).DefaultIfEmpty(0).Max() + 1,
                            UserName = identity.UserName.Trim(),
                            Contact = identity.Contact,
                            Guid = identity.Guid,
                            DeviceId = identity.DeviceId,
                            Product = identity.Product,
                            Platform = identity.Platform,
                            Channel = identity.Channel,
                            Version = identity.Version
                        },
                        PassWord = request.PassWord,
                        Description = "",
                        Avatar = "",
                        Score = "0",
                        Credit = "0",
                        Products = "",
                        IsActive = true,
                        CreateTime = DateTime.Now
                    };
                    State.Users.Add(user);
                    return Accept(request, user);
                case "Login":
                case "LoginAuto":
                    user = ByName(identity);
                    refusal = Check(user, request.PassWord);
                    return refusal != null ? Refuse(request, refusal) : Accept(request, user);
                case "Info":
                    user = ById(identity);
                    refusal = Check(user, request.PassWord);
                    return refusal != null ? Refuse(request, refusal) : Accept(request, user);
                case "Modify":
                    user = ById(identity);
                    refusal = Check(user, request.PassWord);
                    if (refusal != null)
                    {
                        return Refuse(request, refusal);
                    }
                    if (string.IsNullOrWhiteSpace(identity.UserName))
                    {
                        return Refuse(request, "LoginFailured");
                    }
                    if (State.Users.Any(us => us != user && SameName(us.UserIdentity.UserName, identity.UserName)))
                    {
                        return Refuse(request, "UserNameExist");
                    }
                    if (State.Users.Any(us => us != user && SameName(us.UserIdentity.Contact, identity.Contact)))
                    {
                        return Refuse(request, "EmailExist");
                    }
                    user.UserIdentity.UserName = identity.UserName.Trim();
                    user.UserIdentity.Contact = identity.Contact;
                    user.Description = request.Description;
                    return Accept(request, user);
                case "ChangePass":
                    user = ByName(identity);
                    refusal = Check(user, request.PassWord);
                    if (refusal != null || string.IsNullOrEmpty(request.PassWordNew))
                    {
                        return Refuse(request, refusal ?? "LoginFailured");
                    }
                    user.PassWord = request.PassWordNew;
                    return Accept(request, user);
                case "ResetPass":
                    user = ByName(identity);
                    if (user == null)
                    {
                        return Refuse(request, "AccountNotExist");
                    }
                    if (!SameName(user.UserIdentity.Contact, identity.Contact) || string.IsNullOrEmpty(request.PassWordNew))
                    {
                        return Refuse(request, "LoginFailured");
                    }
                    user.PassWord = request.PassWordNew;
                    return Accept(request, user);
                case "ChangeAvatar":
                    user = ById(identity);
                    refusal = Check(user, request.PassWord);
                    string avatar = Path.GetFileName(request.Avatar ?? "");
                    if (refusal != null || avatar == "" || string.IsNullOrEmpty(request.BinaryData))
                    {
                        return Refuse(request, refusal ?? "LoginFailured");
                    }
                    string avatarFolder = Path.Combine(dataFolder, "Docs", "Images", "Avatar");
                    Directory.CreateDirectory(avatarFolder);
                    File.WriteAllBytes(Path.Combine(avatarFolder, avatar), Convert.FromBase64String(request.BinaryData));
                    user.Avatar = avatar;
                    return Accept(request, user);
                case "ConsumeCredit":
                    user = ById(identity);
                    refusal = Check(user, request.PassWord);
                    if (refusal != null)
                    {
                        return Refuse(request, refusal);
                    }
                    int amount;
                    if (!int.TryParse(request.Credit, out amount) || amount <= 0)
                    {
                        return Refuse(request, "WrongNumber");
                    }
                    if (Credit(user) < amount)
                    {
                        return Refuse(request, "NotEnoughUserCredit");
                    }
                    user.Credit = (Credit(user) - amount).ToString();
                    return Accept(request, user);
                case "BuyBattle":
                    user = ById(identity);
                    refusal = Check(user, request.PassWord);
                    if (refusal != null)
                    {
                        return Refuse(request, refusal);
                    }
                    GameDataExpandLite battle = State.Markets.FirstOrDefault(ma => ma.English == request.Products);
                    if (battle == null)
                    {
                        return Refuse(request, "NotExist");
                    }
                    if (!Owns(user, battle))
                    {
                        int price = Silver(battle.Money);
                        if (Credit(user) < price)
                        {
                            return Refuse(request, "NotEnoughUserCredit");
                        }
                        user.Credit = (Credit(user) - price).ToString();
                        user.Products = string.IsNullOrEmpty(user.Products) ? battle.English : user.Products + "," + battle.English;
                    }
                    return Accept(request, user);
                default:
                    return Refuse(request, "Unsupported");
            }
        }

        GameUser ByName(UserIdentity identity)
        {
            return State.Users.FirstOrDefault(us => SameName(us.UserIdentity.UserName, identity.UserName))
                ?? State.Users.FirstOrDefault(us => SameName(us.UserIdentity.Contact, identity.UserName));
        }

        GameUser ById(UserIdentity identity)
        {
            return identity.UserID != 0 ? State.Users.FirstOrDefault(us => us.UserIdentity.UserID == identity.UserID) : ByName(identity);
        }

        static string Check(GameUser user, string password)
        {
            if (user == null)
            {
                return "AccountNotExist";
            }
            if (user.PassWord != password)
            {
                return "PassWordError";
            }
            if (!user.IsActive)
            {
                return "AccountNotActive";
            }
            return null;
        }

        static bool SameName(string name1, string name2)
        {
            return !string.IsNullOrWhiteSpace(name1) && !string.IsNullOrWhiteSpace(name2)
                && string.Equals(name1.Trim(), name2.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static int Credit(GameUser user)
        {
            int credit;
            return int.TryParse(user.Credit, out credit) ? credit : 0;
        }

        /// <summary>
        /// A price in silver, written as a number with or without "两" / "白银".
        /// </summary>
        static int Silver(string money)
        {
            int silver;
            return int.TryParse((money ?? "").Replace("两", "").Replace("白银", "").Replace("白銀", "").Trim(), out silver) ? silver : 0;
        }

        static bool Owns(GameUser user, GameDataExpandLite battle)
        {
            return user != null && (battle.UserID == user.UserIdentity.UserID
                || (user.Products ?? "").Split(',').Any(pr => string.Equals(pr.Trim(), battle.English, StringComparison.OrdinalIgnoreCase)));
        }

        static GameUser Accept(GameUser request, GameUser user)
        {
            GameUser answer = Copy(user);
            answer.Action = request.Action;
            answer.ResultStatus = Success;
            return answer;
        }

        static GameUser Refuse(GameUser request, string code)
        {
            return new GameUser() { Action = request.Action, ResultStatus = code, ErrorMsg = code };
        }

        #endregion

        #region Market

        Market MarketAction(Market request, string payload, string search)
        {
            UserIdentity identity = request.UserIdentity ?? new UserIdentity();
            GameUser user = identity.UserID != 0 ? State.Users.FirstOrDefault(us => us.UserIdentity.UserID == identity.UserID) : null;
            GameDataExpandLite sent = request.ExpandList != null ? request.ExpandList.FirstOrDefault() : null;
            GameDataExpandLite entry = sent != null ? State.Markets.FirstOrDefault(ma => ma.English == sent.English) : null;
            switch (request.MarketStatus)
            {
                case "GetList":
                    return MarketList(request, user, search);
                case "GetOne":
                    if (entry == null)
                    {
                        return RefuseMarket(request, "NotExist");
                    }
                    if (Silver(entry.Money) > 0 && !Owns(user, entry))
                    {
                        return RefuseMarket(request, "NotPurchased");
                    }
                    entry.Downloads++;
                    return new Market() { MarketStatus = request.MarketStatus, ResultStatus = Success, ExpandList = new List<GameDataExpandLite>() { Copy(entry) } };
                case "Add":
                    if (user == null)
                    {
                        return RefuseMarket(request, "AccountNotExist");
                    }
                    if (sent == null || string.IsNullOrEmpty(sent.English) || sent.DataFileLite == null)
                    {
                        return RefuseMarket(request, "NotExist");
                    }
                    if (entry != null)
                    {
                        return RefuseMarket(request, "Exist");
                    }
                    // A new battle costs the publishing fee; the game takes it from the account
                    // once the battle is in.
                    string fee;
                    int cost = State.SeasonParams.TryGetValue("PublishOneBattle", out fee) ? Silver(fee) : 50;
                    if (Credit(user) < cost)
                    {
                        return RefuseMarket(request, "NotEnoughUserCredit");
                    }
                    entry = Copy(sent);
                    entry.UserID = user.UserIdentity.UserID;
                    entry.UserName = user.UserIdentity.UserName;
                    entry.Downloads = 0;
                    StoreMarketFiles(entry, payload);
                    entry.DataFileLite.CreateTime = entry.DataFileLite.ServerTime = Now();
                    State.Markets.Add(entry);
                    return MarketList(request, user, null);
                case "Update":
                    if (entry == null)
                    {
                        return RefuseMarket(request, "NotExist");
                    }
                    if (user == null || entry.UserID != user.UserIdentity.UserID || sent.DataFileLite == null)
                    {
                        return RefuseMarket(request, "NotOwner");
                    }
                    GameDataExpandLite updated = Copy(sent);
                    updated.UserID = entry.UserID;
                    updated.UserName = entry.UserName;
                    updated.Downloads = entry.Downloads;
                    StoreMarketFiles(updated, payload);
                    updated.DataFileLite.CreateTime = entry.DataFileLite.CreateTime;
                    updated.DataFileLite.RefreshTime = updated.DataFileLite.ServerTime = Now();
                    State.Markets[State.Markets.IndexOf(entry)] = updated;
                    return MarketList(request, user, null);
                case "Del":
                    if (entry == null)
                    {
                        return RefuseMarket(request, "NotExist");
                    }
                    if (user == null || entry.UserID != user.UserIdentity.UserID)
                    {
                        return RefuseMarket(request, "NotOwner");
                    }
                    State.Markets.Remove(entry);
                    State.Details.RemoveAll(de => de.ID == entry.Detail);
                    return MarketList(request, user, null);
                default:
                    return RefuseMarket(request, "Unsupported");
            }
        }

        /// <summary>
        /// The open battles and the asker's own, whose title holds search.
        /// </summary>
        Market MarketList(Market request, GameUser user, string search)
        {
            return new Market()
            {
                MarketStatus = request.MarketStatus,
                ResultStatus = Success,
                ExpandList = State.Markets
                    .Where(ma => ma.Status == "Open" || (user != null && ma.UserID == user.UserIdentity.UserID))
                    .Where(ma => string.IsNullOrEmpty(search) || (ma.Title ?? "").Contains(search))
                    .Select(Copy).ToList()
            };
        }

        /// <summary>
        /// FileNames are [package, picture, detail]: the package comes as the payload and the
        /// picture in base64, both kept under Docs/Records/Market; the detail comes as JSON and is
        /// kept by its file name, which the game asks for.
        /// </summary>
        void StoreMarketFiles(GameDataExpandLite entry, string payload)
        {
            string[] names = entry.DataFileLite.FileNames ?? new string[0];
            string[] datas = entry.DataFileLite.BinaryDatas ?? new string[0];
            string folder = Path.Combine(dataFolder, "Docs", "Records", "Market");
            Directory.CreateDirectory(folder);
            for (int i = 0; i < names.Length; i++)
            {
                string name = Path.GetFileName(names[i] ?? "");
                string data = i == 0 && !string.IsNullOrEmpty(payload) ? payload : (i < datas.Length ? datas[i] : "");
                if (name == "" || string.IsNullOrEmpty(data))
                {
                    continue;
                }
                if (i == 2)
                {
                    entry.Detail = name;
                    ExpandDetail detail = Read<ExpandDetail>(data);
                    detail.ID = name;
                    State.Details.RemoveAll(de => de.ID == name);
                    State.Details.Add(detail);
                }
                else
                {
                    File.WriteAllBytes(Path.Combine(folder, name), Convert.FromBase64String(data));
                }
            }
            entry.DataFileLite.BinaryDatas = null;
        }

        static Market RefuseMarket(Market request, string code)
        {
            return new Market() { MarketStatus = request.MarketStatus, ResultStatus = code, ErrorMsg = code };
        }

        ExpandDetail DetailAction(ExpandDetail request)
        {
            ExpandDetail detail = State.Details.FirstOrDefault(de => de.ID == request.ID);
            if (detail == null || (request.Status != "GetOne" && request.Status != "AddComment"))
            {
                return new ExpandDetail() { ID = request.ID, Status = request.Status, ResultStatus = "NotExist", ErrorMsg = "NotExist" };
            }
            if (request.Status == "AddComment")
            {
                detail.Comments = detail.Comments ?? new List<DetailItem>();
                foreach (DetailItem comment in (request.Comments ?? new List<DetailItem>()).Where(co => !string.IsNullOrWhiteSpace(co.Desc)))
                {
                    comment.Time = Now();
                    detail.Comments.Add(comment);
                }
            }
            ExpandDetail answer = Copy(detail);
            answer.Status = request.Status;
            answer.ResultStatus = Success;
            return answer;
        }

        #endregion

        #region Cloud

        /// <summary>
        /// GetList: the account's cloud summary, whose ExtraList records name each scene's files
        /// and the time they were saved. GetOne: one scene (ExtraList[0].English) with its files in
        /// base64. Update: replaces one scene's files and the lists sent with it.
        /// </summary>
        Summary CloudAction(Summary request)
        {
            UserIdentity identity = request.UserIdentity ?? new UserIdentity();
            GameUser user = identity.UserID != 0 ? State.Users.FirstOrDefault(us => us.UserIdentity.UserID == identity.UserID) : null;
            if (user == null)
            {
                return RefuseCloud(request, "AccountNotExist");
            }
            Summary stored = State.Summaries.FirstOrDefault(su => su.UserIdentity.UserID == user.UserIdentity.UserID);
            if (stored == null)
            {
                stored = new Summary() { UserIdentity = Copy(user.UserIdentity), ExtraList = new List<ExtraLite>() };
                State.Summaries.Add(stored);
            }
            ExtraLite sent = request.ExtraList != null ? request.ExtraList.FirstOrDefault() : null;
            string scene = sent != null ? Path.GetFileName(sent.English ?? "") : "";
            string folder = Path.Combine(dataFolder, "Cloud", user.UserIdentity.UserID.ToString(), scene);
            Summary answer;
            switch (request.SummaryStatus)
            {
                case "GetList":
                    answer = Copy(stored);
                    break;
                case "GetOne":
                    answer = Copy(stored);
                    ExtraLite record = answer.ExtraList.FirstOrDefault(ex => ex.English == scene);
                    if (scene == "" || record == null)
                    {
                        return RefuseCloud(request, "NotExist");
                    }
                    record.DataFileLite.BinaryDatas = record.DataFileLite.FileNames
                        .Select(na => Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, na)))).ToArray();
                    break;
                case "Update":
                    if (scene == "" || sent.DataFileLite == null)
                    {
                        return RefuseCloud(request, "NotExist");
                    }
                    string[] names = (sent.DataFileLite.FileNames ?? new string[0]).Select(na => Path.GetFileName(na ?? "")).ToArray();
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                    Directory.CreateDirectory(folder);
                    for (int i = 0; i < names.Length; i++)
                    {
                        File.WriteAllBytes(Path.Combine(folder, names[i]), Convert.FromBase64String(sent.DataFileLite.BinaryDatas[i]));
                    }
                    stored.HeroList = request.HeroList ?? stored.HeroList;
                    stored.BattleList = request.BattleList ?? stored.BattleList;
                    stored.CreateBattleList = request.CreateBattleList ?? stored.CreateBattleList;
                    stored.DownBattleList = request.DownBattleList ?? stored.DownBattleList;
                    stored.ExtendList = request.ExtendList ?? stored.ExtendList;
                    stored.GeneralList = request.GeneralList ?? stored.GeneralList;
                    stored.AvatarList = request.AvatarList ?? stored.AvatarList;
                    ExtraLite saved = new ExtraLite() { English = scene, DataFileLite = new DataFileLite() { FileNames = names, ServerTime = Now() } };
                    stored.ExtraList.RemoveAll(ex => ex.English == scene);
                    stored.ExtraList.Add(saved);
                    answer = new Summary() { ExtraList = new List<ExtraLite>() { Copy(saved) } };
                    break;
                default:
                    return RefuseCloud(request, "Unsupported");
            }
            answer.SummaryStatus = request.SummaryStatus;
            answer.ResultStatus = Success;
            return answer;
        }

        static Summary RefuseCloud(Summary request, string code)
        {
            return new Summary() { SummaryStatus = request.SummaryStatus, ResultStatus = code, ErrorMsg = code };
        }

        #endregion

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        static T Read<T>(string json)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        static string Write(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(ms, value);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static T Copy<T>(T value)
        {
            return Read<T>(Write(value));
        }
    }
}
