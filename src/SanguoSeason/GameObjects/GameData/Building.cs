/*
 * Serializable map building tied to a city by name, with two session-only views that are not part
 * of the data contract. CityData is resolved lazily from the session's GameDataExpand city list
 * and cached. The generals list is held in a field set through SetGeneralDataList or
 * AddGeneralData. Both getters return null whenever no session is active.
 */
using Microsoft.Xna.Framework;
using System.Runtime.Serialization;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataExpand;
using System.Collections.Generic;
using System.Linq;

namespace SanguoSeason.GameObjects.GameData
{
    [DataContract]
    public class Building : object
    {
        ///<summary>
        ///建筑名
        ///</summary>
        [DataMember]
        public string Name { get; set; }

        ///<summary>
        ///建筑物位置
        ///</summary>
        [DataMember]
        public Vector2 Position { get; set; }

        /// <summary>
        /// 城市
        /// </summary>
        [DataMember]
        public string City { get; set; }

        ///<summary>
        ///可启动
        ///</summary>
        [DataMember]
        public bool Enable { get; set; }

        private CityData cityData ;
        public CityData CityData
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // Only a found result is cached: a failed lookup stays null and is retried on
                    // the next read. A cached value is kept even if City later changes.
                    if (cityData == null)
                        cityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(ci => ci.Name == City);
                    return cityData;
                }
                return null;
            }
        }

        private List<GeneralData> generalDataList;
        public List<GeneralData> GeneralDataList
        {
            get
            {
                if (SeasonBase.SessionActive)
                    return generalDataList;
                return null;
            }
        }
        /// <summary>
        /// Goes through the getter, so a session must be active and a list must already have been
        /// set with SetGeneralDataList.
        /// </summary>
        public void AddGeneralData(GeneralData gen)
        {
            var tempList = GeneralDataList;
            tempList.Add(gen);
            generalDataList = tempList;
        }
        /// <summary>
        /// Stores the given list itself, so later changes by the caller show through
        /// GeneralDataList.
        /// </summary>
        public void SetGeneralDataList(List<GeneralData> list)
        {
            generalDataList = list;
        }


        public Building()
        {

        }
        public Building(string name, Vector2 position, string city, bool enable)
        {
            Name = name;
            Position = position;
            City = city;
            Enable = enable;
        }
    }
}
