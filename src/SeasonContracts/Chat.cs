/*
 * Carries one chat message as a serializable record, adding its text, a line count and an active
 * flag to the shared record fields, with a one-line text summary.
 */
using System;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 交流信息
    /// </summary>
    [DataContract]
    public class Chat : RecordBase
    {
        /// <summary>
        /// 交流内容
        /// </summary>
        [DataMember]
        public string Content { get; set; }
        [DataMember]
        public int Lines { get; set; }
        [DataMember]
        public bool IsActive { get; set; }

        public override string ToString()
        {
            // Only the user name goes through CommonTools.NullToStringTrim; the other parts are
            // joined as they stand.
            return this.UserIdentity.Platform + " " + this.UserIdentity.Version + " " + CommonTools.NullToStringTrim(this.UserIdentity.UserName) + " " + this.ResultStatus + " " + this.Content;

        }
    }
}
