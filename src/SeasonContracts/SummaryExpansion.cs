/*
 * Serializable summary contracts. Summary groups lists of expanded game data, extended battle
 * data, generals, avatars and extras, most entries carrying an optional nested DataFileLite, while
 * ExpandDetail holds lists of DetailItem entries for one ID. All values are public fields or
 * properties marked [DataMember], with numeric-looking values such as CitiesNumber, Year and Money
 * kept as strings. The Clone methods differ in depth: GameDataExpandLite also copies its nested
 * DataFileLite, whereas Summary and DataFileLite copy only the top level.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SeasonContracts
{
    [DataContract]
    public class GameDataExpandLite
    {
        [DataMember]
        public string English;

        [DataMember]
        public GameDataLoadState GameDataLoadState;

        [DataMember]
        public string Title;
        [DataMember]
        public string HeroName;
        [DataMember]
        public string HeroViewName;
        [DataMember]
        public string Avatar;
        [DataMember]
        public string Act;
        [DataMember]
        public string Chapter;
        [DataMember]
        public string Residence;
        [DataMember]
        public string CitiesNumber;
        [DataMember]
        public string Year;
        [DataMember]
        public string Month;
        [DataMember]
        public string File;
        [DataMember]
        public string Picture;
        [DataMember]
        public string Detail;
        [DataMember]
        public string CustomAvatars;
        [DataMember]
        public string Desc;
        [DataMember]
        public int UserID;
        [DataMember]
        public string UserName;
        [DataMember]
        public string Money;
        [DataMember]
        public string Version;

        /// <summary>
        /// Downloads and UserID are the only int fields of this class; other numeric-looking values
        /// such as Money are strings.
        /// </summary>
        [DataMember]
        public int Downloads;

        [DataMember]
        public string[] Extends;
        [DataMember]
        public string Status;

        [DataMember]
        public DataFileLite DataFileLite;

        /// <summary>
        /// Two levels deep: the entry and its DataFileLite are separate objects in the clone, but
        /// the Extends array and the arrays inside DataFileLite are still shared with the original.
        /// </summary>
        public GameDataExpandLite Clone()
        {
            // MemberwiseClone keeps the runtime type, so the as cast never yields null here.
            var theClone = MemberwiseClone() as GameDataExpandLite;
            // A null DataFileLite is left null; calling Clone on it without this check would
            // throw.
            if (theClone.DataFileLite != null)
                theClone.DataFileLite = theClone.DataFileLite.Clone();

            return theClone;
        }

    }

    [DataContract]
    public class GameDataExtendLite
    {
        [DataMember]
        public string File;
        [DataMember]
        public string BattleName { get; set; }
        [DataMember]
        public string FullName { get; set; }
        [DataMember]
        public string Countries { get; set; }
        [DataMember]
        public DataFileLite DataFileLite;
    }

    [DataContract]
    public class GeneralDataLite
    {
        [DataMember]
        public string English { get; set; }
        [DataMember]
        public string GeneralName { get; set; }
        [DataMember]
        public string Avatar { get; set; }
        [DataMember]
        public DataFileLite DataFileLite;
    }

    [DataContract]
    public class AvatarLite
    {
        [DataMember]
        public string English { get; set; }
        [DataMember]
        public DataFileLite DataFileLite;
    }

    [DataContract]
    public class ExtraLite
    {
        [DataMember]
        public string English { get; set; }
        [DataMember]
        public DataFileLite DataFileLite;
    }

    [DataContract]
    public class Summary : RecordBase
    {
        [DataMember]
        public string SummaryStatus;
        [DataMember]
        public List<GameDataExpandLite> HeroList;
        [DataMember]
        public List<GameDataExpandLite> BattleList;
        [DataMember]
        public List<GameDataExpandLite> CreateBattleList;
        [DataMember]
        public List<GameDataExpandLite> DownBattleList;
        [DataMember]
        public List<GameDataExtendLite> ExtendList;
        [DataMember]
        public List<GeneralDataLite> GeneralList;
        [DataMember]
        public List<AvatarLite> AvatarList;
        [DataMember]
        public List<ExtraLite> ExtraList;

        /// <summary>
        /// Shallow copy: every list, including HeroList and BattleList, is the same instance in
        /// both objects, so adding to or removing from a list in the clone changes the original
        /// too; fields inherited from RecordBase are copied the same way.
        /// </summary>
        public Summary Clone()
        {
            return MemberwiseClone() as Summary;
        }
    }

    [DataContract]
    public class ExpandDetail : RecordBase
    {
        [DataMember]
        public string ID;
        [DataMember]
        public string Status;

        [DataMember]
        public List<DetailItem> Countries;
        [DataMember]
        public List<DetailItem> CityDatas;
        [DataMember]
        public List<DetailItem> Generals;
        [DataMember]
        public List<DetailItem> Comments;

        [DataMember]
        public DataFileLite DataFileLite;
    }

    [DataContract]
    public class DetailItem
    {
        [DataMember]
        public string ID;
        [DataMember]
        public string Name;
        [DataMember]
        public string Desc;
        [DataMember]
        public string Time;
        [DataMember]
        public string[] Extends;
    }
}
