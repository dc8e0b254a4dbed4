/*
 * Serializable record of a relation between two generals, named by the General1 and General2
 * strings, holding its relation type, a Degree value and an Index.
 */
using System;
using System.Runtime.Serialization;
namespace SanguoSeason.GameObjects.GameDataExpand
{
    [DataContract]
    public class GeneralRelation
    {
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public GeneralRelationType RelationType { get; set; }
         
        [DataMember]
        public string General1 { get; set; }

        [DataMember]
        public string General2 { get; set; }

        [DataMember]
        public int Degree { get; set; }
    }
}
