/*
 * A plain data contract: each of its six properties is marked DataMember, so the serializer reads
 * and writes all of them under their property names.
 */
using System;
using System.Runtime.Serialization;

namespace SanguoSeason.History
{
    /// <summary>
    /// 旧版用户数据：GameUser.jso 早期的格式，新格式读取失败时用来找回账户
    /// </summary>
    [DataContract]
    public class GameUser
    {
        [DataMember]
        public int UserID { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string PassWord { get; set; }
        [DataMember]
        public string UserRole { get; set; }
        [DataMember]
        public DateTime CreateTime { get; set; }
    }
}
