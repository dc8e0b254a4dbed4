using System.Runtime.Serialization; 
namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A value-type history note; copies are independent, and a default instance has all strings
    /// null.
    /// </summary>
    [DataContract]
    public struct History
    {
        ///<summary>
        ///English
        ///</summary>
        [DataMember]
        public string English { get; set; }

        ///<summary>
        ///标题
        ///</summary>
        [DataMember]
        public string Title { get; set; }

        ///<summary>
        ///出处
        ///</summary>
        [DataMember]
        public string Source { get; set; }

        ///<summary>
        ///内容
        ///</summary>
        [DataMember]
        public string Message { get; set; }
    }
}
