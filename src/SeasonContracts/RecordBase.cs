/*
 * Base of the records exchanged as DataContract JSON. Only members marked DataMember are
 * serialized, so a new property needs that attribute to reach the other side.
 */
using System;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 服务器记录的基类：标识、结果状态、时间与用户识别数据
    /// </summary>
    [DataContract]
    public class RecordBase : iRecord
    {
        [DataMember]
        public int SortID { get; set; }
        [DataMember]
        public int RecordID { get; set; }
        /// <summary>
        /// 结果状态
        /// </summary>
        [DataMember]
        public string ResultStatus { get; set; }
        [DataMember]
        public string ResultDetail { get; set; }
        [DataMember]
        public string ErrorMsg { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [DataMember]
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// Kept as text, unlike CreateTime, which is a nullable DateTime.
        /// </summary>
        [DataMember]
        public string RefreshTime { get; set; }
        /// <summary>
        /// 用户识别数据
        /// </summary>
        [DataMember]
        public UserIdentity UserIdentity { get; set; }
    }
}
