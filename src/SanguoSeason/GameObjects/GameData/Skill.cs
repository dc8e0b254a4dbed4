/*
 * Holds one skill's serializable definition: its category, type and display data, the cost in
 * Consume, timing values, animation counts, spoken lines, and stat changes. The stat changes apply
 * to the user's own side and to the enemy's side. They come in Increase-own and Decrease-enemy
 * pairs, with several stored as float rather than int.
 */
using System.Runtime.Serialization;

namespace SanguoSeason.GameObjects.GameData
{
    [DataContract]
    public class Skill
    {
        [DataMember]
        public SkillCategory SkillCategory { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public SkillType Type { get; set; }
        [DataMember]
        public string Display { get; set; }
        [DataMember]
        public int Consume { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string DescriptionEn { get; set; }
        [DataMember]
        public float UseTime { get; set; }
        [DataMember]
        public float AttachTime { get; set; }
        [DataMember]
        public bool SkillView { get; set; }
        [DataMember]
        public bool MultiAttach { get; set; }
        [DataMember]
        public int FrameCount { get; set; }
        [DataMember]
        public int ActionPerSecond { get; set; }
        [DataMember]
        public int CircleNumber { get; set; }
        [DataMember]
        public string Sound { get; set; }

        /// <summary>
        /// Two spoken-line slots, each stored as a plain field and an En-suffixed field, with a
        /// single WordsTime float next to them.
        /// </summary>
        [DataMember]
        public string WordsEn { get; set; }
        [DataMember]
        public string Words { get; set; }

        [DataMember]
        public string Words2En { get; set; }

        [DataMember]
        public string Words2 { get; set; }

        [DataMember]
        public float WordsTime { get; set; }

        [DataMember]
        public int IncreaseOwnMorale { get; set; }
        [DataMember]
        public int DecreaseEnemyMorale { get; set; }
        [DataMember]
        public int IncreaseOwnFealty { get; set; }
        [DataMember]
        public int DecreaseEnemyFealty { get; set; }
        [DataMember]
        public int IncreaseOwnHealth { get; set; }
        [DataMember]
        public int DecreaseEnemyHealth { get; set; }
        [DataMember]
        public int IncreaseOwnSkill { get; set; }
        [DataMember]
        public int DecreaseEnemySkill { get; set; }
        /// <summary>
        /// Soldier, Attach and Defend changes are floats while the other stat changes are ints, so
        /// only these three can hold fractional amounts.
        /// </summary>
        [DataMember]
        public float IncreaseOwnSoldier { get; set; }
        [DataMember]
        public float DecreaseEnemySoldier { get; set; }
        [DataMember]
        public int IncreaseOwnIntellect { get; set; }
        [DataMember]
        public int DecreaseEnemyIntellect { get; set; }
        [DataMember]
        public float IncreaseOwnAttach { get; set; }
        [DataMember]
        public float DecreaseEnemyAttach { get; set; }
        [DataMember]
        public float IncreaseOwnDefend { get; set; }
        [DataMember]
        public float DecreaseEnemyDefend { get; set; }
        [DataMember]
        public int IncreaseOwnSpeed { get; set; }
        [DataMember]
        public int DecreaseEnemySpeed { get; set; }

        /// <summary>
        /// Leaves every member at its default: null strings, zero numbers, false flags and the zero
        /// value of each enum.
        /// </summary>
        public Skill()
        {
        }
        /// <summary>
        /// Sets only Type, Description and UseTime; every other member keeps its default, so Name,
        /// Consume and all stat changes stay null or zero until assigned.
        /// </summary>
        public Skill(SkillType type, string description, float usetime)
        {
            Type = type;
            Description = description;
            UseTime = usetime;
        }

    }
}
