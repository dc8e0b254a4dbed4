/*
 * Holds a client's requirement and its device, system and user details as free-form strings on top
 * of the shared record fields, and prints them on one line.
 */
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 客户端状态
    /// </summary>
    [DataContract]
    public class ClientStatus : RecordBase
    {
        /// <summary>
        /// 要求
        /// </summary>
        [DataMember]
        public string Requirement { get; set; }
        /// <summary>
        /// 设备参数
        /// </summary>
        [DataMember]
        public string DeviceInfo { get; set; }
        /// <summary>
        /// 系统参数
        /// </summary>
        [DataMember]
        public string SystemInfo { get; set; }
        /// <summary>
        /// 用户参数
        /// </summary>
        [DataMember]
        public string UserInfo { get; set; }

        public override string ToString()
        {
            // The device ID comes from UserIdentity, not from this class. A null or empty field
            // leaves two spaces side by side.
            return this.ResultStatus + " " + this.DeviceInfo + " " + this.UserIdentity.DeviceId + " " + this.SystemInfo + " " + this.UserInfo;
        }
    }
}
