using System.Collections.Generic;
using System.Runtime.Serialization;
using SanguoSeason.GameObjects.GameDataExpand;

namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A hero appearing in the travel mode, with English and Chinese text and the season acts it
    /// belongs to.
    /// </summary>
    [DataContract]
    public class Hero
    {
        ///<summary>
        ///predestined heroid
        ///</summary>
        [DataMember]
        public string HeroID { get; set; }

        ///<summary>
        ///name
        ///</summary>
        [DataMember]
        public string English { get; set; }

        ///<summary>
        ///姓名
        ///</summary>
        [DataMember]
        public string Name { get; set; }

        ///<summary>
        ///Name
        ///</summary>
        [DataMember]
        public string NameStyle { get; set; }

        ///<summary>
        ///隶属郡
        ///</summary>
        [DataMember]
        public string Area { get; set; }

        ///<summary>
        ///月份
        ///</summary>
        [DataMember]
        public int Month { get; set; }

        ///<summary>
        ///英雄描述
        ///</summary>
        [DataMember]
        public string DescriptionEn { get; set; }

        ///<summary>
        ///游历描述
        ///</summary>
        [DataMember]
        public string Description { get; set; }

        ///<summary>
        ///Travel year
        ///</summary>
        [DataMember]
        public int StartYear { get; set; }
        /// <summary>
        /// 公元年
        /// </summary>
        [DataMember]
        public int WestYear { get; set; }

        ///<summary>
        ///头衔
        ///</summary>
        [DataMember]
        public string Title { get; set; }

        ///<summary>
        ///头衔English
        ///</summary>
        [DataMember]
        public string TitleEn { get; set; }

        ///<summary>
        ///参战武将
        ///</summary>
        [DataMember]
        public string Partners { get; set; }

        ///<summary>
        ///备注
        ///</summary>
        [DataMember]
        public string CommentEn { get; set; }

        ///<summary>
        ///备注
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

        /// <summary>
        /// 隶属英雄季
        /// </summary>
        [DataMember]
        public List<SeasonAct> SeasonActList { get; set; }
    }
}
