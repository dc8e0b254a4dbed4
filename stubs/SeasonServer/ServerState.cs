// Part of the stand-in for the game's server (see Server.cs): everything it keeps, saved as
// DataContract JSON in SeasonServer.json beside the files it serves.
using System.Collections.Generic;
using System.Runtime.Serialization;
using SeasonContracts;

namespace SeasonServer
{
    [DataContract]
    public class ServerState
    {
        /// <summary>
        /// Accounts, with password, silver (Credit) and the products bought with it.
        /// </summary>
        [DataMember]
        public List<GameUser> Users { get; set; }

        [DataMember]
        public List<NewsBoard> NewsBoardList { get; set; }

        [DataMember]
        public List<Payment> PaymentList { get; set; }

        [DataMember]
        public List<GamePrice> GamePriceList { get; set; }

        [DataMember]
        public List<GamePay> GamePayList { get; set; }

        [DataMember]
        public Dictionary<string, string> SeasonParams { get; set; }

        /// <summary>
        /// The ranking weights; the rank lists are made from Ranks when asked.
        /// </summary>
        [DataMember]
        public GamerRankInfo GamerRankInfo { get; set; }

        [DataMember]
        public List<GamerRank> Ranks { get; set; }

        [DataMember]
        public List<Chat> Chats { get; set; }

        /// <summary>
        /// Battles on the market; their packages and pictures are files under Docs/Records/Market.
        /// </summary>
        [DataMember]
        public List<GameDataExpandLite> Markets { get; set; }

        [DataMember]
        public List<ExpandDetail> Details { get; set; }

        /// <summary>
        /// One cloud summary per account (by UserID); the files are under Cloud/UserID/Scene.
        /// </summary>
        [DataMember]
        public List<Summary> Summaries { get; set; }

        public void FillLists()
        {
            Users = Users ?? new List<GameUser>();
            NewsBoardList = NewsBoardList ?? new List<NewsBoard>();
            PaymentList = PaymentList ?? new List<Payment>();
            GamePriceList = GamePriceList ?? new List<GamePrice>();
            GamePayList = GamePayList ?? new List<GamePay>();
            SeasonParams = SeasonParams ?? new Dictionary<string, string>();
            GamerRankInfo = GamerRankInfo ?? new GamerRankInfo();
            Ranks = Ranks ?? new List<GamerRank>();
            Chats = Chats ?? new List<Chat>();
            Markets = Markets ?? new List<GameDataExpandLite>();
            Details = Details ?? new List<ExpandDetail>();
            Summaries = Summaries ?? new List<Summary>();
        }
    }
}
