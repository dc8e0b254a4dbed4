using System.Runtime.Serialization;

namespace SeasonContracts
{
    /// <summary>
    /// 通用记录数据
    /// </summary>
    [DataContract]
    public class Record : RecordBase
    {
    }
}
