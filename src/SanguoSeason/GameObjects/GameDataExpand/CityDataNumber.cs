/*
 * Serializable struct that pairs a Name with an integer Number; assigning it copies both.
 */
using System.Runtime.Serialization;

namespace SanguoSeason.GameObjects.GameDataExpand
{
    [DataContract]
    public struct CityDataNumber
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Number { get; set; }
    }
}
