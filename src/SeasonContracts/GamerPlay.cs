using System;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 玩家游戏
    /// </summary>
    [DataContract]
    public class GamerPlay : RecordBase
    {
        /// <summary>
        /// 游戏模式
        /// </summary>
        [DataMember]
        public string Type { get; set; }
        /// <summary>
        /// 游戏文件
        /// </summary>
        [DataMember]
        public string Title { get; set; }
        /// <summary>
        /// 场景
        /// </summary>
        [DataMember]
        public string Scene { get; set; }
        /// <summary>
        /// 章节（闯关模式）
        /// </summary>
        [DataMember]
        public string Chapter { get; set; }
        /// <summary>
        /// 年（闯关模式）
        /// </summary>
        [DataMember]
        public string Year { get; set; }
        /// <summary>
        /// 城市（闯关模式）
        /// </summary>
        [DataMember]
        public string Residence { get; set; }
        /// <summary>
        /// 评价（闯关模式）
        /// </summary>
        [DataMember]
        public string Score { get; set; }
        /// <summary>
        /// 用户积分（闯关模式）
        /// </summary>
        [DataMember]
        public string UserScore { get; set; }
        /// <summary>
        /// 游戏日志
        /// </summary>
        [DataMember]
        public string Origin { get; set; }

        /// <summary>
        /// Returns Origin as is, so a null Origin makes ToString return null rather than empty
        /// text. Callers that log the result must handle that.
        /// </summary>
        public override string ToString()
        {
            return this.Origin;
        }
    }
}
