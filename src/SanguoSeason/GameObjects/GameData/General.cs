/*
 * Serializable record of one general: identity, family, troop aptitudes and the core stats Force,
 * Intellect, Politics, Lead and Charm. Read-only properties derive combined scores from those
 * stats, and Clone copies a record. CheckSame compares two records field by field together with
 * the derived values, to test whether their content differs.
 */
using System.Runtime.Serialization; 
namespace SanguoSeason.GameObjects.GameData
{
    [DataContract]
    public class General : object
    {
        ///<summary>
        ///序号
        ///</summary>
        [DataMember]
        public int Index { get; set; }
        ///<summary>
        ///English
        ///</summary>
        [DataMember]
        public string English { get; set; }

        ///<summary>
        ///姓
        ///</summary>
        [DataMember]
        public string SurName { get; set; }

        ///<summary>
        ///名
        ///</summary>
        [DataMember]
        public string FirstName { get; set; }

        ///<summary>
        ///Name
        ///</summary>
        [DataMember]
        public string NameStyle { get; set; }

        ///<summary>
        ///Monicker
        ///</summary>
        [DataMember]
        public string Monicker { get; set; }

        ///<summary>
        ///性别
        ///</summary>
        [DataMember]
        public string Sex { get; set; }

        ///<summary>
        ///头像
        ///</summary>
        [DataMember]
        public string Avatar { get; set; }

        ///<summary>
        ///备注
        ///</summary>
        [DataMember]
        public string Comment { get; set; }

        ///<summary>
        ///特长
        ///</summary>
        [DataMember]
        public string Special { get; set; }

        [DataMember]
        public int Match { get; set; }

        ///<summary>
        ///武力
        ///</summary>
        [DataMember]
        public int Force { get; set; }

        ///<summary>
        ///智力
        ///</summary>
        [DataMember]
        public int Intellect { get; set; }

        ///<summary>
        ///政治
        ///</summary>
        [DataMember]
        public int Politics { get; set; }

        ///<summary>
        ///出仕年
        ///</summary>
        [DataMember]
        public int StartYear { get; set; }

        ///<summary>
        ///出仕月
        ///</summary>
        [DataMember]
        public int StartMonth { get; set; }

        ///<summary>
        ///所在城市
        ///</summary>
        [DataMember]
        public string AtCity { get; set; }

        ///<summary>
        ///君主
        ///</summary>
        [DataMember]
        public string Emperor { get; set; }

        ///<summary>
        ///统帅
        ///</summary>
        [DataMember]
        public int Lead { get; set; }

        ///<summary>
        ///魅力
        ///</summary>
        [DataMember]
        public int Charm { get; set; }

        ///<summary>
        ///矛兵
        ///</summary>
        [DataMember]
        public string Spear { get; set; }

        ///<summary>
        ///戟兵
        ///</summary>
        [DataMember]
        public string Halberd { get; set; }

        ///<summary>
        ///弓兵
        ///</summary>
        [DataMember]
        public string Crossbow { get; set; }

        ///<summary>
        ///骑兵
        ///</summary>
        [DataMember]
        public string Cavalry { get; set; }

        ///<summary>
        ///水兵
        ///</summary>
        [DataMember]
        public string Water { get; set; }

        ///<summary>
        ///工械
        ///</summary>
        [DataMember]
        public string Enginery { get; set; }

        ///<summary>
        ///生年
        ///</summary>
        [DataMember]
        public string Birth { get; set; }

        ///<summary>
        ///出现年
        ///</summary>
        [DataMember]
        public string Show { get; set; }

        ///<summary>
        ///卒年
        ///</summary>
        [DataMember]
        public string End { get; set; }

        ///<summary>
        ///父
        ///</summary>
        [DataMember]
        public string Father { get; set; }

        ///<summary>
        ///母
        ///</summary>
        [DataMember]
        public string Mother { get; set; }

        ///<summary>
        ///妻
        ///</summary>
        [DataMember]
        public string Wife { get; set; }

        ///<summary>
        ///兄弟
        ///</summary>
        [DataMember]
        public string Brothers { get; set; }

        /// <summary>
        /// Invalid and Clanless records are left out of the list of generals to edit.
        /// </summary>
        [DataMember]
        public bool Invalid { get; set; }

        [DataMember]
        public bool Clanless { get; set; }

        /// <summary>
        /// Integer division truncates. Politics 70 and Intellect 85 give 155 / 20 = 7, minus 5 is
        /// 2. Sums from 0 to 19 give -5, and each further 20 points adds one.
        /// </summary>
        public int Ability
        {
            get { return (Politics + Intellect) / 20 - 5; }
        }

        /// <summary>
        /// Manage, Command and Supervise are plain sums of two of the stats Politics, Intellect and
        /// Force. For example, Politics 70 and Force 90 give Command 160.
        /// </summary>
        public int Manage
        {
            get { return Politics + Intellect; }
        }

        public int Command
        {
            get { return Politics + Force; }
        }

        public int Supervise
        {
            get { return Intellect + Force; }
        }

        /// <summary>
        /// Joins the surname and given name with no separator; string concatenation treats a null
        /// part as empty.
        /// </summary>
        public string Name
        {
            get
            {
                return SurName + FirstName;
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. That yields an independent record here, because
        /// every field is a value type or an immutable string.
        /// </summary>
        public General Clone()
        {
            return this.MemberwiseClone() as General;
        }

        /// <summary>
        /// other must not be null. Index, Invalid and Clanless are not compared. The derived
        /// Ability, Manage, Command, Supervise and Name follow from fields that are also compared,
        /// so they never decide the result on their own.
        /// </summary>
        public bool CheckSame(General other)
        {
            return other.Ability == this.Ability && other.AtCity == this.AtCity &&
                             other.Avatar == this.Avatar && other.Birth == this.Birth && other.Brothers == this.Brothers && other.Cavalry == this.Cavalry && other.Charm == this.Charm && other.Command == this.Command && other.Comment == this.Comment && other.Crossbow == this.Crossbow &&
                             other.Emperor == this.Emperor && other.End == this.End && other.Enginery == this.Enginery && other.English == this.English && other.Father == this.Father && other.FirstName == this.FirstName && other.Force == this.Force && other.Halberd == this.Halberd && other.Intellect == this.Intellect && other.Lead == this.Lead &&
                             other.Manage == this.Manage && other.Match == this.Match && other.Monicker == this.Monicker && other.Mother == this.Mother && other.Name == this.Name && other.NameStyle == this.NameStyle && other.Politics == this.Politics && other.Sex == this.Sex && other.Show == this.Show && other.Spear == this.Spear && other.Special == this.Special && other.StartMonth == this.StartMonth && other.StartYear == this.StartYear && other.Supervise == this.Supervise && other.SurName == this.SurName && other.Water == this.Water && other.Wife == this.Wife;
        }
    }
}
