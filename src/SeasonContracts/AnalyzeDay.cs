using System.Collections.Generic;
using System.Runtime.Serialization;
using Seasons;

namespace SeasonContracts
{
    /// <summary>
    /// 日分析数据
    /// </summary>
    [DataContract]
    public class AnalyzeDay : RecordBase
    {
        /// <summary>
        /// 日期，比如 "2014/5/3"，游戏使用这个日期
        /// </summary>
        [DataMember]
        public string Day;
        /// <summary>
        /// 当天使用数字，0 表示不知道
        /// </summary>
        [DataMember]
        public int Count;
        /// <summary>
        /// 当天错误数字，0 表示没有错误
        /// </summary>
        [DataMember]
        public int Errors;
        /// <summary>
        ///  分析结果，Success 为 成功，Failure 为失败，Suspend 为中断
        /// </summary>
        [DataMember]
        public string Status;
        /// <summary>
        /// 新 GUID 用户数量
        /// </summary>
        [DataMember]
        public int NewGuidUsers { get; set; }
        /// <summary>
        /// 新 IP 用户数量
        /// </summary>
        [DataMember]
        public int NewIPUsers { get; set; }
        /// <summary>
        /// 新版本用户数量
        /// </summary>
        [DataMember]
        public int NewVerUsers { get; set; }
        /// <summary>
        /// 总用户数量
        /// </summary>
        [DataMember]
        public int TotalUsers { get; set; }
        /// <summary>
        /// 充值成功订单数量
        /// </summary>
        [DataMember]
        public int PayOrdersCountSuccess { get; set; }
        /// <summary>
        /// 充值订单数量
        /// </summary>
        [DataMember]
        public int PayOrdersCountTotal { get; set; }

        /// <summary>
        /// These initializers do not run under DataContractSerializer, so a deserialized instance
        /// may hold null lists or dictionary.
        /// </summary>
        [DataMember]
        public List<UserIdentity> NewUserIdentitys = new List<UserIdentity>();
        [DataMember]
        public List<UserIdentity> HistoryUserIdentitys = new List<UserIdentity>();
        /// <summary>
        /// 分析参数列表
        /// </summary>
        [DataMember]
        public Dictionary<string, string> AnalyzeParams = new Dictionary<string, string>();
        /// <summary>
        /// 平台分析列表
        /// </summary>
        [DataMember]
        public List<AnalyzePlatform> PlatForms = new List<AnalyzePlatform>();

        public override string ToString()
        {
            // Mac, Linux and Desktop are grouped under one Others total.
            string others = StatusManager.GetPlatformStatus(this, "Mac", "Linux", "Desktop");
            // The first, unlabeled total is the call with null. Win also counts "Old", and WP also
            // counts "WinRT". Others is left out only when it equals the literal "0/0/0 E0", so
            // this comparison must track GetPlatformStatus's output format.
            return this.Day + " " + StatusManager.GetPlatformStatus(this, null) + " Win:" + StatusManager.GetPlatformStatus(this, "Win", "Old") + " WP:" + StatusManager.GetPlatformStatus(this, "WP", "WinRT") + " iOS:" + StatusManager.GetPlatformStatus(this, "iOS") + " Android:" + StatusManager.GetPlatformStatus(this, "Android") + " " + this.Status + (others == "0/0/0 E0" ? "" : " Others:" + others);
        } 
    }
}
