using System;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 用户识别数据
    /// </summary>
    [DataContract]
    public class UserIdentity
    {
        /// <summary>
        /// 用户标示
        /// </summary>
        [DataMember]
        public string Guid { get; set; }
        /// <summary>
        /// 用户登录游戏系统的数字ID
        /// </summary>
        [DataMember]
        public int UserID { get; set; }
        /// <summary>
        /// 用户登录游戏系统的用户名
        /// </summary>
        [DataMember]
        public string UserName { get; set; }
        /// <summary>
        /// 用户联系方式
        /// </summary>
        [DataMember]
        public string Contact { get; set; }
        /// <summary>
        /// 用户 ip
        /// </summary>
        [DataMember]
        public string UserIP { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        [DataMember]
        public string DeviceId { get; set; }
        /// <summary>
        /// 产品名，区分系列产品中的各个产品
        /// </summary>
        [DataMember]
        public string Product { get; set; }
        /// <summary>
        /// 平台名，比如 Win，WP，iOS
        /// </summary>
        [DataMember]
        public string Platform { get; set; }
        /// <summary>
        /// 渠道名
        /// </summary>
        [DataMember]
        public string Channel { get; set; }
        /// <summary>
        /// 游戏版本
        /// </summary>
        [DataMember]
        public string Version { get; set; }
    }
}
