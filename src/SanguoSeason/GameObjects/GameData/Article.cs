using System.Runtime.Serialization; 
namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A readable article entry; Content holds one string per paragraph or line.
    /// </summary>
    [DataContract]
    public class Article : object
    {
        ///<summary>
        ///文章序号
        ///</summary>
        [DataMember]
        public int Index { get; set; }

        ///<summary>
        ///文章标题
        ///</summary>
        [DataMember]
        public string Title { get; set; }

        ///<summary>
        ///作者
        ///</summary>
        [DataMember]
        public string Author { get; set; }

        ///<summary>
        ///文章内容
        ///</summary>
        [DataMember]
        public string[] Content { get; set; }

        ///<summary>
        ///是否启用
        ///</summary>
        [DataMember]
        public bool Enable { get; set; }
    }
}
