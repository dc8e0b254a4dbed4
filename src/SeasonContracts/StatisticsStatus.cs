/*
 * Rank-tuning contracts. GameDataStatus gives each English key a base score plus per-hero string
 * scores, and GamerRankInfo holds the integer multipliers, that status list and two lists of
 * GamerRank entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    [DataContract]
    public class GameDataStatus
    {
        /// <summary>
        /// 英文缩写
        /// </summary>
        [DataMember]
        public string English { get; set; }
        [DataMember]
        public int BaseScore { get; set; }
        /// <summary>
        /// Keys are compared with the hero argument of ComputeBaseScore, which parses the values as
        /// int there; a non-numeric value adds nothing.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> SeasonParams { get; set; }
    }

    [DataContract]
    public class GamerRankInfo
    {
        /// <summary>
        /// 排名基数
        /// </summary>
        [DataMember]
        public int BaseRanks;
        /// <summary>
        /// 章排名基数
        /// </summary>
        [DataMember]
        public int CHAPTERMODULUS;
        /// <summary>
        /// 城市排名基数
        /// </summary>
        [DataMember]
        public int CITYMODULUS;
        /// <summary>
        /// 声望排名基数
        /// </summary>
        [DataMember]
        public int CREDITMODULUS;
        /// <summary>
        /// 成绩排名基数
        /// </summary>
        [DataMember]
        public int CURRENTSCOREMODULUS;

        [DataMember]
        public List<GameDataStatus> GameDataStatus;
        [DataMember]
        public List<GamerRank> HeroRanks;
        [DataMember]
        public List<GamerRank> BattleRanks;
    }
}
