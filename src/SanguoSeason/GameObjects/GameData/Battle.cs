using System.Runtime.Serialization;
namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A historical battle record with parallel English and Chinese fields for names and
    /// descriptions.
    /// </summary>
    [DataContract]
    public class Battle : object
    {
        ///<summary>
        ///name
        ///</summary>
        [DataMember]
        public string English { get; set; }

        ///<summary>
        ///战役名
        ///</summary>
        [DataMember]
        public string Name { get; set; }

        ///<summary>
        ///年份
        ///</summary>
        [DataMember]
        public string Year { get; set; }

        ///<summary>
        ///公元年数
        ///</summary>
        [DataMember]
        public int WestYear { get; set; }

        ///<summary>
        ///时期年数
        ///</summary>
        [DataMember]
        public int PeriodYear { get; set; }

        ///<summary>
        ///月份
        ///</summary>
        [DataMember]
        public int Month { get; set; }

        ///<summary>
        ///参战武将英文
        ///</summary>
        [DataMember]
        public string PartnersEn { get; set; }

        ///<summary>
        ///参战武将
        ///</summary>
        [DataMember]
        public string Partners { get; set; }

        ///<summary>
        ///主要对战武将
        ///</summary>
        [DataMember]
        public string BattleHero { get; set; }

        ///<summary>
        ///战役描述
        ///</summary>
        [DataMember]
        public string DescriptionEn { get; set; }

        ///<summary>
        ///战役描述
        ///</summary>
        [DataMember]
        public string Description { get; set; }

        ///<summary>
        ///History note
        ///</summary>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// 剧本包
        /// </summary>
        [DataMember]
        public string Package { get; set; }

        ///<summary>
        ///是否启用
        ///</summary>
        [DataMember]
        public bool Enable { get; set; }
    }
}
