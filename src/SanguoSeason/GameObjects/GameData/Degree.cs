using System.Runtime.Serialization;
namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A rank or office; Salary and SoldierNumber are the monthly pay and guard count for that
    /// rank.
    /// </summary>
    [DataContract]
    public class Degree : object
    {
        ///<summary>
        ///DegreeID
        ///</summary>
        [DataMember]
        public int DegreeLevel { get; set; }
        ///<summary>
        ///名称
        ///</summary>
        [DataMember]
        public string Name { get; set; }

        ///<summary>
        ///品阶
        ///</summary>
        [DataMember]
        public DegreeType DegreeType { get; set; }

        /// <summary>
        /// 阶级 DegreeCategory
        /// </summary>
        [DataMember]
        public DegreeCategory DegreeCategory { get; set; }

        ///<summary>
        ///官职
        ///</summary>
        [DataMember]
        public string DegreeName { get; set; }

        ///<summary>
        ///月俸
        ///</summary>
        [DataMember]
        public int Salary { get; set; }

        ///<summary>
        ///亲兵
        ///</summary>
        [DataMember]
        public int SoldierNumber { get; set; }
    }
}
