/*
 * Serializable record of one skill held by one general, stored as the skill Name and the general's
 * name. The full Skill and GeneralData are looked up in the active session on every read rather
 * than stored, so they reflect the current session's lists.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using SanguoSeason.GameManager;
using SeasonContracts;
namespace SanguoSeason.GameObjects.GameDataExpand
{
    using SanguoSeason.GameObjects.GameData;
    [DataContract]
    public class SkillOwner : IGoodView
    {
        [DataMember]
        public int Level { get; set; }

        [DataMember]
        public string Name { get; set; }

        public string ViewName
        {
            get
            {
                if (SeasonBase.SessionActive)
                    return Session.IsEnglish ? Name : Skill.Display;
                return "";
            }
        }

        [DataMember]
        public string Description { get; set; }

        public string DescriptionView
        {
            get
            {
                // Unlike the other views, this does not check for a session, so it needs an active
                // session and a Name that exists in the skill list.
                return Session.IsEnglish ? Skill.DescriptionEn : Skill.Description;
            }
        }

        [DataMember]
        public float UseTime { get; set; }

        public string Comment
        {
            get
            {
                if (SeasonBase.SessionActive)
                    return (Session.IsEnglish ? "Consume magic " : "消耗气力") + Skill.Consume;
                else
                    return null;
            }
        }

        public Skill Skill
        {
            get
            {
                if (SeasonBase.SessionActive)
                    return Session.GameData.SkillList.FirstOrDefault(sk => sk.Name == Name);
                return null;
            }
        }

        [DataMember]
        public string General { get; set; }

        public GeneralData GeneralData
        {
            get
            {
                // Matches this owner's General string against each general's Name.
                if (SeasonBase.SessionActive)
                    return Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == General);
                return null;
            }
        }

        public SkillOwner()
        {

        }

        /// <summary>
        /// The skill must exist in the session's skill list, or the constructor throws. Its
        /// Description and UseTime are copied in, and Level starts at 1.
        /// </summary>
        public SkillOwner(string name, string general)
        {
            this.Name = name;
            this.General = general.NullToString() ;
            var skill = Skill;
            if (skill == null)
                throw new Exception("SkillOwner Null:" + name + " " + this.General);
            this.Description = skill.Description;
            this.UseTime = skill.UseTime;
            this.Level = 1;
        }
    }
}
