/*
 * Describes a story script as nested serializable records. A SeasonAct holds SeasonChapter
 * entries, and each chapter holds SeasonPlay items directly as well as SeasonSection entries that
 * hold further plays. Each play ties a city, building and person to a run of dialogue lines and an
 * activity. It names where the story goes next by act, chapter and section strings rather than
 * object references. Dialogue lines and pop-ups also carry their own EventPlayID strings.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SanguoSeason.GameObjects.GameData
{
    [DataContract]
    public class SeasonAct
    {
        [DataMember]
        public string ActName { get; set; }
        [DataMember]
        public string ActDesc { get; set; }
        [DataMember]
        public string ActPic { get; set; }
        [DataMember]
        public SeasonChapter[] ChapterArray { get; set; }
    }
    [DataContract]
    public class SeasonChapter
    {
        [DataMember]
        public string ChapterName { get; set; }
        [DataMember]
        public SeasonPlay[] PlayArray { get; set; }
        [DataMember]
        public SeasonSection[] SectionArray { get; set; }
    }
    [DataContract]
    public class SeasonSection
    {
        [DataMember]
        public string SectionName { get; set; }
        [DataMember]
        public SeasonPlay[] PlayArray { get; set; }
    }
    [DataContract]
    public class SeasonPlay
    {
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string Build { get; set; }
        [DataMember]
        public string Person { get; set; }
        [DataMember]
        public DialogueBasic[] DialogueBasics { get; set; }
        [DataMember]
        public ActivityBasic ActivityBasic { get; set; }
        /// <summary>
        /// Set to true by the field initializer only when the object is built through a
        /// constructor; unlike its neighbours it is a public field, not a property.
        /// </summary>
        [DataMember]
        public bool Initiative = true;
        [DataMember]
        public string NextAct { get; set; }
        [DataMember]
        public string NextChapter { get; set; }
        [DataMember]
        public string NextSection { get; set; }
    }
    /// <summary>
    /// Declared as a struct, so each DialogueBasic in the array is a value; PopUpBasic is a class,
    /// so a line's pop-up is null until one is assigned.
    /// </summary>
    [DataContract]
    public struct DialogueBasic
    {
        [DataMember]
        public string Speaker { get; set; }
        [DataMember]
        public string Content { get; set; }
        [DataMember]
        public string ContentParams { get; set; }
        [DataMember]
        public int SpeakIndex { get; set; }
        [DataMember]
        public PopUpBasic PopUpBasic { get; set; }
        [DataMember]
        public string EventPlayID { get; set; }
    }
    [DataContract]
    public struct ActivityBasic
    {
        [DataMember]
        public string EventPlayID { get; set; }
    }
    [DataContract]
    public class PopUpBasic
    {
        [DataMember]
        public string Picture { get; set; }
        [DataMember]
        public string Speaker { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public string Choices { get; set; }
        [DataMember]
        public string NextSection { get; set; }
        [DataMember]
        public string EventPlayID { get; set; }
    }

}
