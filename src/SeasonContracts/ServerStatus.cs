/*
 * Data contracts for a single status snapshot. ServerStatus bundles server and client time
 * strings, a string-to-string SeasonParams map, lists of news, payment methods, prices and pay
 * items, rank settings, chat and user identity, and the smaller classes describe the list entries.
 * Only members marked [DataMember] are serialized, and every time, version and price value is
 * carried as a string, leaving parsing to whoever reads it. StatusManager reads GamerRankInfo from
 * this snapshot to compute base scores and battle ranks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    [DataContract]
    public class ServerStatus
    {
        [DataMember]
        public string ServerTime { get; set; }

        [DataMember]
        public string ClientTime { get; set; }

        [DataMember]
        public Dictionary<string, string> SeasonParams { get; set; }

        [DataMember]
        public List<NewsBoard> NewsBoardList { get; set; }

        [DataMember]
        public List<Payment> PaymentList { get; set; }

        [DataMember]
        public List<GamePrice> GamePriceList { get; set; }

        [DataMember]
        public List<GamePay> GamePayList { get; set; }

        /// <summary>
        /// ComputeBaseScore tolerates a null value here, but ComputeHeroBattleRank reads its
        /// multipliers directly, so it must be set before that method is called.
        /// </summary>
        [DataMember]
        public GamerRankInfo GamerRankInfo { get; set; }

        [DataMember]
        public List<Chat> ChatList { get; set; }

        [DataMember]
        public UserIdentity UserIdentity { get; set; }
    }

    [DataContract]
    public class NewsBoard
    {
        /// <summary>
        /// 版本号
        /// </summary>
        [DataMember]
        public string Version { get; set; }
        /// <summary>
        /// 状态（Suggest，Force）
        /// </summary>
        [DataMember]
        public string Status { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        [DataMember]
        public string Desc { get; set; }
        /// <summary>
        /// 详细
        /// </summary>
        [DataMember]
        public string Detail { get; set; }
        /// <summary>
        /// 平台（Windows,Android,Winrt,Win8,Wp,Ios）
        /// </summary>
        [DataMember]
        public string Platform { get; set; }
        /// <summary>
        /// Kept as text like the other time fields; this class enforces no format.
        /// </summary>
        [DataMember]
        public string RefreshTime { get; set; }
    }

    [DataContract]
    public class GamePay
    {
        [DataMember]
        public string ID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// 类别（Entertainment，Standard，Luxury）
        /// </summary>
        [DataMember]
        public string Category { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        [DataMember]
        public string Title { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        [DataMember]
        public string Desc { get; set; }
        /// <summary>
        /// Price is text, not a number, so any arithmetic or comparison needs parsing by the
        /// consumer.
        /// </summary>
        [DataMember]
        public string Price { get; set; }
        /// <summary>
        /// 是否允许支付（true，false）
        /// </summary>
        [DataMember]
        public bool Enable { get; set; }
        /// <summary>
        /// Enable is the boolean switch described above; Status beside it is free text with no
        /// enforced set of values.
        /// </summary>
        [DataMember]
        public string Status { get; set; }
        /// <summary>
        /// 平台（Windows,Android,Winrt,Win8,Wp,Ios）
        /// </summary>
        [DataMember]
        public string Platform { get; set; }
        /// <summary>
        /// 例外平台（Windows,Android,Winrt,Win8,Wp,Ios）
        /// </summary>
        [DataMember]
        public string PlatformExcept { get; set; }
    }

    [DataContract]
    public class Payment
    {
        /// <summary>
        /// 类型
        /// </summary>
        [DataMember]
        public string ID { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        [DataMember]
        public string Title { get; set; }
        /// <summary>
        /// 平台（Windows,Android,Winrt,Win8,Wp,Ios）
        /// </summary>
        [DataMember]
        public string Platform { get; set; }
        [DataMember]
        public string Link { get; set; }
        /// <summary>
        /// When a serialized payload omits this member, the deserializer leaves it null rather than
        /// an empty array, so check before iterating.
        /// </summary>
        [DataMember]
        public string[] Details { get; set; }
        [DataMember]
        public bool Enable { get; set; }
    }

    [DataContract]
    public class GamePrice
    {
        [DataMember]
        public string Item { get; set; }
        [DataMember]
        public string Price { get; set; }
        [DataMember]
        public string Silver { get; set; }
        [DataMember]
        public string Desc { get; set; }
        [DataMember]
        public string Payment { get; set; }
        /// <summary>
        /// IsDefault and Enable are plain booleans and default to false when not set.
        /// </summary>
        [DataMember]
        public bool IsDefault { get; set; }
        [DataMember]
        public bool Enable { get; set; }
    }
}
