using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 充值付费单
    /// </summary>
    [DataContract]
    public class PayOrder : RecordBase
    {
        /// <summary>
        /// 支付订单号
        /// </summary>
        [DataMember]
        public string OrderID { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        [DataMember]
        public string OrderType { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        [DataMember]
        public string Price { get; set; }
        /// <summary>
        /// 购买个数
        /// </summary>
        [DataMember]
        public int Num { get; set; }
        /// <summary>
        /// Without an explicit Name, the property name is the contract member name. Renaming it
        /// breaks exchange with peers using this contract.
        /// </summary>
        [DataMember]
        public int Silver { get; set; }
        /// <summary>
        /// 购买状态
        /// </summary>
        [DataMember]
        public string Status { get; set; }
    }
}
