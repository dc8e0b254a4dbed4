using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 未知文本
    /// </summary>
    [DataContract]
    public class UnknownTexts : RecordBase
    {
        /// <summary>
        /// 未知文本
        /// </summary>
        [DataMember]
        public string Content { get; set; }
    }
}
