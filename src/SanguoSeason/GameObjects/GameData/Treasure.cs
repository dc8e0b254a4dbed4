/*
 * Holds one treasure's serializable definition: names and descriptions, category, type, degree and
 * price, a skill referenced by a string rather than a Skill object, and a UseTime float. It also
 * holds flat int bonuses to force, defence, intellect, politics, health, morale and fealty.
 */
using System.Runtime.Serialization;

namespace SanguoSeason.GameObjects.GameData
{
    [DataContract]
    public class Treasure
    {
        [DataMember]
        public string English { get; set; }
        [DataMember]
        public TreasureCategory TreasureCategory { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public TreasureType TreasureType { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string DescriptionEn { get; set; }
        [DataMember]
        public int TreasureDegree { get; set; }
        /// <summary>
        /// A plain string, so nothing here checks that it matches any Skill's Name.
        /// </summary>
        [DataMember]
        public string Skill { get; set; }
        [DataMember]
        public int Price { get; set; }
        [DataMember]
        public int ForcePlus { get; set; }
        [DataMember]
        public int DefencePlus { get; set; }
        [DataMember]
        public int IntellectPlus { get; set; }
        [DataMember]
        public int PoliticsPlus { get; set; }
        [DataMember]
        public int HealthPlus { get; set; }
        [DataMember]
        public int MoralePlus { get; set; }
        [DataMember]
        public int FealtyPlus { get; set; }
        [DataMember]
        public float UseTime { get; set; }
    }

}
