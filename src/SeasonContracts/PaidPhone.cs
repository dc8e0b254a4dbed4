using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 充值付费手机
    /// </summary>
    [DataContract]
    public class PaidPhone : RecordBase
    {
        /// <summary>
        /// 订单号
        /// </summary>
        [DataMember]
        public string Order { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        [DataMember]
        public string Price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        [DataMember]
        public string Number { get; set; }
        /// <summary>
        /// 总额
        /// </summary>
        [DataMember]
        public string Money { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        [DataMember]
        public string Receiver { get; set; }
        /// <summary>
        /// 收货人地址
        /// </summary>
        [DataMember]
        public string ReceiverAddress { get; set; }
        /// <summary>
        /// 收货人地址邮编
        /// </summary>
        [DataMember]
        public string ReceiverAddressCode { get; set; }
        /// <summary>
        /// 收货人电话
        /// </summary>
        [DataMember]
        public string ReceiverTelephone { get; set; }
        /// <summary>
        /// 收货人手机
        /// </summary>
        [DataMember]
        public string ReceiverPhone { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        [DataMember]
        public string Status { get; set; }
    }
}
