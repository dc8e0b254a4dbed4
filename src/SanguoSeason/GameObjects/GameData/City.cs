using Microsoft.Xna.Framework;
using System.Runtime.Serialization;
namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// A named scene inside a city with its map position.
    /// </summary>
    [DataContract]
    public struct Scene
    {
        ///<summary>
        ///场景名
        ///</summary>
        [DataMember]
        public string ID { get; set; }

        ///<summary>
        ///场景位置
        ///</summary>
        [DataMember]
        public Vector2 Position { get; set; }
    }

    /// <summary>
    /// A city record; Position places it on the map and Boatyard controls whether a dock is drawn.
    /// </summary>
    [DataContract]
    public class City : object
    {
        ///<summary>
        ///序号
        ///</summary>
        [DataMember]
        public int Index { get; set; }

        ///<summary>
        ///英文名
        ///</summary>
        [DataMember]
        public string English { get; set; }

        ///<summary>
        ///城市名
        ///</summary>
        [DataMember]
        public string Name { get; set; }

        ///<summary>
        /// CityType
        ///</summary>
        [DataMember]
        public CityType CityType { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// 是否显示码头
        /// </summary>
        [DataMember]
        public bool Boatyard { get; set; }

        /// <summary>
        /// 是否被占领
        /// </summary>
        [DataMember]
        public bool Occupied { get; set; }

        ///<summary>
        ///城市位置
        ///</summary>
        [DataMember]
        public Vector2 Position { get; set; }
        ///<summary>
        ///场景
        ///</summary>
        [DataMember]
        public Scene[] SceneArray { get; set; }
    }
}
