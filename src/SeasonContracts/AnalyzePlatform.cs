using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 分析平台类
    /// </summary>
    [DataContract]
    public class AnalyzePlatform
    {
        /// <summary>
        /// 平台名
        /// </summary>
        [DataMember]
        public string Platform { get; set; }
        /// <summary>
        /// 新的GUID用户数量
        /// </summary>
        [DataMember]
        public int NewGuidUsers { get; set; }
        /// <summary>
        /// 新的IP用户数量
        /// </summary>
        [DataMember]
        public int NewIPUsers { get; set; }
        /// <summary>
        /// 新的版本数量
        /// </summary>
        [DataMember]
        public int NewVerUsers { get; set; }
        /// <summary>
        /// 总的游戏用户数量
        /// </summary>
        [DataMember]
        public int TotalUsers { get; set; }
        /// <summary>
        /// 总的异常数量
        /// </summary>
        [DataMember]
        public int Errors { get; set; }
        /// <summary>
        /// 运行情况（Success/Failure/Suspend）
        /// </summary>
        [DataMember]
        public string Status { get; set; }
    }
}
