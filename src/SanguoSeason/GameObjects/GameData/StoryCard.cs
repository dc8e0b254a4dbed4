using System.Runtime.Serialization;
namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A story card keyed by hero name, with a short Little summary and the full Content text.
    /// </summary>
    [DataContract]
    public class StoryCard : object
    {
        ///<summary>
        ///英雄名
        ///</summary>
        [DataMember]
        public string Name;

        ///<summary>
        ///标题
        ///</summary>
        [DataMember]
        public string Title;

        ///<summary>
        ///出处
        ///</summary>
        [DataMember]
        public string Source;

        ///<summary>
        ///内容
        ///</summary>
        [DataMember]
        public string Little;

        ///<summary>
        ///内容
        ///</summary>
        [DataMember]
        public string Content;
    }
}
