/*
 * Models one army marching on the campaign map, and a treasure held by an owner. A Travel keeps
 * its route as an array of CityLine segments plus an integer Index, the distance travelled from
 * the start of the first segment. GetCityLine, GetCityLineElapsedDistance and GetPosition each
 * walk that array, summing segment distances to find where Index falls, and MoveOnTravel steps
 * Index by one. Cities, generals, the source army and the country are stored as names and resolved
 * through the active session, some of them cached in unsaved fields. The constructor picks a route
 * search by travel category and then sets owner, distance, starting Index, crew, morale and speed,
 * while TreasureOwner resolves its treasure and skill from session data by name.
 */
using Microsoft.Xna.Framework;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GamePanels;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameDataManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// Saved state of a marching army; cities, generals and other armies are held as names and
    /// resolved against the running session when read.
    /// </summary>
    [DataContract]
    public class Travel : ICharacterEffect
    {
        [DataMember]
        public string Owner { get; set; }
        /// <summary>
        /// Chooses which route search the constructor runs, and so which of FromCity/FromTravel and
        /// TargetCity/TargetTravel are filled.
        /// </summary>
        [DataMember]
        public TravelCategory TravelCategory;

        [DataMember]
        public string FromCity;
        /// <summary>
        /// Source army as its captain's name plus the suffix "Travel"; FromTravelData strips the
        /// suffix to find that army again.
        /// </summary>
        [DataMember]
        public string FromTravel;

        [DataMember]
        public string TargetCity;
        [DataMember]
        public string TargetTravel;
        /// <summary>
        /// Cache for FromCityData; it is not a data member, so it is empty after loading and
        /// refilled on first read, and a failed lookup leaves it null to be retried next time.
        /// </summary>
        CityData fromCityData;
        public CityData FromCityData
        {
            get
            {
                if (SeasonBase.SessionActive && fromCityData == null)
                {
                    fromCityData = Session.Singleton.GameDataExpand.CityDataList.FirstOrDefault(cd => cd.Name == FromCity);
                }
                return fromCityData;
            }
        }
        Travel fromTravelData;
        public Travel FromTravelData
        {
            get
            {
                if (SeasonBase.SessionActive && fromTravelData == null)
                {
                    // Locks the shared TravelList while searching, so the search does not overlap
                    // other code that locks the same list.
                    lock (Session.Singleton.GameDataExpand.TravelList)
                    {
                        // Reverses the constructor's naming: FromTravel "ATravel" gives captain
                        // "A".
                        fromTravelData = Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(tr => tr.Captain == FromTravel.Replace("Travel",""));
                    }
                }
                return fromTravelData;
            }
        }
        [DataMember]
        public bool GoBackWhenWin;
        [DataMember]
        public bool noMoneyWarned;
        [DataMember]
        public bool noProvenderWarned;
        [DataMember]
        public bool CaptureEmptyCoastCity = true;
        [DataMember]
        public bool CannotControl = false;
        [DataMember]
        public Microsoft.Xna.Framework.Vector2 BoatSeaPos;
        [DataMember]
        public bool BoatSea = false;
        /// <summary>
        /// Not cached: each read searches the session's general list for the Captain name, and it
        /// is null without a session.
        /// </summary>
        public GeneralData CaptainGeneralData
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    return Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == Captain);
                }
                return null;
            }
        }
        [DataMember]
        public Vector2 TargetPosition { get; set; }
        [DataMember]
        public string Captain { get; set; }
        [DataMember]
        public string SubCaptain { get; set; }
        [DataMember]
        public string BrainMan { get; set; }
        [DataMember]
        public string[] Generals { get; set; }
        //钱
        [DataMember]
        public int Money { get; set; }
        //粮草
        [DataMember]
        public int Provender { get; set; }
        /// <summary>
        /// Route as consecutive city lines; Index counts distance from the start of the first line
        /// across all of them.
        /// </summary>
        [DataMember]
        public CityLine[] Channel { get; set; }

        private string ownerDisplay;
        /// <summary>
        /// 显示在界面的所有者
        /// </summary>
        public string OwnerDisplay
        {
            get
            {
                // Computed once and cached; an empty string counts as not yet computed.
                if (SeasonBase.SessionActive && String.IsNullOrEmpty(ownerDisplay))
                {
                    // Owner keys starting with "Custom" are looked up in the session's own general
                    // list and all others in the base game data, matching on the general's English
                    // key.
                    GameObjects.GameData.General general = (Owner.StartsWith("Custom") ? Session.Singleton.GameDataExpand.GeneralList:Session.GameData.GeneralList).FirstOrDefault(ge => ge.English == Owner);
                    if (general != null)
                    {
                        ownerDisplay = general.Name;
                    }
                    else
                    {
                        // Falls back to the raw owner key when no general matches.
                        ownerDisplay = Owner;
                    }
                }
                return ownerDisplay;
            }
        }

        public string DisplayOwner
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // The is-test is true whenever Singleton is non-null, so null is passed only
                    // when there is no session object.
                    return CountryManager.GetDisplayOwner(Owner, (Session.Singleton is Session ? Session.Singleton.GameDataExpand : null), null);
                }
                return "";
            }
        }

        public StatusType SoldierStatus
        {
            get
            {
                // Bands are below 55 Bad, 55 to 74 Common, 75 and up Good; for example morale 60
                // gives Common.
                if (Morale < 75)
                {
                    if (Morale < 55)
                    {
                        return StatusType.Bad;
                    }
                    return StatusType.Common;
                }
                return StatusType.Good;
            }
        }

        /// <summary>
        /// 所在城市
        /// </summary>
        public CityData CurrentCityData;

        [DataMember]
        public TravelMode TravelMode;

        [DataMember]
        public TravelState TravelState { get; set; }
        [DataMember]
        public int Distance { get; set; }
        [DataMember]
        public int Speed { get; set; }
        [DataMember]
        public int SpeedPlus1 { get; set; }
        [DataMember]
        public int SpeedPlus2 { get; set; }
        /// <summary>
        /// 路径的位置指示符
        /// </summary>
        [DataMember]
        public int SmallIndex { get; set; }
        /// <summary>
        /// 移动距离的指示器
        /// </summary>
        [DataMember]
        public int Index { get; set; }
        [DataMember]
        public int ElapsedDistance { get; set; }
        [DataMember]
        public int ElapsedTime { get; set; }
        
        /// <summary>
        /// Backing field that GetPosition also writes directly; the property setter does nothing
        /// beyond assignment.
        /// </summary>
        SanguoSeason.GameObjects.GameData.Direction direction;
        [DataMember]
        public SanguoSeason.GameObjects.GameData.Direction Direction
        {
            get { return direction; }
            set
            {
                direction = value;
            }
        }
        /// <summary>
        /// 当前头像图标位置，摸拟是否正在移动
        /// </summary>
        [DataMember]
        public Vector2X CurrentVector2X { get; set; }
        [DataMember]
        public CharacterEffect CharacterEffect { get; set; }
        /// <summary>
        /// Point from the previous GetPosition call, compared with nowPos to decide whether the
        /// army moved and which way.
        /// </summary>
        Vector2 position = new Vector2() { X = 0, Y = 0 };
        /// <summary>
        /// Point produced by the latest GetPosition call.
        /// </summary>
        [DataMember]
        public Vector2 nowPos = new Vector2() { X = 0, Y = 0 };

        [DataMember]
        public int AvatarIndex { get; set; }

        [DataMember]
        public string OwnerFlag { get; set; }

        /// <summary>
        /// 是否返回
        /// </summary>
        [DataMember]
        public bool MoveBack { get; set; }


        /// <summary>
        /// 战略行动
        /// </summary>
        [DataMember]
        public TravelStrategy TravelStrategy { get; set; }

        [DataMember]
        public string OnTravelArrivedEventId;
        [DataMember]
        public string OnBattleFinishedEventId;
        [DataMember]
        public bool EntryNotOwnCity;

        [DataMember]
        public CityLine CurrentCityLine;

        [DataMember]
        public float WarnedTime = 5f;

        /// <summary>
        /// Battle field held here until StartDetailBattle adds it to the session's battle list.
        /// </summary>
        [DataMember]
        public BattleField tempField;

        /// <summary>
        /// 是否向城市输送士兵
        /// </summary>
        [DataMember]
        public bool ChangeSoldiers = true; 

        /// <summary>
        /// 兵的数量
        /// </summary>
        [DataMember]
        public int Soldier { get; set; }

        /// <summary>
        /// 士气
        /// </summary>
        [DataMember]
        public int Morale { get; set; }

        [DataMember]
        public int SkillCurrent { get; set; }
        [DataMember]
        public int SkillFull = 100;

        /// <summary>
        /// Resolved from the Generals names through GeneralManager on each read, and null without a
        /// session; change membership through the setter or Generals.
        /// </summary>
        public List<GeneralData> GeneralDataList
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    if (Generals != null && Generals.Length != 0)
                    {
                        return GameObjects.GameDataManager.GeneralManager.GetGeneralDataList(Generals);
                    }
                    else
                    {
                        return new List<GeneralData>();
                    }
                }
                return null;
            }
            set
            {
                if (SeasonBase.SessionActive)
                {
                    // Null or empty input sets Generals to null rather than to an empty array;
                    // without a session the setter does nothing.
                    if (value == null || value.Count == 0)
                    {
                        Generals = null;
                    }
                    else
                    {
                        Generals = value.Select(ge => ge.Name).ToArray();
                    }
                }
            }
        }


        public int SoldierNumber
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    int tempSoldierNumber = 0;
                    // Each read resolves the generals again, so every call repeats the name
                    // lookup.
                    foreach (var gen in GeneralDataList)
                    {
                        tempSoldierNumber += gen.SoldierNumber;
                    }
                    return tempSoldierNumber;
                }
                return 0;
            }
        }

        public int AllSoldierNumber
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // The Soldier count is added on top of the troops led by the generals.
                    return Soldier + SoldierNumber;
                }
                return 0;
            }
        }

        public GeneralData BrainManGeneralData
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    return Session.Singleton.GameDataExpand.GeneralDataList.FirstOrDefault(ge => ge.Name == BrainMan);
                }
                return null;
            }
        }

        public bool IsOwn
        {
            get
            {
                // An army is the player's when its owner key equals the session's BattleHeroName.
                return SeasonBase.SessionActive && Owner == Session.Singleton.GameDataExpand.BattleHeroName;
            }
        }

        public Country Country
        {
            get
            {
                Country country;
                if (SeasonBase.SessionActive)
                {
                    lock (Session.Singleton.GameDataExpand.CountryList)
                    {
                        // First country whose Emperor equals this army's Owner; null if none
                        // matches.
                        country = Session.Singleton.GameDataExpand.CountryList
                           .FirstOrDefault(co => co.Emperor == Owner);
                    }
                }
                else
                {
                    return null;
                }
                return country;
            }
        }

        public Travel()
        {
        }

        /// <summary>
        /// The arguments must match travelCategory, since each branch reads only its own pair:
        /// fromCity or fromTravel, and targetCity or targetTravel.
        /// </summary>
        public Travel(TravelCategory travelCategory, TravelMode travelMode, CityData fromCity, Travel fromTravel, CityData targetCity, Travel targetTravel, Vector2 targetPosition, int money, int provender, List<GeneralData> generalDataList, string caption = null, string subCaption = null, string brainMan = null)
        {
            this.TravelCategory = travelCategory;
            TravelMode = travelMode;
            if (fromCity != null)
            {
                FromCity = fromCity.Name;
            }
            if (fromTravel != null)
            {
                FromTravel = fromTravel.Captain + "Travel";
            }
            if (targetCity != null)
            {
                TargetCity = targetCity.Name;
            }
            if (targetTravel != null)
            {
                TargetTravel = targetTravel.Captain + "Travel";
            }
            TargetPosition = targetPosition;
            // SkillFull's initializer runs before the constructor body, so a new army starts with
            // 100 - 20 = 80.
            SkillCurrent = SkillFull - 20;
            // Random.Next excludes its upper bound, so avatars 1 to 5 are picked; GoBoat later
            // forces 6.
            AvatarIndex = Session.random.Next(1, 6);
            // Offsets are distances inside the first or last line where a camp stands, filled by
            // the ref overloads of FindTravelPath.
            int fromOffset = 0;
            int targetOffset = 0;
            List<CityLine> path = null;
            if (travelCategory == TravelCategory.CityToCity)
            {
                Owner = FromCityData.Owner;
                path = TravelManager.FindTravelPath(Owner, FromCity, TargetCity, targetPosition);
                Distance = CityLineManager.SumDistance(path);
            }
            else if (travelCategory == TravelCategory.CityToCamp)
            {
                Owner = FromCityData.Owner;
                path = TravelManager.FindTravelPath(Owner, FromCity, targetTravel, targetPosition, ref targetOffset);
                // The route ends on the line holding the target camp, so subtracting targetOffset
                // stops Distance at the camp; for example, lines summing to 50 with targetOffset 8
                // give 42.
                Distance = CityLineManager.SumDistance(path) - targetOffset;
            }
            else if (travelCategory == TravelCategory.CampToCity)
            {
                Owner = fromTravel.Owner;
                path = TravelManager.FindTravelPath(Owner, fromTravel, TargetCity, targetPosition, ref fromOffset);
                Distance = CityLineManager.SumDistance(path);
                // The army starts fromOffset units into the first line, where the source camp
                // stands, while Distance still counts the whole route.
                Index = fromOffset;
            }
            else if (travelCategory == TravelCategory.CampToCamp)
            {
                Owner = fromTravel.Owner;
                path = TravelManager.FindTravelPath(Owner, fromTravel, targetTravel, targetPosition, ref fromOffset, ref targetOffset);
                Distance = CityLineManager.SumDistance(path) - targetOffset;
                Index = fromOffset;
            }
            else if (travelCategory == TravelCategory.GoBoat)
            {
                Owner = FromCityData.Owner;
                // Takes the first boat line that lists FromCity; the army rides that line to the
                // far end of its last segment.
                TravelLine travelLine = Session.GameData.TravelLineList.FirstOrDefault(tl => tl.Cities.Contains(FromCity));
                if (travelLine == null)
                {
                    throw new Exception("NoBoatyardCity:" + FromCity);
                }
                // Session.TravelLineList maps each boat line's name to its route segments.
                path = Session.TravelLineList[travelLine.Name];
                TargetCity = path.Last().City2;
                Distance = CityLineManager.SumDistance(path);
                // Sums the segments before the first one that starts at FromCity, so Index begins
                // there; for example, segments of 10, 20 and 15 with FromCity starting the third
                // give Index 30.
                for (int i = 0; i < path.Count; i++)
                {
                    if (path[i].City1 == FromCity)
                    {
                        break;
                    }
                    fromOffset += path[i].Distance;
                    Index = fromOffset;
                }
                AvatarIndex = 6;
            }
            // A search that found no route, or a category none of the branches handles, aborts
            // construction.
            if (path == null || path.Count == 0)
            {
                throw new Exception("NotExistRoad");
            }
            Channel = path.ToArray();
            // Generals must be filled before ReComputeMorale, which averages over them.
            Generals = generalDataList.Select(ge => ge.Name).ToArray();
            // A given captain also sets the sub-captain and adviser exactly as passed, even when
            // they are null; without one, TravelManager.AutoJobSetting assigns the roles.
            if (!String.IsNullOrEmpty(caption))
            {
                Captain = caption;
                SubCaptain = subCaption;
                BrainMan = brainMan;
            }
            else
            {
                TravelManager.AutoJobSetting(this);
            }
            ReComputeMorale();
            Money = money;
            Provender = provender;
            this.TravelState = GameObjects.GameDataExpand.TravelState.NormalSpeed;
            if (Session.Singleton.GameDataExpand.GameType == GameType.Common)
            {
                Speed = Session.CommonTravelSpeed;
            }
            else
            {
                Speed = Session.QuickTravelSpeed;
            }
            // The flag is derived from Owner, which the category branch has already set.
            OwnerFlag = CountryManager.GetOwnerFlag(Owner);
        }

        /// <summary>
        /// Sets Morale to the integer average of the generals' SoldierMorale and needs at least one
        /// general, since it divides by the count; for example, 70, 80 and 82 give 232 / 3 = 77.
        /// </summary>
        public void ReComputeMorale()
        {
            int temp = 0;
            foreach (var gen in GeneralDataList)
            {
                temp += gen.SoldierMorale;
            }
            Morale = temp / GeneralDataList.Count;
        }

        /// <summary>
        /// Sums troops only for generals whose SoldierType matches; zero when none do.
        /// </summary>
        public int GetSoldierNumber(SoldierType type)
        {
            int tempSoldierNumber = 0; ;
            foreach (var gen in GeneralDataList)
            {
                if (gen.SoldierType == type)
                {
                    tempSoldierNumber += gen.SoldierNumber;
                }
            }
            return tempSoldierNumber;
        }

        /// <summary>
        /// 获取当前走的路径
        /// </summary>
        /// <returns></returns>
        public GameData.CityLine GetCityLine()
        {
            if (TravelMode == SanguoSeason.GameObjects.GameData.TravelMode.Normal || TravelMode == SanguoSeason.GameObjects.GameData.TravelMode.BoatRiver || TravelMode == SanguoSeason.GameObjects.GameData.TravelMode.BoatSeaCoast)
            {
                if (Channel != null && Channel.Length != 0)
                {
                    int tempIndex = 0;
                    foreach (var cl in Channel)
                    {
                        if (tempIndex + cl.Distance >= Index)
                        {
                            return cl;
                        }
                        tempIndex += cl.Distance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 当前路径已走过的距离
        /// </summary>
        /// <returns></returns>
        public int GetCityLineElapsedDistance()
        {
            int tempIndex = 0;
            foreach (var cl in Channel)
            {
                if (tempIndex + cl.Distance >= Index)
                {
                    return Index - tempIndex;
                }
                tempIndex += cl.Distance;
            }
            return 0;

        }

        /// <summary>
        /// 获取旅行者的坐标位置
        /// </summary>
        /// <returns></returns>
        public Vector2 GetPosition()
        {
            int tempIndex = 0;
            if (TravelMode != SanguoSeason.GameObjects.GameData.TravelMode.BoatSea && Channel != null)
            {
                foreach (var cl in Channel)
                {
                    if (tempIndex + cl.Distance >= Index)
                    {
                        position = nowPos;
                        // The offset into the line indexes its point list and is clamped to the
                        // last point; for example, offset 12 on a line with 10 points uses point
                        // 9.
                        Vector2X vec = cl.Positions[(Index - tempIndex) < cl.Positions.Length ? (Index - tempIndex) : cl.Positions.Length - 1];
                        nowPos = vec.Vector2;
                        BoatSeaPos = nowPos;
                        if (TravelState != GameObjects.GameDataExpand.TravelState.Residence && TravelState != GameObjects.GameDataExpand.TravelState.FarmStation)
                        {
                            // Facing changes only when the point changed, so a stopped army keeps
                            // its last direction.
                            if (position != nowPos)
                            {
                                float xDistance = nowPos.X - position.X;
                                float yDistance = nowPos.Y - position.Y;
                                // Normal mode picks one of four diagonals from the signs of the
                                // step: dx -3 with dy 2 gives LeftDown, and dx 0 with dy 1 fails
                                // every test and gives RightDown.
                                if (TravelMode == GameObjects.GameData.TravelMode.Normal)
                                {
                                    //确定相对于当前阶段的方向
                                    if ((xDistance < 0) && (yDistance >= 0))
                                    {
                                        direction = SanguoSeason.GameObjects.GameData.Direction.LeftDown;
                                    }
                                    else if ((xDistance <= 0) && (yDistance < 0))
                                    {
                                        direction = SanguoSeason.GameObjects.GameData.Direction.LeftUp;
                                    }
                                    else if ((xDistance > 0) && (yDistance <= 0))
                                    {
                                        direction = SanguoSeason.GameObjects.GameData.Direction.RightUp;
                                    }
                                    else
                                    {
                                        direction = SanguoSeason.GameObjects.GameData.Direction.RightDown;
                                    }
                                }
                                else
                                {
                                    // Boat modes use the direction stored on the route point, and
                                    // None keeps the previous facing.
                                    if (!MoveBack)
                                    {
                                        GameData.Direction direction = vec.Direction;
                                        if (direction != GameObjects.GameData.Direction.None)
                                        {
                                            Direction = direction;
                                        }
                                    }
                                    else
                                    {
                                        // Moving back uses the point's Direction2 if set,
                                        // otherwise its forward Direction, reversed in either
                                        // case; these locals shadow the direction field, so the
                                        // assignments go through the Direction property.
                                        GameData.Direction direction = vec.Direction2;
                                        if (direction == GameObjects.GameData.Direction.None)
                                        {
                                            Direction = CityLine.ReverseDirection(vec.Direction);
                                        }
                                        else
                                        {
                                            Direction = CityLine.ReverseDirection(direction);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Residence and FarmStation get their own facings only in Normal mode;
                            // in boat modes the direction is left as it was.
                            if ((TravelState == GameObjects.GameDataExpand.TravelState.Residence)
                                && (TravelMode == SanguoSeason.GameObjects.GameData.TravelMode.Normal))
                            {
                                direction = SanguoSeason.GameObjects.GameData.Direction.Residence;
                            }
                            else if ((TravelState == GameObjects.GameDataExpand.TravelState.FarmStation)
                                && (TravelMode == SanguoSeason.GameObjects.GameData.TravelMode.Normal))
                            {
                                direction = SanguoSeason.GameObjects.GameData.Direction.FarmStation;
                            }
                        }
                        return nowPos;
                    }
                    tempIndex += cl.Distance;
                }
            }
            else
            {
                nowPos = this.BoatSeaPos;
                return this.BoatSeaPos;
            }
            return Vector2.Zero;
        }

        public void AddGeneralData(GeneralData gen)
        {
            List<GeneralData> tempGenList = new List<GeneralData>();
            tempGenList.Add(gen);
            AddGeneralDataList(tempGenList);
        }

        public void AddGeneralDataList(List<GeneralData> gensList)
        {
            AddGenerals(gensList.Select(ge => ge.Name).ToArray());
        }

        /// <summary>
        /// Merges names into Generals, keeping the existing order and appending each new name once,
        /// so duplicates within the argument are dropped too; for example, [A, B] plus [B, C, C]
        /// gives [A, B, C].
        /// </summary>
        public void AddGenerals(string[] generals)
        {
            List<String> tempGenerals = new List<string>();
            foreach (string genName in Generals)
            {
                tempGenerals.Add(genName);
            }
            foreach (string genName in generals)
            {
                if (!tempGenerals.Contains(genName))
                {
                    tempGenerals.Add(genName);
                }
            }
            // With a session active this clears Generals through the setter, and the next line
            // then stores the merged array, so these two steps must stay in this order.
            GeneralDataList = null;
            Generals = tempGenerals.ToArray();
        }

        /// <summary>
        /// Without a session GeneralDataList is null and nothing changes; otherwise the generals
        /// whose names are not listed are kept, and removing all of them leaves an empty array, not
        /// null.
        /// </summary>
        public void ReduceGenerals(string[] generals)
        {
            
            if (GeneralDataList != null)
            {
                List<GeneralData> tempGenList = GeneralDataList.Where(ge => !generals.Contains(ge.Name)).ToList();
                if (tempGenList != null && tempGenList.Count > 0)
                {
                    Generals = tempGenList.Select(ge => ge.Name).ToArray();
                }
                else
                {
                    Generals = new string[]{};
                }
            }
        }

        /// <summary>
        /// Removes generals by name match against selectedGenerals; if none remain, Generals ends
        /// as an empty array.
        /// </summary>
        public void ReduceGenerals(List<GeneralData> selectedGenerals)
        {
            List<String> tempGenerals = new List<string>();
            foreach (GeneralData gen in GeneralDataList)
            {
                if (selectedGenerals.FirstOrDefault(ge => ge.Name == gen.Name) == null)
                {
                    tempGenerals.Add(gen.Name);
                }
            }
            GeneralDataList = null;
            Generals = tempGenerals.ToArray();
        }

        /// <summary>
        /// Has an event-handler signature so it can be attached to an event; the sender and
        /// arguments are ignored.
        /// </summary>
        public void TakeCityAndArrive(object sender, EventArgs e)
        {
            TravelManager.TakeCity(CurrentCityData, this);
        }

        public void ArriveOwnCity(object sender, EventArgs e)
        {
            TravelManager.ArrivedCity(CurrentCityData, this);
        }

        /// <summary>
        /// tempField must be set before this handler runs.
        /// </summary>
        public void StartDetailBattle(object sender, EventArgs e)
        {
            Session.Singleton.GameDataExpand.BattleFieldList.Add(this.tempField);
        }

        /// <summary>
        /// Declining the detailed battle leaves the army stationed in Residence.
        /// </summary>
        public void CancelDetailBattle(object sender, EventArgs e)
        {
            this.TravelState = GameObjects.GameDataExpand.TravelState.Residence;
        }

        /// <summary>
        /// Takes the army's talk bubble off the map, for an army that is removed.
        /// </summary>
        public void Dispose()
        {
            if (SanguoSeason.GameScreens.MainGameScreen.Current != null)
            {
                // Locks the talk list so the removal does not overlap other code that locks the
                // same list.
                lock (SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList)
                {
                    SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList.RemoveAll(ta => ta.Travel == this);
                }
            }
        }

        /// <summary>
        /// Moves one distance unit per call, backwards when MoveBack is set; Index is not clamped
        /// here, so GetCityLine returns null once Index passes the end of the route.
        /// </summary>
        public void MoveOnTravel(object sender, EventArgs e)
        {
            if (MoveBack)
            {
                Index--;
            }
            else
            {
                Index++;
            }
        }

    }

    /// <summary>
    /// A quantity of a named treasure held by an owner; Name may be the treasure's English key or
    /// its catalogue name, since the lookup matches either.
    /// </summary>
    [DataContract]
    public class TreasureOwner : IGoodView
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Amount { get; set; }
        [DataMember]
        public string Owner { get; set; }
        [DataMember]
        public int GeneralExperience { get; set; }
        [DataMember]
        public float UseTime { get; set; }

        public TreasureOwner()
        {

        }

        public TreasureOwner(string name, int amount,int generalExperience = 0)
        {
            Name = name;
            Amount = amount;
            GeneralExperience = generalExperience;
        }

        /// <summary>
        /// Outside English mode the catalogue name of the resolved Treasure is shown; in English
        /// mode the stored Name is shown.
        /// </summary>
        public string ViewName
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    if (!Session.IsEnglish)
                        return Treasure.Name;
                    else
                        return Name;
                }
				return "";
            }
        }
        
        /// <summary>
        /// Lookup cache that is not a data member; a miss is retried on the next read.
        /// </summary>
        private Treasure treasure;
        public Treasure Treasure
        {
            get
            {
                if (SeasonBase.SessionActive && treasure == null)
                {
                    treasure = Session.GameData.TreasureList.FirstOrDefault(tr => tr.English == Name || tr.Name == Name);
                }
                return treasure;
            }
        }

        public Skill TreasureSkill
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // Reading the Treasure property first fills the cache before the treasure
                    // field is used directly.
                    if (Treasure != null && !String.IsNullOrEmpty(treasure.Skill))
                    {
                        return Session.GameData.SkillList.FirstOrDefault(sk => sk.Name == treasure.Skill);
                    }
                }
                return null;
            }
        }
        
        public string DescriptionView
        {
            get
            {
                if (SeasonBase.SessionActive)
                {
                    // Without braces the else pairs with the inner if, so a missing Treasure falls
                    // through to the empty string.
                    if (Treasure != null)
                        if (!Session.IsEnglish)
                            return Treasure.Description;
                        else
                            return Treasure.DescriptionEn;
                }
				return "";
            }
        }
        
        /// <summary>
        /// Treasures carry no comment text; this is always an empty string.
        /// </summary>
        public string Comment
        {
            get
            {
				return "";
            }
        }
    }
}
