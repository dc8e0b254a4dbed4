/*
 * Serializable record of file names, an action, text content, a BinaryDatas string array, three
 * time strings and an ExtendLength count. Clone returns a shallow copy made by MemberwiseClone, so
 * both copies share the FileNames and BinaryDatas arrays.
 */
using System.Runtime.Serialization;

namespace SeasonContracts
{
    [DataContract]
    public class DataFileLite
    {
        [DataMember]
        public string[] FileNames { get; set; }

        [DataMember]
        public string Action;

        [DataMember]
        public string Content;

        [DataMember]
        public string[] BinaryDatas;

        [DataMember]
        public string CreateTime { get; set; }

        [DataMember]
        public string RefreshTime { get; set; }

        [DataMember]
        public string ServerTime { get; set; }

        [DataMember]
        public int ExtendLength { get; set; }

        public DataFileLite Clone()
        {
            return MemberwiseClone() as DataFileLite;
        }
    }
}
