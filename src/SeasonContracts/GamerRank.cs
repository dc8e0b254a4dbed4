using System;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 玩家排名
    /// </summary>
    [DataContract]
    public class GamerRank : RecordBase
    {
        /// <summary>
        /// 游戏模式
        /// </summary>
        [DataMember]
        public string GameType;
        /// <summary>
        /// 历史顺序
        /// </summary>
        [DataMember]
        public int Index;
        /// <summary>
        /// 生涯动作
        /// </summary>
        [DataMember]
        public string Act;
        /// <summary>
        /// 英雄ID
        /// </summary>
        [DataMember]
        public string HeroID;
        /// <summary>
        /// 英雄英文名
        /// </summary>
        [DataMember]
        public string HeroEnglish;
        /// <summary>
        /// 英雄姓名
        /// </summary>
        [DataMember]
        public string HeroName;
        /// <summary>
        /// 战役英文名
        /// </summary>
        [DataMember]
        public string BattleEnglish;
        /// <summary>
        /// 战役
        /// </summary>
        [DataMember]
        public string BattleName;
        /// <summary>
        /// 年
        /// </summary>
        [DataMember]
        public string Year;
        /// <summary>
        /// 月
        /// </summary>
        [DataMember]
        public string Month;
        /// <summary>
        /// 城市
        /// </summary>
        [DataMember]
        public string City;
        /// <summary>
        /// 评价
        /// </summary>
        [DataMember]
        public int Credit;
        /// <summary>
        /// 现在的积分
        /// </summary>
        [DataMember]
        public int CurrentScore;
        /// <summary>
        /// 总积分
        /// </summary>
        [DataMember]
        public int TotalScore;
        /// <summary>
        /// 用户积分
        /// </summary>
        [DataMember]
        public int UserScore;
        /// <summary>
        /// 排名积分
        /// </summary>
        [DataMember]
        public int RankScore;
        /// <summary>
        /// 时间
        /// </summary>
        [DataMember]
        public string EndTime { get; set; }
        /// <summary>
        /// 游戏进程
        /// </summary>
        [DataMember]
        public string Chapter;
        /// <summary>
        /// 版本
        /// </summary>
        [DataMember]
        public string Section;
        /// <summary>
        /// 进程
        /// </summary>
        [DataMember]
        public int ChapterIndex;
        /// <summary>
        /// 城市数量
        /// </summary>
        [DataMember]
        public int CitiesNumber;

        /// <summary>
        /// Platform and Channel are joined with no space. GameType "Hero" shows Chapter, and any
        /// other value shows HeroName. The 城, 声望 and 西元…年 labels wrap CitiesNumber, Credit and
        /// Year. Example: CitiesNumber 3 and Credit 50 print "3城 50声望". A null UserIdentity throws.
        /// </summary>
        public override string ToString()
        {
            return this.UserIdentity.Platform + this.UserIdentity.Channel + " " + this.UserIdentity.Version + " " + 
                this.GameType + " " + (this.GameType == "Hero" ? Chapter : this.HeroName) + " " +
                this.CitiesNumber + "城 " + this.Credit + "声望 " +
                "西元" + this.Year + "年 " + this.City + " " + this.UserIdentity.UserName;
        }
    }
}
