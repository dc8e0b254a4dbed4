/*
 * Plans and runs armies marching between cities. The FindTravelPath overloads build a route of
 * CityLine segments between a city or a moving army and a city or another army. The route itself
 * comes from a bounded depth-first search in FindPath, and the overloads also report how much of
 * the first and last segment to leave out. Start charges the army's generals and supplies to its
 * source and adds it to the shared TravelList. MoveUp then advances it one tick at a time by
 * TravelMode: along road, coast or river, bouncing around open sea, or looping around an island.
 * On the way it pays upkeep, fires story events and marks nearby enemies, and at a city, army or
 * foe it hands off to Arrived, TakeCity or StartBattleField, often through a popup whose buttons
 * call back into the army.
 */
using System;
using SanguoSeason.GamePanels;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using System.Collections.Generic;
using SanguoSeason.GameScreens;
using System.Linq;
using Microsoft.Xna.Framework;
using SanguoSeason.GameManager;
using SanguoSeason.Tools;

namespace SanguoSeason.GameObjects.GameDataManager
{
    public static class TravelManager
    {
        public static bool stopped = false;

        /// <summary>
        /// Depth limit for FindPath. The loop will not add a segment once the partial route in
        /// tempTravel already holds 7, and the early-return branch can add one more after that.
        /// Every route it finds therefore has at most eight segments.
        /// </summary>
        public const int maxPathLevel = 7; //路线查找最大层数
        /// <summary>
        /// Cap on candidate routes. Once currentPathNumber reaches 220, FindPath enters no further
        /// branch, so a search on a dense map ends with the best route seen so far instead of
        /// trying every path.
        /// </summary>
        public const int maxPathNumber = 220; //路线查找最大次数
        /// <summary>
        /// Static and shared by every search, so each FindTravelPath overload sets it to 0 before
        /// each FindPath call. If a leftover value were kept, the next search would start with part
        /// or all of its 220-route budget already used.
        /// </summary>
        public static int currentPathNumber; //当前查找次数

        #region 杂项

        /// <summary>
        /// 找寻从当前点到目标点的路径
        /// </summary>
        public static List<CityLine> FindTravelPath(string owner, string from, string target, Vector2 targetPosition)
        {
            currentPathNumber = 0;
            List<CityLine> lineList0 = null;
            List<CityLine> tempTravel = null;
            // FindPath leaves the shortest route it found in lineList0, with each segment oriented
            // from `from` toward `target`. When no route exists within the depth and count limits,
            // lineList0 stays null and that null is returned to the caller.
            FindPath(owner, ref lineList0, ref tempTravel, from, from, target);

            return lineList0;
        }

        /// <summary>
        /// 找寻从城市到行军部队所在位置的路径
        /// </summary>
        public static List<CityLine> FindTravelPath(string owner, string from, Travel travel, Vector2 targetPosition, ref int reduceIndex)
        {
            currentPathNumber = 0;
            List<CityLine> lineList = null;
            List<CityLine> lineList1 = null;
            List<CityLine> tempTravel = null;

            // cl is the segment the target army is on, and cele is how far it has gone along that
            // segment. The arithmetic below measures cele from cl's City1. Each case turns a route
            // to one end of the segment into a route that reaches the army.
            var cl = travel.GetCityLine();
            var cele = travel.GetCityLineElapsedDistance();
            // The source city is City1 of the army's segment, so that single segment walked
            // forward is the whole route. reduceIndex = Distance - cele is the stretch lying past
            // the army. For example, Distance 10 and cele 3 give 7, so only 3 of the segment is
            // walked.
            if (cl.City1 == from)
            {
                lineList = new List<CityLine>();
                lineList.Add(cl.Clone());

                reduceIndex = cl.Distance - cele;

                return lineList;
            }

            // The source is City2, so the reversed segment leads toward the army. Walking from
            // City2, the stretch beyond the army is the part between City1 and the army, which is
            // cele.
            if (cl.City2 == from)
            {
                lineList1 = new List<CityLine>();
                CityLine clClone = cl.Clone();
                clClone.Reverse();
                lineList1.Add(clClone);

                reduceIndex = cele;

                return lineList1;
            }

            var city = cl.City1;
            int index0 = 0;
            int index1 = 0;
            // An end of the segment is searched only when it is the owner's own territory. An end
            // that is not keeps a null route and loses the comparison below. When neither end
            // qualifies, null is returned.
            if (CityDataManager.InOwnCountry(cl.City1, owner))
            {
                FindPath(owner, ref lineList, ref tempTravel, from, from, city);
                // Cost via City1 is the route to City1 plus cele, the distance along the segment
                // from City1 to the army. For example, a route of 12 and cele 3 cost 15.
                index0 = CityLineManager.SumDistance(lineList) + cele;

                // If no path exists, lineList is still null here, so the segment is added only
                // when a route was found.
                if (lineList != null) lineList.Add(cl.Clone());
            }

            // Reset the shared counter so the City2 search gets its own full budget of 220 routes
            // and is not cut short by the City1 search.
            currentPathNumber = 0;

            //本国城池
            if (CityDataManager.InOwnCountry(cl.City2, owner))
            {
                city = cl.City2;
                FindPath(owner, ref lineList1, ref tempTravel, from, from, city);
                // Cost via City2 adds Distance - cele, the stretch from City2 back to the army.
                // For example, a route of 12 with Distance 10 and cele 3 gives 12 + 7 = 19. The
                // segment is appended reversed, so the route ends pointing toward the army.
                index1 = CityLineManager.SumDistance(lineList1) + cl.Distance - cele;

                CityLine clClone = cl.Clone();
                clClone.Reverse();
                if (lineList1 != null) lineList1.Add(clClone);
            }

            // The cheaper side wins, City1 on ties, and a side with no route is never chosen over
            // a side that has one. reduceIndex is the part of the target's segment left over from
            // the chosen end. For example, with Distance 10 and cele 3, approaching from City1
            // leaves 7 and approaching from City2 leaves 3.
            bool useCity1 = lineList1 == null || (lineList != null && index1 >= index0);
            reduceIndex = useCity1 ? cl.Distance - cele : cele;

            // Null only when neither end produced a route.
            return (useCity1 ? lineList : lineList1);
        }

        /// <summary>
        /// 获取当前三维军到目标三维军的路径
        /// </summary>
        public static List<CityLine> FindTravelPath(string owner, Travel from, Travel target, Vector2 targetPosition, ref int alreadyIndex, ref int reduceIndex)
        {
            currentPathNumber = 0;
            List<CityLine> lineList = null;
            List<CityLine> lineList1 = null;

            // cl0 and cele0 say where the moving army is, and cl1 and cele1 say where the target
            // army is. Both elapsed values count from their own segment's City1.
            var cl0 = from.GetCityLine();
            var cele0 = from.GetCityLineElapsedDistance();
            var cl1 = target.GetCityLine();
            var cele1 = target.GetCityLineElapsedDistance();

            // Both armies are on the segment between the same two cities, stored in either
            // direction. The route is then just the mover's own segment, walked forward or
            // reversed.
            if ((cl0.City1 == cl1.City1 && cl0.City2 == cl1.City2) ||
                (cl0.City1 == cl1.City2 && cl0.City2 == cl1.City1))
            {
                CityLine cl = cl1.Clone();
                if (cl0.City1 == cl1.City2 && cl0.City2 == cl1.City1)
                {
                    cl.Reverse();

                    // The target's segment is stored the other way round, so its elapsed distance
                    // is converted into cl0's direction. For example, Distance 10 and cele1 2
                    // become 8.
                    cele1 = cl.Distance - cele1;
                }

                // The target lies ahead in cl0's direction, so the mover goes forward.
                // alreadyIndex is the part behind the mover and reduceIndex the part beyond the
                // target, leaving Distance - alreadyIndex - reduceIndex to walk. With Distance 10,
                // cele0 3 and cele1 7 that is 10 - 3 - 3 = 4. Equal positions fall through to the
                // reversed case.
                if (cele1 > cele0)
                {
                    lineList = new List<CityLine>();
                    var clClone = cl0.Clone();
                    alreadyIndex = cele0;
                    reduceIndex = cl.Distance - cele1;
                    lineList.Add(clClone);

                    return lineList;
                }

                // The target is behind the mover or at the same point, so cl0 is reversed. With
                // Distance 10, cele0 7 and cele1 3, alreadyIndex is 3 and reduceIndex is 3,
                // leaving 4 to walk. With equal positions, such as 5 and 5, the result is 5 and 5,
                // leaving 0.
                lineList1 = new List<CityLine>();
                CityLine clClone1 = cl0.Clone();
                clClone1.Reverse();
                alreadyIndex = cl0.Distance - cele0;
                reduceIndex = cele1;
                lineList1.Add(clClone1);

                return lineList1;
            }

            int index0 = 0;
            int index1 = 0;
            int aindex0 = 0;
            int aindex1 = 0;

            //本国城池
            if (CityDataManager.InOwnCountry(cl1.City1, owner))
            {
                // Route from the mover to City1 comes from the travel-to-city overload. That
                // overload resets currentPathNumber itself and sets aindex0 to the part of the
                // mover's first segment already behind it. The target's segment is then appended
                // in its stored direction.
                lineList = FindTravelPath(owner, from, cl1.City1, Vector2.Zero, ref aindex0);

                if (lineList != null) lineList.Add(cl1);

                // Real cost via City1 is the whole route minus what is already behind the mover,
                // minus the stretch of cl1 beyond the target. For example, a sum of 30, aindex0 4,
                // Distance 10 and cele1 6 give 30 - 4 - 4 = 22.
                index0 = CityLineManager.SumDistance(lineList) - aindex0 - (cl1.Distance - cele1);
            }

            currentPathNumber = 0;

            //本国城池
            if (CityDataManager.InOwnCountry(cl1.City2, owner))
            {
                lineList1 = FindTravelPath(owner, from, cl1.City2, Vector2.Zero, ref aindex1);

                CityLine clClone = cl1.Clone();
                clClone.Reverse();
                if (lineList1 != null) lineList1.Add(clClone);

                // Via City2 the target's segment is walked reversed, so the stretch beyond the
                // target is cele1 itself. For example, a sum of 30, aindex1 4 and cele1 6 give 20.
                index1 = CityLineManager.SumDistance(lineList1) - aindex1 - (cele1);
            }

            bool useCity1 = lineList1 == null || (lineList != null && index1 >= index0);
            // alreadyIndex and reduceIndex are both taken from the side chosen here, so they
            // always match the returned list.
            alreadyIndex = useCity1 ? aindex0 : aindex1;
            reduceIndex = useCity1 ? cl1.Distance - cele1 : cele1;
            return (useCity1 ? lineList : lineList1);
        }

        /// <summary>
        /// 获取当前三维军到目标城市的路径
        /// </summary>
        public static List<CityLine> FindTravelPath(string owner, Travel travel, string target, Vector2 targetPosition, ref int alreadyIndex)
        {
            currentPathNumber = 0;
            List<CityLine> lineList0 = null;
            List<CityLine> lineList1 = null;
            List<CityLine> tempTravel = null;

            var cl = travel.GetCityLine();
            var cele = travel.GetCityLineElapsedDistance();
            // The target is City1 of the army's own segment, so the army walks that segment
            // reversed. alreadyIndex is the part of the reversed segment already behind it,
            // Distance - cele. With Distance 10 and cele 4 that is 6, so 4 remain.
            if (cl.City1 == target)
            {
                alreadyIndex = cl.Distance - cele;
                lineList0 = new List<CityLine>();
                CityLine clClone = cl.Clone();
                clClone.Reverse();
                lineList0.Add(clClone);

                return lineList0;
            }

            // The target is City2, so the army walks the segment forward. cele is already behind
            // it, so Distance - cele remain.
            if (cl.City2 == target)
            {
                alreadyIndex = cele;
                lineList1 = new List<CityLine>();
                CityLine clClone = cl.Clone();
                lineList1.Add(clClone);

                return lineList1;
            }

            var city = cl.City1;
            int index0 = 0;
            int index1 = 0;
            //本国城池
            if (CityDataManager.InOwnCountry(cl.City1, owner, true) ||
                (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.SingleBattle &&
                GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus <= HeroTypeStatus.GongzhuanHero))
            {
                // Search from City1 to the target, then put the army's segment, reversed, at the
                // front so the route starts where the army stands. The cost adds cele, the way
                // back to City1.
                FindPath(owner, ref lineList0, ref tempTravel, city, city, target);
                index0 = CityLineManager.SumDistance(lineList0) + cele;
                var clClone = travel.GetCityLine().Clone();
                clClone.Reverse();
                if (lineList0 != null) lineList0.Insert(0, clClone);
            }


            currentPathNumber = 0;

            //本国城池
            if (CityDataManager.InOwnCountry(cl.City2, owner, true) ||
                (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.SingleBattle &&
                GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus <= HeroTypeStatus.GongzhuanHero))
            {
                city = cl.City2;
                FindPath(owner, ref lineList1, ref tempTravel, city, city, target);
                // Cost via City2 adds Distance - cele, the way forward to City2. Here the army's
                // segment is put at the front in its stored direction.
                index1 = CityLineManager.SumDistance(lineList1) + cl.Distance - cele;
                if (lineList1 != null) lineList1.Insert(0, cl.Clone());
            }

            // A side with no route is never chosen, so City1 is chosen whenever City2 has no
            // route. alreadyIndex is how much of the current segment must be walked back or
            // forward to reach the chosen end. For example, with Distance 10 and cele 4, going
            // back to City1 takes 6 and going on to City2 takes 4.
            bool useCity2 = lineList0 == null || (lineList1 != null && index1 < index0);
            // alreadyIndex is the part of the route's first segment, counted in that segment's
            // direction, that is already behind the army. Toward City2 the segment runs forward,
            // so it is cele. Toward City1 the segment is reversed, so it is Distance - cele. With
            // Distance 10 and cele 4 these are 4 and 6.
            alreadyIndex = useCity2 ? cele : cl.Distance - cele;

            // This falls back to lineList1 when City1 has no route. It returns null when
            // neither end is own territory and the single-battle exception does not apply.
            return useCity2 ? lineList1 : lineList0;
        }

        #endregion

        #region 行走路线函数
        /// <summary>
        /// 从当前位置到目标城的路线
        /// </summary>
        static void FindPath(string owner, ref List<CityLine> lastTravel, ref List<CityLine> tempTravel, string origin, string from0, string target)
        {
            // All segments touching the current city. A segment may store the current city as
            // City1 or City2, so each one is reoriented before use.
            var lineList = GameManager.Session.GameData.CityLineList.Where(cl => cl.City1 == from0 || cl.City2 == from0).ToList();

            //判断当前列表是否包含目标城市，如果包含则返回
            var cll = lineList.FirstOrDefault(cl => cl.City1 == target || cl.City2 == target);
            // If any segment from from0 also touches the target, that segment is scored and the
            // method returns without trying the other exits from from0. A multi-segment detour
            // from this city is therefore never compared with its direct segment.
            if (cll != null)
            {
                CityLine cll2 = cll;
                //如果包含则判断 下一个城市位置是否与开始城市位置一样，如一样则不需改变 否则需交换位置
                //如果是目标城，则需添加新的CityLine，并放入tempTravel中
                if (cll.City1 != from0)
                {
                    CityLine cll1 = cll.Clone();
                    cll1.Reverse();
                    cll2 = cll1;
                }

                // tempTravel starts as null from the callers and is created on first use, so the
                // same list object is then shared by the whole recursion.
                if (tempTravel == null)
                {
                    tempTravel = new List<CityLine>();
                }
                var cllclone = cll2.Clone();
                tempTravel.Add(cllclone);

                // Compares the SumDistance of the best route so far with that of the candidate. A
                // best of 0 counts as no route yet. Otherwise the candidate replaces the best only
                // when strictly shorter, so ties keep the first route found. For example, best 12
                // and candidate 9 replaces it, but candidate 12 does not.
                int driverIndex = CityLineManager.SumDistance(lastTravel);
                int copyIndex = CityLineManager.SumDistance(tempTravel);


                if (driverIndex == 0 || driverIndex > copyIndex)
                {
                    // lastTravel gets the list returned by CopyList, not tempTravel itself,
                    // because tempTravel is trimmed right after this and reused by the rest of the
                    // search.
                    lastTravel = CityLineManager.CopyList(tempTravel);
                }

                // Undo the append so tempTravel is back in the state the caller left it. Every Add
                // in this method is paired with a RemoveAt of the last element.
                tempTravel.RemoveAt(tempTravel.Count - 1);
                // Counts candidate routes toward the maxPathNumber cap. Only this early-return
                // branch counts.
                currentPathNumber++;
                return;
            }

            //从此城出发遍历所有可能行进道路
            for (int i = 0; i < lineList.Count; i++)
            {
                var cl = lineList[i];
                if (tempTravel == null)
                {
                    tempTravel = new List<CityLine>();
                }

                // Orient the segment so that City1 is the current city and City2 is the next city.
                if (cl.City1 != from0)
                {
                    CityLine cl1 = cl.Clone();
                    cl1.Reverse();
                    cl = cl1;
                }

                //如果下一个城市是目标城，将此条CityLine加入集合算出路径长度
                if (cl.City2 == target)
                {
                    tempTravel.Add(cl.Clone());

                    int driverIndex = CityLineManager.SumDistance(lastTravel);
                    int copyIndex = CityLineManager.SumDistance(tempTravel);


                    if (driverIndex == 0 || driverIndex > copyIndex)
                    {
                        lastTravel = CityLineManager.CopyList(tempTravel);
                    }

                    tempTravel.RemoveAt(tempTravel.Count - 1);

                    continue;
                }

                // Skip any city already on the partial route, which prevents cycles. The first
                // segment starts at the origin, so once the route has a segment the search cannot
                // come back to the origin either.
                if (HasTravelled(ref tempTravel, cl.City2))
                {
                    continue;
                }

                // Enemy territory blocks the search in Battle mode, and in SingleBattle once
                // HeroTypeStatus is Shugui or later. In other modes the route may pass through
                // enemy cities.
                if (CityDataManager.InEnemyCountry(cl.City2, owner) && (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Battle || (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.SingleBattle && GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus >= HeroTypeStatus.Shugui)))
                {

                    continue;
                }


                // Stop descending once 220 candidates have been counted or the partial route
                // already holds maxPathLevel segments. The loop still moves on to this city's
                // other exits.
                if (currentPathNumber >= maxPathNumber || tempTravel.Count >= maxPathLevel)
                {

                    continue;
                }

                // Extend the partial route, search onward from the next city, then remove the
                // segment so the next exit starts from the same partial route.
                tempTravel.Add(cl.Clone());

                FindPath(owner, ref lastTravel, ref tempTravel, origin, cl.City2, target);

                tempTravel.RemoveAt(tempTravel.Count - 1);
            }
        }
        #endregion

        #region 取得与给定point有交点的路

        public static Travel FindTravel(Vector2 position, Travel self)
        {
            lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
            {
                // Returns the first army in TravelList whose position equals position exactly,
                // skipping any army with the same captain as self. Returns null when there is
                // none. Exact Vector2 equality means only an army at the identical point matches.
                return GameManager.Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => ta.GetPosition() == position && ta.Captain != self.Captain);
            }
        }

        #endregion

        #region 已经走过

        /// <summary>
        /// 判断某城段是否已经行军过
        /// </summary>
        public static bool HasTravelled(ref List<CityLine> tempTravel, string city)
        {
            // True if any segment of the partial route touches city at either end. tempTravel must
            // not be null, since FirstOrDefault throws on a null source. FindPath creates the list
            // before calling this.
            var lin = tempTravel.FirstOrDefault(line => line.City1 == city || line.City2 == city);
            if (lin != null)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 回头路
        /// <summary>
        /// 行进中更改行进方向，
        /// 移除路径中最后一城段路径
        /// </summary>
        public static void ChangeWay(ref List<CityLine> tempTravel)
        {
            // The caller's variable is pointed at the list CopyList returns, and then that list's
            // last segment is removed. The list must hold at least one segment, because on an
            // empty list RemoveAt(-1) throws.
            tempTravel = CityLineManager.CopyList(tempTravel);
            tempTravel.RemoveAt(tempTravel.Count - 1);
        }

        #endregion

        #region 行军布局

        /// <summary>
        /// 军队行军安排：主将按身份与政治，军师按智力，副将按武力
        /// </summary>
        public static void AutoJobSetting(this Travel travel)
        {
            var list = travel.GeneralDataList;
            if (list == null || list.Count <= 0)
            {
                return;
            }

            // Sorts by DegreeType ascending, and OrderBy is stable, so ties keep list order. If
            // the first entry's DegreeType is General, the whole list is ranked again by Politics,
            // highest first. Otherwise the first general by DegreeType becomes Captain.
            list = list.OrderBy(ge => ge.DegreeType).ToList();
            if (list[0].DegreeType == DegreeType.General)
            {
                list = travel.GeneralDataList.OrderByDescending(ge => ge.Politics).ToList();
            }
            travel.Captain = list[0].Name;
            // BrainMan is the highest Intellect among the others, and SubCaptain the highest Force
            // among the rest. With one general only Captain is set, and with two only Captain and
            // BrainMan. The roles not reached keep whatever values they had before.
            list = list.Where(ge => ge.Name != travel.Captain).OrderByDescending(ge => ge.Intellect).ToList();
            if (list == null || list.Count <= 0)
            {
                return;
            }
            travel.BrainMan = list[0].Name;
            list = list.Where(ge => ge.Name != travel.Captain && ge.Name != travel.BrainMan).OrderByDescending(ge => ge.Force).ToList();
            if (list == null || list.Count <= 0)
            {
                return;
            }
            travel.SubCaptain = list[0].Name;
        }

        #endregion


        #region 攻城略地

        public static void TakeCity(CityData target, Travel travel)
        {
            target.Owner = travel.Owner;
            // Each general loses a tenth of his soldiers, rounded down, and lost sums those
            // losses. For example, 2345 soldiers lose 234 and keep 2111, while a general with
            // fewer than 10 loses none.
            int lost = 0;
            travel.GeneralDataList.ForEach(gen =>
            {
                lost += gen.SoldierNumber / 10;
                gen.SoldierNumber -= gen.SoldierNumber / 10;
            });

            // For the city named Yizhou the loss shown in the message is a fixed number instead of
            // the sum. The soldiers already removed above are not changed.
            if (target.Name == "Yizhou")
            {
                lost = 228;
            }



            // The player's army: in Battle mode a city holding more than 100 soldiers is cut to
            // 100 and its Credit set to 50. The army's troops and supplies join the city only when
            // the player accepts the popup, through ArrivedCity.
            if (travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
            {
                if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Battle)
                {
                    if (target.Soldier > 100)
                    {
                        target.Soldier = 100;
                        target.Credit = 50;
                    }
                }


                string[] talks = {

                    String.Format(GameManager.Session.IsEnglish? "Local autonomy soldiers attack us, we lost {0} soldiers." : "我军遭遇自治武装抵抗，损失兵员 {0} 人。", lost),
                    GameManager.Session.IsEnglish ? "To post notice to reassure the public, to appease!"   :  "赶紧贴安民告示，好好安抚啊！"};
                string[] heroes = { travel.BrainMan, travel.Owner };


                PopUpPanel popUp = new PopUpPanel(talks, heroes, ShowScenePicType.ShouJiangLaiBao.ToString(), null, null);
                popUp.Accepted += delegate (object sender, EventArgs e) { ArrivedCity(target, travel); };
                SanguoSeason.GameScreens.MainGameScreen.Current.PopUpPanel = popUp;

            }
            else
            {
                // Armies of other owners join the city at once, and the player only gets a notice
                // from the premier minister.
                string[] talks = { string.Format(GameManager.Session.IsEnglish ? "Sir, {0}'s general {1} has token the {2} city."  :  ("{0}军{1}部占领了{2}城。"), GeneralManager.ConvertGeneralName(travel.Owner), GeneralManager.ConvertGeneralName(travel.Captain), CityDataManager.ConvertCityName(target.Name)) };
                string[] heroes = { GameManager.Session.Singleton.GameDataExpand.Country.PremierMinister };

                ArrivedCity(target, travel);

                SanguoSeason.GameScreens.MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(talks, heroes);

            }
            // Set on both paths, so the player's army is marked Arrived before its popup has been
            // accepted.
            travel.TravelState = TravelState.Arrived;

        }

        public static void ArrivedCity(CityData target, Travel travel)
        {
            if (target == null)
            {
                // Null input is reported through WebTools.TakeWarnMsg and otherwise ignored, so
                // nothing is merged and the state is left as it was.
                WebTools.TakeWarnMsg("行军抵达失败:Target为空" + target, "ArrivedCity:" + GameAI.GetGameEnvironment());
                return;
            }
            if (travel == null)
            {
                WebTools.TakeWarnMsg("行军抵达失败:Travel为空" + target, "ArrivedCity:" + GameAI.GetGameEnvironment());
                return;
            }
            // The army's generals, money, provender and soldiers are added to the city. The army's
            // own values are not cleared here, and only TravelState changes on it.
            target.AddGeneralDataList(travel.GeneralDataList);
            target.Money += travel.Money;
            target.Provender += travel.Provender;
            target.Soldier += travel.Soldier;
            // A city whose Satrap is the empty string gets the army's captain as satrap, and only
            // in Battle mode.
            if (target.Satrap == "")
            {
                if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Battle)
                {
                    target.Satrap = travel.Captain;//抵达新城，如没有太守则让先锋官兼任
                }
            }

            travel.TravelState = TravelState.Arrived;
        }


        /// <summary>
        /// 跟据目标类型判断此时行进部队所处的状态
        /// </summary>
        /// <param name="travel"></param>
        /// <param name="target"></param>
        public static string Arrived(this Travel travel, string target)
        {
            if (travel == null)
            {
                WebTools.TakeWarnMsg("行军抵达失败:Travel为空" + target, "Arrived:" + GameAI.GetGameEnvironment());
                return "";
            }
            // A target containing "Travel" names another army by its captain, and anything else is
            // looked up as a city. A city name that finds no city falls through to the generic
            // location text and leaves TravelState unchanged.
            if (!target.Contains("Travel"))
            {
                CityData city = CityDataManager.GetCityData(target);

                if (city != null)
                {
                    ArrivedCity(city, travel);

                    return city.Name;
                }
            }
            else
            {
                Travel travel1 = null;
                lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
                {
                    // The target army is the first one whose captain's name occurs anywhere inside
                    // target. This matches the captainName + "Travel" form that this method itself
                    // returns.
                    travel1 = GameManager.Session.Singleton.GameDataExpand.TravelList.FirstOrDefault(ta => target.Contains(ta.Captain));//三维军是否存在
                    // If that army is gone or more than 15 away, the first other army of the same
                    // owner within 10, measured by BoatSeaPos, receives the troops instead.
                    if (travel1 == null || Vector2.Distance(travel.GetPosition(), travel1.GetPosition()) > 15f)//如果军队消失则以三维军位置 或 目标三维军太远
                    {
                        var traves = GameManager.Session.Singleton.GameDataExpand.TravelList.Where(ta => ta.Owner == travel.Owner && ta != travel && Vector2.Distance(ta.BoatSeaPos, travel.BoatSeaPos) <= 10f).ToList();//是否有大致近距离的本国三维军
                        if (traves != null && traves.Count > 0)
                        {

                            travel1 = traves[0];
                        }
                    }
                }

                if (travel1 != null)
                {
                    // Generals, money and provender move into the receiving army, whose captain is
                    // named in the returned text. The arriving army is then marked Arrived.
                    travel1.AddGenerals(travel.Generals);
                    travel1.Money += travel.Money;
                    travel1.Provender += travel.Provender;

                    travel.TravelState = TravelState.Arrived;

                    return travel1.Captain + "Travel";
                }

                // No army is there to join, so this army stays where it is in Residence.
                travel.TravelState = TravelState.Residence;
            }


            return GameManager.Session.IsEnglish ? " the specified location" : "指定位置";
        }



        /*****************************行军对话框***************************************************/
        #region 取与角色绑定的对话框

        /// <summary>
        /// 取与角色绑定的对话框
        /// </summary>
        public static TalkTexture GetTalkTexture(this Travel travel)
        {
            if (SeasonBase.SessionActive)
            {
                lock (SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList)
                {
                    // Scans from the end, so the most recently added bubble for this army wins.
                    // Returns null when the session is not active or no bubble matches.
                    for (int i = SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList.Count - 1; i >= 0; i--)
                    {
                        var tex = SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList[i];
                        if (tex != null && tex.Travel == travel)
                        {
                            return tex;
                        }
                    }
                }
            }
            return null;
        }

        public static void SetTalkTexture(this Travel travel, TalkTexture tex)
        {
            if (SeasonBase.SessionActive)
            {
                lock (SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList)
                {
                    // Removes every bubble belonging to this army before adding tex, so each army
                    // keeps a single bubble. Iterating backwards keeps the remaining indexes valid
                    // while removing. Nothing happens when the session is inactive.
                    for (int i = SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList.Count - 1; i >= 0; i--)
                    {
                        var old = SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList[i];
                        if (old.Travel == travel)
                        {
                            SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList.Remove(old);
                        }
                    }
                    SanguoSeason.GameScreens.MainGameScreen.Current.TalkTextureList.Add(tex);
                }

            }
        }
        #endregion
        #endregion


        /// <summary>
        /// 行军部队每步消耗钱粮，不足时降低士气
        /// </summary>
        public static void ProcessTravelGovern(this Travel travel)
        {


            // Upkeep per step is 5 * (soldiers / 3000 + 1) with integer division, charged to money
            // and to provender separately. For example, 7000 soldiers give 7000 / 3000 = 2, so 15
            // of each is charged.
            int number = travel.AllSoldierNumber;
            // Only 5 is needed for the charge to be taken, while the charge grows with troop size.
            // For example, 6 money and a charge of 15 leave Money at -9.
            if (travel.Money >= 5)
            {
                travel.Money -= 5 * (number / 3000 + 1);//事后算应该的消耗
            }

            else
            {
                if (travel.GeneralDataList != null && travel.GeneralDataList.Count > 0)
                {
                    foreach (var general in travel.GeneralDataList)
                    {
                        // Without money each general's morale drops by 1 per step but not below
                        // 20. ReComputeMorale refreshes the army's total after each change.
                        if (general.SoldierMorale > 20)
                        {
                            general.SoldierMorale -= 1;

                            travel.ReComputeMorale();
                        }
                    }
                }


                // Only the player's armies are warned, and noMoneyWarned suppresses any further
                // money warnings for this army.
                if (travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName && !travel.noMoneyWarned)
                {

                    string talks = (GameManager.Session.IsEnglish ? "Ah, no money to pay the salary, that how to guarantee the soldiers morale?"
                        : "啊，没钱发军饷了，这如何保证将士士气呢？");

                    SanguoSeason.GameScreens.MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(new string[] { talks }, new string[] { travel.Captain });
                    travel.noMoneyWarned = true;
                }
            }
            // Paying provender ends the step. The morale loss below runs only when provender is
            // under 5, on top of any loss from missing money, so an army short of both can lose up
            // to 2 per step.
            if (travel.Provender >= 5)
            {
                travel.Provender -= 5 * (number / 3000 + 1);
                return;
            }

            if (travel.GeneralDataList != null && travel.GeneralDataList.Count > 0)
            {
                foreach (var general in travel.GeneralDataList)
                {
                    if (general.SoldierMorale > 20)
                    {
                        general.SoldierMorale -= 1;
                        travel.ReComputeMorale();
                    }

                }
            }
            if (travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName && !travel.noProvenderWarned)
            {

                // The hint about trading money for food is added only while the army still has
                // money.
                string talks = (GameManager.Session.IsEnglish ? "Ah, no food was, if the soldiers to rebel, how to report to superior?" : "啊，没有粮草了，要是搞成军前哗变可如何向主公交代呢？") +
                    (travel.Money > 0 ? (GameManager.Session.IsEnglish ? "The voice-over: Money seems to have extra, try the Farm, with money for food." : "画外音：金钱似乎还有多余，不妨试试屯田，以钱换粮。") : "");
                SanguoSeason.GameScreens.MainGameScreen.Current.PopUp2Panel = new PopUp2Panel(new string[] { talks }, new string[] { travel.Captain });
                travel.noProvenderWarned = true;
            }

        }


        /// <summary>
        /// 三维军坐标更新
        /// </summary>
        public static void MoveUp(this Travel travel)
        {

            // Road, river and coastal segments share UpdateRoadCoast, while open sea and island
            // loops have their own movers. Any other mode does nothing.
            if (travel.TravelMode == TravelMode.Road)
            {
                UpdateRoadCoast(travel);
            }
            else if (travel.TravelMode == TravelMode.BoatRiver)
            {
                UpdateRoadCoast(travel);
            }
            else if (travel.TravelMode == TravelMode.BoatSeaCoast)
            {
                UpdateRoadCoast(travel);
            }
            else if (travel.TravelMode == TravelMode.BoatSea)
            {
                UpdateBoatSea(travel);
            }
            else if (travel.TravelMode == TravelMode.BoatSeaIsland)
            {
                UpdateSeaIsland(travel);
            }
        }

        /// <summary>
        /// 三维军坐标更新：陆路，沿海，江河
        /// </summary>
        public static void UpdateRoadCoast(this Travel travel)
        {
            // Nothing moves once Index has reached Distance, or when the army or its segment is
            // missing.
            if (travel == null || travel.Index >= travel.Distance)
            {
                return;
            }
            var cl = travel.GetCityLine();

            if (cl == null)
            {
                return;
            }

            // The current segment's TravelMode replaces the army's own, so MoveUp picks the mover
            // that fits the segment actually being walked.
            travel.CurrentCityLine = cl;
            travel.TravelMode = cl.TravelMode;
            //SpeedPlus1 为负表示追赶对方
            int speed = travel.Speed + travel.SpeedPlus1 + travel.SpeedPlus2;

            // Speed is also adjusted by the city the army is heading to: City2, or City1 when
            // moving back. For example, Speed 20 toward a foreign city, outside SingleBattle, with
            // 2500 soldiers and the player's hero among the generals gives 20 - 5 + 5 + 5 = 25,
            // one step every 4 ticks.
            var city = (!travel.MoveBack ? cl.City2 : cl.City1);

            //非本国的土地减速
            var inOwnCountry = CityDataManager.InOwnCountry(city, travel.Owner);
            if (!inOwnCountry)
            {
                speed = speed - 5;
            }

            //单挑模式速度加快
            if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.SingleBattle)
            {
                speed = speed + 5;
            }
            else
            {
                if (travel.SoldierNumber <= 1000) { speed += 10; }
                else if (travel.SoldierNumber <= 3000) { speed += 5; }

                if (travel.Generals.Contains(GameManager.Session.Singleton.GameDataExpand.BattleHeroName))
                {
                    speed += 5;
                }
            }

            // Events, encounters and movement all run only while the army is neither Arrived nor
            // in a battle.
            if (travel.TravelState != TravelState.Arrived && travel.TravelState != TravelState.BattleField)
            {

                // CurrentCityData is cleared each tick and set again only while the army stands on
                // a city's approach point.
                travel.CurrentCityData = null;
                // The position comparisons below read nowPos right after this call.
                travel.GetPosition();
                // The approach point is the second-to-last position when moving forward and
                // position index 2 when moving back. Exact equality means the city is handled only
                // while nowPos is exactly on that point.
                if ((!travel.MoveBack && travel.nowPos == cl.Positions[cl.Positions.Length - 2].Vector2) ||
                    (travel.MoveBack && travel.nowPos == cl.Positions[2].Vector2))
                {
                    //前进中剩余2个位置接近目的地城市
                    string city1 = (travel.MoveBack ? cl.City1 : cl.City2);

                    travel.CurrentCityData = CityDataManager.GetCityData(city1);
                    // No city exists by that name, so the end is treated as a river vision point
                    // and only a story event fires.
                    if (travel.CurrentCityData == null)
                    {
                        SanguoSeasonGame.GameManager.StoryManager.ActiveTravelViewEvent(travel, city1, TravelProgress.RiverVision);
                    }
                    else if (travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName
                        && GameManager.Session.Singleton.GameDataExpand.CanBeTravelled != null &&
                        !GameManager.Session.Singleton.GameDataExpand.CanBeTravelled.Contains(travel.CurrentCityData.Name))
                    {
                        //非可行军范围，不做处理

                    }
                    else
                    {
                        // The branch just above skips player armies heading into a city outside
                        // CanBeTravelled, when that list exists. In own territory the only stop is
                        // a port prompt for the player's seagoing army on a water segment.
                        // Accepting calls ArriveOwnCity and cancelling calls MoveOnTravel.
                        if (inOwnCountry)
                        {
                            //兴起询问的地方为水路边
                            if ((cl.TravelMode == TravelMode.BoatRiver || cl.TravelMode == TravelMode.BoatSea || cl.TravelMode == TravelMode.BoatSeaCoast) &&
                                (travel.BoatSea == true && travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName))
                            {

                                string talks = "";
                                string[] options = null;

                                talks = String.Format(GameManager.Session.IsEnglish ? "Report master, our general {0}'s army arrived city {1}'s port, entry to it?" : "我军{0}部抵达{1}城港口，是否靠岸休整？", GeneralManager.ConvertGeneralName(travel.Captain), travel.CurrentCityData.ViewName);

                                options = new string[] { "进入城池", "继续前进" };

                                PopUpPanel popUp = new PopUpPanel(new string[] { talks }, new string[] { travel.BrainMan }, ShowScenePicType.DengGaoWangYuan.ToString(), null, options);
                                if (options != null)
                                {
                                    popUp.Accepted += travel.ArriveOwnCity;
                                    popUp.Cancelled += travel.MoveOnTravel;
                                }
                                SanguoSeason.GameScreens.MainGameScreen.Current.PopUpPanel = popUp;
                            }
                        }
                        else
                        {
                            // An Owner that is null or empty marks an unclaimed city.
                            bool isOwned = !string.IsNullOrEmpty(travel.CurrentCityData.Owner);
                            if (isOwned == false)
                            {
                                if (travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                                {
                                    // The player may claim empty cities except in SingleBattle
                                    // with HeroTypeStatus None or GongFaDongZhuo.
                                    if (GameManager.Session.Singleton.GameDataExpand.GameType != GameType.SingleBattle ||
                                        (GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus != HeroTypeStatus.None &&
                                        GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus != HeroTypeStatus.GongFaDongZhuo))
                                    {
                                        // At its target city the player is asked whether to occupy
                                        // it. When CannotControl is set the popup gets no options,
                                        // while its Accepted and Cancelled handlers are still
                                        // attached. Returning skips the rest of this tick,
                                        // movement included.
                                        if (travel.CurrentCityData.Name == travel.TargetCity)
                                        {
                                            string talks = "";
                                            string[] options = null;

                                            talks = String.Format(GameManager.Session.IsEnglish ? "Report master, {0} city has no owner, to take it?" :
                                            "{0}城尚未君主占领，是否现在占领？", CityDataManager.ConvertCityName(travel.CurrentCityData.Name));
                                            options = travel.CannotControl ? null : new string[] { "进入城池", "原地驻扎" };

                                            PopUpPanel popUp = new PopUpPanel(new string[] { talks }, new string[] { travel.BrainMan }, ShowScenePicType.BingLinChengXia.ToString(), null, options);
                                            popUp.Accepted += travel.TakeCityAndArrive;
                                            popUp.Cancelled += travel.CancelDetailBattle;
                                            SanguoSeason.GameScreens.MainGameScreen.Current.PopUpPanel = popUp;
                                            return;
                                        }

                                        else
                                        {
                                            //大船进港口，当前城市的土地属于空城的话，询问是否攻占

                                            if (travel.TravelMode != TravelMode.Road && travel.CaptureEmptyCoastCity && travel.IsOwn)
                                            {
                                                // An empty city passed on the way by water, with
                                                // CaptureEmptyCoastCity and IsOwn set, can also be
                                                // captured. Here the city is not the target, so
                                                // cancelling continues the march.
                                                string talks = "";
                                                string[] options = null;

                                                talks = String.Format(GameManager.Session.IsEnglish ? "Report master, {0} city has no owner, take it?" : "{0}城尚未有君主占领，是否现在占领？", CityDataManager.ConvertCityName(travel.CurrentCityData.Name));
                                                options = new string[] { "进入城池", (travel.CurrentCityData.Name == travel.TargetCity) ? "原地驻扎" : "继续前进" };

                                                PopUpPanel popUp = new PopUpPanel(new string[] { talks }, new string[] { travel.BrainMan }, ShowScenePicType.BingLinChengXia.ToString(), null, options);
                                                if (options != null)
                                                {
                                                    popUp.Accepted += travel.TakeCityAndArrive;
                                                    if (travel.CurrentCityData.Name == travel.TargetCity)//原地驻守
                                                    {
                                                        popUp.Cancelled += travel.CancelDetailBattle;
                                                    }
                                                    else
                                                    {
                                                        popUp.Cancelled += travel.MoveOnTravel;
                                                    }
                                                }
                                                SanguoSeason.GameScreens.MainGameScreen.Current.PopUpPanel = popUp;
                                                return;
                                            }
                                        }
                                    }
                                }
                                else if (travel.CurrentCityData.Name == travel.TargetCity)
                                {
                                    // Other owners' armies occupy an empty city without asking,
                                    // and only when it is their target. Passing an empty city on
                                    // the way has no effect for them.
                                    travel.TakeCityAndArrive(null, null);//抵达占领
                                }
                            }
                            else
                            {
                                // A city held by another lord is attacked unless the game is a
                                // restricted SingleBattle or EntryNotOwnCity is set. On a water
                                // segment only the target city is attacked, while on land any such
                                // city on the way is attacked.
                                if ((GameManager.Session.Singleton.GameDataExpand.GameType != GameType.SingleBattle ||
                                   (GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus != HeroTypeStatus.None &&
                                   GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus != HeroTypeStatus.GongFaDongZhuo))
                                   && !travel.EntryNotOwnCity &&
                                   (!(travel.CurrentCityData.Name != travel.TargetCity)
                                   || (cl.TravelMode != TravelMode.BoatRiver && cl.TravelMode != TravelMode.BoatSea && cl.TravelMode != TravelMode.BoatSeaCoast)))
                                {
                                    // If a battle already defends this city, the army waits in
                                    // Residence instead of opening a second battle against it.
                                    if (travel.CurrentCityData != null &&
                                        GameManager.Session.Singleton.GameDataExpand.BattleFieldList != null &&
                                        GameManager.Session.Singleton.GameDataExpand.BattleFieldList.Count > 0 &&
                                        GameManager.Session.Singleton.GameDataExpand.BattleFieldList.FirstOrDefault(ba => ba.DefendCityData == travel.CurrentCityData) != null)
                                    {
                                        travel.TravelState = TravelState.Residence;
                                        return;
                                    }

                                    // The battle starts, and this tick's movement is skipped.
                                    StartBattleField(travel, travel.CurrentCityData, null, cl, BattleViewType.Common);
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //不在城里的通过判断是否位于行程的中点来处理视野信息
                    if (travel.nowPos == cl.Positions[cl.Positions.Length / 2].Vector2)
                    {
                        // Away from cities, standing on the middle position of the segment, index
                        // Length / 2 (for example 5 of 11), fires the Medium-progress story event.
                        SanguoSeasonGame.GameManager.StoryManager.ActiveTravelEvent(travel, cl, null, TravelProgress.Medium);
                    }

                }

                //判断行进中遇到的江河视野
                if (travel.TravelMode == TravelMode.BoatRiver)
                {
                    // River vision fires on every tick spent on a river segment while the owner's
                    // name is among the army's generals.
                    if (travel.Generals.Contains(travel.Owner))
                    {
                        SanguoSeasonGame.GameManager.StoryManager.ActiveTravelViewEvent(travel, null, TravelProgress.RiverVision);
                    }
                }

                //武将相遇

                for (int i = 0; i < GameManager.Session.Singleton.GameDataExpand.TravelList.Count; i++)
                {
                    // The list is read by index under a short lock on each pass, so armies can be
                    // added or removed in between. The Count check keeps the index in range, and
                    // fandMeet stays null when it is not.
                    Travel fandMeet = null;
                    lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
                    {
                        if (GameManager.Session.Singleton.GameDataExpand.TravelList.Count > i)
                        {
                            fandMeet = GameManager.Session.Singleton.GameDataExpand.TravelList[i];
                        }
                    }


                    // Only armies of other owners count, and the same enemy can trigger both the
                    // 120 and the 10 radius checks below.
                    if (fandMeet != null && fandMeet.Owner != travel.Owner)//敌人
                    {
                        Vector2 otherTravelPosition = fandMeet.GetPosition();
                        float travelDistance = Vector2.Distance(travel.nowPos, otherTravelPosition);
                        // Within 120, in Battle mode or with CheckCityTravelBattle, the enemy's
                        // SpeedPlus1 becomes -10 so it slows down. An arrow from the enemy to this
                        // army is drawn once, and a computer-controlled enemy also casts one
                        // random skill at this army.
                        if (travelDistance <= 120f)
                        {
                            if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Battle ||
                                GameManager.Session.Singleton.GameDataExpand.CheckCityTravelBattle)
                            {
                                fandMeet.SpeedPlus1 = -10;
                                //战斗线
                                if (SanguoSeason.GameScreens.MainGameScreen.Current.arrowList.FirstOrDefault(ar => ar.FromTravel == fandMeet && ar.TargetTravel == travel) == null)
                                {
                                    Arrow arrow = new Arrow(null, fandMeet, null, travel, 1f);
                                    SanguoSeason.GameScreens.MainGameScreen.Current.arrowList.Add(arrow);

                                    if (fandMeet.Owner != GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                                    {

                                        //陆行技能
                                        if (SanguoSeason.GameScreens.MainGameScreen.Current.SkillPlayList.FirstOrDefault(sk => sk.FromTravel == fandMeet && sk.TargetTravel == travel) == null)
                                        {
                                            SanguoSeason.GameManager.SkillPlayManager.ProcessSkillRandom(null, fandMeet, null, travel);
                                        }

                                    }
                                }
                            }
                        }

                        // Within 10 of an enemy not already in battle, the march stops for a field
                        // battle in Battle mode, or in SingleBattle from Shugui on. The rest of
                        // the tick is then skipped.
                        if (travelDistance <= 10f && fandMeet.TravelState != TravelState.BattleField)
                        {
                            if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Battle ||
                                (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.SingleBattle &&
                                GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus >= HeroTypeStatus.Shugui))//行进中被打断
                            {

                                StartBattleField(travel, null, fandMeet, cl, BattleViewType.Common);
                                return;
                            }
                        }
                    }

                }

                //国境边锋城池触发战斗
                if (travel.CurrentCityLine != null)
                {
                    // Enemy-owned ends of the current segment within 120 slow this army and draw
                    // an arrow from that city. City1 is checked first, and City2 only when City1
                    // does not apply. Only the City2 case also casts a random skill, when its
                    // owner is not the player.
                    if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Battle ||
                        GameManager.Session.Singleton.GameDataExpand.CheckCityTravelBattle)
                    {
                        var cd1 = CityDataManager.GetCityData(travel.CurrentCityLine.City1);
                        var cd2 = CityDataManager.GetCityData(travel.CurrentCityLine.City2);
                        if ((cd1 != null && !string.IsNullOrEmpty(cd1.Owner) && cd1.Owner != travel.Owner && Vector2.Distance(cd1.City.Position, travel.nowPos) <= 120))
                        {
                            travel.SpeedPlus1 = -10;
                            //战斗线
                            if (SanguoSeason.GameScreens.MainGameScreen.Current.arrowList.FirstOrDefault(ar => ar.FromCityData == cd1 && ar.TargetTravel == travel) == null)
                            {
                                Arrow arrow = new Arrow(cd1, null, null, travel, 1f);
                                SanguoSeason.GameScreens.MainGameScreen.Current.arrowList.Add(arrow);
                            }
                        }
                        else if ((cd2 != null && !string.IsNullOrEmpty(cd2.Owner) && cd2.Owner != travel.Owner && Vector2.Distance(cd2.City.Position, travel.nowPos) <= 120))
                        {
                            travel.SpeedPlus1 = -10;
                            //战斗线
                            if (SanguoSeason.GameScreens.MainGameScreen.Current.arrowList.FirstOrDefault(ar => ar.FromCityData == cd2 && ar.TargetTravel == travel) == null)
                            {
                                Arrow arrow = new Arrow(cd2, null, null, travel, 1f);
                                SanguoSeason.GameScreens.MainGameScreen.Current.arrowList.Add(arrow);

                                if (cd2.Owner != GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                                {

                                    if (SanguoSeason.GameScreens.MainGameScreen.Current.SkillPlayList.FirstOrDefault(sk => sk.FromCityData == cd2 && sk.TargetTravel == travel) == null)
                                    {
                                        //随机取将领技能
                                        SanguoSeason.GameManager.SkillPlayManager.ProcessSkillRandom(cd2, null, null, travel);
                                    }

                                }
                            }
                        }
                    }
                }


                // SmallIndex accumulates speed. Each time it reaches 100 the army moves one Index
                // and 100 is taken off, so the remainder carries over to the next step. At most
                // one step happens per call even when speed is above 100, and a speed of 0 or less
                // never advances.
                travel.SmallIndex += speed;
                if (travel.SmallIndex >= 100)
                {
                    if (!travel.MoveBack)
                    {
                        travel.Index++;
                    }
                    else
                    {
                        // Index never goes below 0 when moving back.
                        if (travel.Index > 0) travel.Index--;
                    }

                    //兵员消耗-钱粮消耗-作战判定
                    if (GameManager.Session.Singleton.GameDataExpand.GameType == GameType.Battle ||
                        GameManager.Session.Singleton.GameDataExpand.HeroTypeStatus >= HeroTypeStatus.Qunxiong)
                    {
                        // Upkeep is charged once per step, in Battle mode or once HeroTypeStatus
                        // is Qunxiong or later.
                        ProcessTravelGovern(travel);
                    }

                    // Arrival happens at either end of the channel. Armies flagged BoatSea skip
                    // the arrival handling and keep going.
                    if (travel.Index == travel.Distance || travel.Index == 0)
                    {
                        if (!travel.BoatSea)
                        {
                            string talks;
                            string target = "";
                            // The destination depends on category and direction. Forward goes to
                            // TargetCity or TargetTravel, and backward to FromCity or FromTravel.
                            // A GoBoat army heads to the segment's City2. A target containing
                            // "Travel" is handled as an army by Arrived and by the message below.
                            if (travel.TravelCategory == TravelCategory.CityToCity)
                            {
                                target = (!travel.MoveBack ? travel.TargetCity : travel.FromCity);
                            }
                            else if (travel.TravelCategory == TravelCategory.CityToCamp)
                            {
                                target = (!travel.MoveBack ? travel.TargetTravel : travel.FromCity);
                            }
                            else if (travel.TravelCategory == TravelCategory.CampToCity)
                            {
                                target = (!travel.MoveBack ? travel.TargetCity : travel.FromTravel);
                            }
                            else if (travel.TravelCategory == TravelCategory.CampToCamp)
                            {
                                target = (!travel.MoveBack ? travel.TargetTravel : travel.FromTravel);
                            }
                            else if (travel.TravelCategory == TravelCategory.GoBoat)
                            {
                                target = (!travel.MoveBack ? cl.City2 : travel.FromCity);
                            }

                            //将军队状态变更为"抵达"且很封装参数
                            string t = travel.Arrived(target);

                            // The message is built from target, not from the value Arrived
                            // returned. It therefore names the intended destination even when
                            // Arrived merged into a nearby army or found nothing there.
                            if (GameManager.Session.IsEnglish)
                            {
                                talks = String.Format("Report master, our general {0}'s army arrived {1}" + (target.Contains("Travel") ? "Travel." : "."),
                                 travel.Captain, target.Replace("Travel", ""));
                            }
                            else
                            {
                                talks = String.Format("我军{0}部顺利抵达{1}" + (target.Contains("Travel") ? "部队。" : "城。"),
                                 GeneralManager.ConvertGeneralName(travel.Captain),
                                 (target.Contains("Travel") ? GeneralManager.ConvertGeneralName(target.Replace("Travel", "").Trim()) : CityDataManager.ConvertCityName(target)));
                            }
                            // Only the player's armies show the report, and accepting it centres
                            // the screen on the army.
                            if (travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
                            {//log告诉自己
                                PopUp2Panel popUp = new PopUp2Panel(new string[] { talks }, new string[] { travel.BrainMan });
                                popUp.Accepted += delegate
                                {
                                    SanguoSeason.GameScreens.MainGameScreen.Current.SetScreenPos(travel.GetPosition());
                                };
                                SanguoSeason.GameScreens.MainGameScreen.Current.PopUp2Panel = popUp;
                            }

                        }
                    }
                    travel.SmallIndex -= 100;
                }
                // ElapsedDistance mirrors Index, and ElapsedTime counts the ticks spent moving.
                travel.ElapsedDistance = travel.Index;
                travel.ElapsedTime++;
            }
        }


        /// <summary>
        /// 三维军坐标更新：出海之前的岛屿间移动
        /// </summary>
        public static void UpdateSeaIsland(Travel travel)
        {
            // The player's first seagoing army becomes the screen's currentBoat and is flagged
            // BoatSea. While one is set, later armies leave it unchanged.
            if (SanguoSeason.GameScreens.MainGameScreen.Current != null && SanguoSeason.GameScreens.MainGameScreen.Current.currentBoat == null
                && travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
            {
                SanguoSeason.GameScreens.MainGameScreen.Current.currentBoat = travel;
                SanguoSeason.GameScreens.MainGameScreen.Current.currentBoat.BoatSea = true;
            }

            if (travel != null)
            {
                // Moves at the session-wide CommonTravelSpeed and ignores the army's own speed
                // bonuses.
                travel.SmallIndex += GameManager.Session.CommonTravelSpeed;
                if (travel.SmallIndex >= 100)
                {
                    if (!travel.MoveBack)
                    {
                        travel.Index++;
                        // The island route is a loop: forward past Distance wraps to 0, and
                        // backward below 0 wraps to Distance. The army circles until its mode is
                        // changed elsewhere.
                        if (travel.Index >= travel.Distance)
                        {
                            travel.Index = 0;
                        }
                    }
                    else
                    {
                        travel.Index--;
                        if (travel.Index < 0)
                        {
                            travel.Index = travel.Distance;
                        }
                    }

                    //兵员消耗-钱粮消耗-作战判定
                    ProcessTravelGovern(travel);

                    // Each time Index is 0, the sea vision event fires for the segment end chosen
                    // by direction. Removing every '1' and '2' from that city name lets numbered
                    // ends share one island name.
                    if (travel.Index == 0 && travel.CurrentCityLine != null)
                    {
                        var island = (travel.MoveBack ? travel.CurrentCityLine.City1 : travel.CurrentCityLine.City2);
                        island = island.Replace("1", "").Replace("2", "");

                        if (!string.IsNullOrEmpty(island))
                        {
                            SanguoSeasonGame.GameManager.StoryManager.ActiveTravelViewEvent(travel, island, TravelProgress.SeaVision);
                        }
                    }

                    travel.SmallIndex -= 100;
                }
                travel.ElapsedDistance = travel.Index;
                travel.ElapsedTime++;
            }
        }

        /// <summary>
        /// 三维军坐标更新：目前只有船是先出海再进长江口        
        /// </summary>
        /// <param name="travel"></param>
        public static void UpdateBoatSea(this Travel travel)
        {
            //判断是否在海里
            int mapMinWidth = 0;
            int mapMinHeight = 0;
            int mapMaxWidth = 2500;
            int mapMaxHeight = 3200;

            // A position outside 0..2500 by 0..3200 is reset to a fixed point on the map before
            // moving.
            if (travel.BoatSeaPos.X < mapMinWidth || travel.BoatSeaPos.X > mapMaxWidth || travel.BoatSeaPos.Y < mapMinHeight || travel.BoatSeaPos.Y > mapMaxHeight)
            {
                //赤壁
                travel.BoatSeaPos = new Vector2(2172, 1429);
            }

            if (SanguoSeason.GameScreens.MainGameScreen.Current != null && SanguoSeason.GameScreens.MainGameScreen.Current.currentBoat == null
                 && travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
            {
                SanguoSeason.GameScreens.MainGameScreen.Current.currentBoat = travel;
                SanguoSeason.GameScreens.MainGameScreen.Current.currentBoat.BoatSea = true;
            }

            // Works on a copy, since Vector2 is a struct, and writes back only when the new point
            // is strictly inside the map.
            Vector2 boatSeaPos = travel.BoatSeaPos;
            // Straight moves go 2 per tick, and diagonals go 1 on each axis. Touching an edge
            // reflects the direction, and touching a corner reverses both axes. For example,
            // RightUp reaching X 2500 turns LeftUp, reaching Y 0 turns RightDown, and reaching
            // both turns LeftDown.
            if (travel.Direction == Direction.Up)
            {
                boatSeaPos.Y -= 2f;
                if (boatSeaPos.Y <= 0)
                {
                    travel.Direction = Direction.Down;
                }
            }
            else if (travel.Direction == Direction.RightUp)
            {
                boatSeaPos.X += 1f;
                boatSeaPos.Y -= 1f;
                if (boatSeaPos.X >= 2500)
                {
                    travel.Direction = Direction.LeftUp;
                }

                if (boatSeaPos.Y <= 0)
                {
                    travel.Direction = Direction.RightDown;
                }

                if (boatSeaPos.X >= 2500 && boatSeaPos.Y <= 0)
                {
                    travel.Direction = Direction.LeftDown;
                }
            }
            else if (travel.Direction == Direction.Right)
            {
                boatSeaPos.X += 2f;
                if (boatSeaPos.X >= 2500)
                {
                    travel.Direction = Direction.Left;
                }
            }
            else if (travel.Direction == Direction.RightDown)
            {
                boatSeaPos.X += 1f;
                boatSeaPos.Y += 1f;

                if (boatSeaPos.X >= 2500)
                {
                    travel.Direction = Direction.LeftDown;
                }

                if (boatSeaPos.Y >= 3200)
                {
                    travel.Direction = Direction.RightUp;
                }

                if (boatSeaPos.X >= 2500 && boatSeaPos.Y >= 3200)
                {
                    travel.Direction = Direction.LeftUp;
                }
            }
            else if (travel.Direction == Direction.Down)
            {
                boatSeaPos.Y += 2f;
                if (boatSeaPos.Y >= 3200)
                {
                    travel.Direction = Direction.Up;
                }
            }
            else if (travel.Direction == Direction.LeftDown)
            {
                boatSeaPos.X -= 1f;
                boatSeaPos.Y += 1f;

                if (boatSeaPos.X <= 0)
                {
                    travel.Direction = Direction.RightDown;
                }
                if (boatSeaPos.Y >= 3200)
                {
                    travel.Direction = Direction.LeftUp;
                }
                if (boatSeaPos.X <= 0 && boatSeaPos.Y >= 3200)
                {
                    travel.Direction = Direction.RightUp;
                }
            }
            else if (travel.Direction == Direction.Left)
            {
                boatSeaPos.X -= 2f;
                if (boatSeaPos.X <= 0)
                {
                    travel.Direction = Direction.Right;
                }
            }
            else if (travel.Direction == Direction.LeftUp)
            {
                boatSeaPos.X -= 1f;
                boatSeaPos.Y -= 1f;
                if (boatSeaPos.X <= 0)
                {
                    travel.Direction = Direction.RightUp;
                }
                if (boatSeaPos.Y <= 0)
                {
                    travel.Direction = Direction.LeftDown;
                }
                if (boatSeaPos.X <= 0 && boatSeaPos.Y <= 0)
                {
                    travel.Direction = Direction.RightDown;
                }
            }

            // On an edge the point is not strictly inside, so BoatSeaPos keeps its old value and
            // only the direction has changed. The next tick moves away from the edge.
            if (mapMinWidth < boatSeaPos.X && boatSeaPos.X < mapMaxWidth && mapMinHeight < boatSeaPos.Y && boatSeaPos.Y < mapMaxHeight)
            {
                travel.BoatSeaPos = boatSeaPos;

                // Coast detection: index2 adds the Distance of each coast segment before the one
                // whose area holds the boat, plus the index of its point within 2 on both axes.
                // For example, segments of 30 and 40 with a match at point 5 of the second give
                // Index 35.
                var tcl = GameManager.Session.TravelLineList["MainlandCoastLine"];

                int index2 = 0;
                bool find = false;
                for (int i = 0; i < tcl.Count; i++)
                {
                    var cll = tcl[i];
                    if (cll.InsideArea(travel.BoatSeaPos))
                    {
                        for (int j = 0; j < cll.Positions.Length; j++)
                        {
                            var pos = cll.Positions[j];
                            if (Math.Abs(travel.BoatSeaPos.X - pos.Vector2.X) <= 2f &&
                                Math.Abs(travel.BoatSeaPos.Y - pos.Vector2.Y) <= 2f)
                            {
                                index2 += j;
                                find = true;
                                travel.TravelMode = TravelMode.BoatSeaCoast;
                                break;
                            }
                        }
                    }

                    if (find == true)
                    {
                        break;
                    }
                    else
                    {
                        index2 += cll.Distance;
                    }
                }

                // Found on the coast: the whole coastline becomes the channel, with Index placed
                // at the boat's spot. The mode is BoatSeaCoast, so MoveUp hands the army to
                // UpdateRoadCoast on the next tick.
                if (find == true)
                {
                    travel.Channel = tcl.ToArray();
                    travel.Distance = CityLineManager.SumDistance(travel.Channel);
                    travel.Index = index2;
                    //跟据Index和Distance进行相应的处理
                    return;
                }


                // Otherwise each island line is tested on its own, with index2 reset per line. The
                // outer loop continues after a match, so if several lines match, the last one's
                // values remain. A match switches to BoatSeaIsland with that single line as the
                // channel.
                tcl = GameManager.Session.TravelLineList["OverseasIslandsLine"];


                for (int i = 0; i < tcl.Count; i++)
                {
                    index2 = 0;
                    var cll = tcl[i];
                    if (cll.InsideArea(travel.BoatSeaPos))
                    {
                        for (int j = 0; j < cll.Positions.Length; j++)
                        {
                            var pos = cll.Positions[j];
                            if (Math.Abs(travel.BoatSeaPos.X - pos.Vector2.X) <= 2f &&
                                Math.Abs(travel.BoatSeaPos.Y - pos.Vector2.Y) <= 2f)
                            {
                                index2 += j;
                                find = true;
                                travel.TravelMode = TravelMode.BoatSeaIsland;
                                travel.Channel = new CityLine[] { cll };
                                travel.CurrentCityLine = cll;
                                travel.Distance = CityLineManager.SumDistance(travel.Channel);
                                travel.Index = index2;
                                //跟据Index和Distance进行相应的处理
                                break;
                            }
                        }
                    }
                }
            }
        }

/*****************************启程***************************************************/


        public static void Start(this Travel travel)
        {
            // Armies with no generals are not started, and nothing is taken from their source.
            if (travel == null || (travel != null && (travel.GeneralDataList == null || travel.GeneralDataList.Count == 0)))
            {
                return;
            }

            if (travel.TravelCategory == TravelCategory.CityToCity || travel.TravelCategory == TravelCategory.CityToCamp)
            {
                if (travel.FromCityData == null)
                {
                    return;
                }
                // The source city gives up the generals, money and provender, then reassigns its
                // officers.
                travel.FromCityData.RemoveGeneralDataList(travel.GeneralDataList);
                travel.FromCityData.Money -= travel.Money;
                travel.FromCityData.Provender -= travel.Provender;
                travel.FromCityData.AutoSetOfficers(true);
            }
            else if (travel.TravelCategory == TravelCategory.CampToCity || travel.TravelCategory == TravelCategory.CampToCamp)
            {
                var fromTravelData = travel.FromTravelData;
                if (fromTravelData == null || (travel.GeneralDataList == null || travel.GeneralDataList.Count == 0))
                {
                    return;
                }

                // When every general of the source army leaves, judged by equal counts, the source
                // army is removed from TravelList outright and its money and provender are not
                // adjusted. Otherwise it loses those generals and supplies and picks its Captain,
                // BrainMan and SubCaptain again with AutoJobSetting.
                if (travel.GeneralDataList.Count == travel.FromTravelData.Generals.Length) //部队全员出击
                {
                    lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
                    {
                        if (fromTravelData != null && GameManager.Session.Singleton.GameDataExpand.TravelList.Contains(fromTravelData))
                        {
                            GameManager.Session.Singleton.GameDataExpand.TravelList.Remove(fromTravelData);
                        }
                    }
                }
                else
                {
                    fromTravelData.ReduceGenerals(travel.GeneralDataList);
                    fromTravelData.Money -= travel.Money;
                    fromTravelData.Provender -= travel.Provender;
                    fromTravelData.AutoJobSetting();
                }
            }
            else if (travel.TravelCategory == TravelCategory.GoBoat)
            {
                if (travel.FromCityData == null)
                {
                    return;
                }

                if (travel.GeneralDataList != null && travel.GeneralDataList.Count > 0)
                {
                    travel.FromCityData.RemoveGeneralDataList(travel.GeneralDataList);
                }
                travel.FromCityData.Money -= travel.Money;
                travel.FromCityData.Provender -= travel.Provender;
                travel.FromCityData.AutoSetOfficers(true);

                travel.BoatSea = true;//一上船就被认定为出海  
            }
            // Replaces any previous speech bubble of this army.
            travel.SetTalkTexture(new TalkTexture(travel, new string[] { travel.Captain }, new string[] { GameManager.Session.IsEnglish ? "Rush up....To the target!" : "兵贵神速！" }, 6f));
            // From here on the army is in TravelList, where the encounter checks in
            // UpdateRoadCoast and the merging in Arrived can find it.
            lock (GameManager.Session.Singleton.GameDataExpand.TravelList)
            {
                GameManager.Session.Singleton.GameDataExpand.TravelList.Add(travel);
            }

            if (travel.Owner == SanguoSeason.GameManager.Session.Singleton.GameDataExpand.BattleHeroName)
            {
                //角色语音预播放
                SeasonBase.Current.PlayEffect("Sound\\Hanxin");
            }

            if (travel.Channel != null && travel.Channel.Length > 0)
            {
                // Fires the First-progress story event for the first segment. It then adds a
                // SeasonEvent handler that fires Start-progress events, reporting any exception
                // through SendErrMsg instead of throwing it. The handler is not removed in this
                // method.
                SanguoSeasonGame.GameManager.StoryManager.ActiveTravelEvent(travel, travel.Channel[0], null, TravelProgress.First);

                //用函数持续更新局势
                GameManager.Session.CurrentGameAI.SeasonEvent += delegate
                {
                    try
                    {
                        if (travel != null && travel.Channel != null && travel.Channel.Length > 0)
                        {
                            SanguoSeasonGame.GameManager.StoryManager.ActiveTravelEvent(travel, travel.Channel[0], null, TravelProgress.Start);
                        }

                    }
                    catch (Exception e)
                    {
                        SeasonTools.SendErrMsg("TravelEvent:", e);
                    }

                };
            }

            // Set on every start, whether or not the army has a channel.
            GameManager.Session.CurrentGameAI.SeasonEventTime = 3f;
        }

        #region 战斗场景 && 详细战斗

        /*****************************战斗场景***************************************************/

        public static void StartBattleField(this Travel travelOwn, CityData cd, Travel travel, CityLine cl, BattleViewType viewType)
        {
            // One of cd and travel is expected to be set. cd makes a siege, and travel a field
            // battle that puts both armies into BattleField. If both are null, battleField stays
            // null and reading Winner below throws.
            BattleField battleField = null;
            if (cd != null)
            {
                battleField = new BattleField(travelOwn, BattleFieldType.AttachCity, cd, null, viewType);
                travelOwn.TravelState = TravelState.BattleField;
            }
            else if (travel != null)
            {
                battleField = new BattleField(travelOwn, BattleFieldType.AttachTravel, null, travel, viewType);
                travelOwn.TravelState = travel.TravelState = travelOwn.TravelState = TravelState.BattleField;
            }


            //战斗双方一方无部队则直接可以取得结果，不做其他处理
            if (!string.IsNullOrEmpty(battleField.Winner))
            {
                // A battle already decided when it is built goes straight into BattleFieldList,
                // with no dialog.
                GameManager.Session.Singleton.GameDataExpand.BattleFieldList.Add(battleField);
                return;
            }

            string talks = "";
            string[] options = null;

            // tempField keeps the pending battle on the attacking army while its dialog is open.
            travelOwn.tempField = battleField;

            // Detail battles ask first: the screen moves to the battle, and the message depends on
            // BattleHeroType. An unknown type returns without queuing the battle.
            if (battleField.BattleViewType == BattleViewType.Detail)
            {
                SanguoSeason.GameScreens.MainGameScreen.Current.SetScreenPos(travelOwn.tempField.BattlePosition);
                if (battleField.BattleHeroType == BattleHeroType.AttachCity)
                {
                    talks = string.Format(GameManager.Session.IsEnglish ? "Report master, our general {0}'s army arrived {1}'s {2} city, attack it?" : "报告主公，我军{0}部队抵{1}军{2}城下，是否攻击？",
                    GeneralManager.ConvertGeneralName(battleField.AttachTravel.Captain), GeneralManager.ConvertGeneralName(battleField.DefendCityData.Owner), CityDataManager.ConvertCityName(battleField.DefendCityData.Name));
                    // Only a city attack offers a choice. Its second option depends on BoatSea and
                    // decides which Cancelled handler is attached below.
                    options = new string[] { "开始攻击", travelOwn.BoatSea ? "继续前进" : "原地驻扎" };
                }
                else if (battleField.BattleHeroType == BattleHeroType.AttachTravel)
                {
                    talks = string.Format(GameManager.Session.IsEnglish ? "Report master, our general {0}'s army meet {1}'s general {2}'s army, we need to defend!" : "报告主公，我军{0}部遭遇{1}军{2}，需立即迎战！",
                    GeneralManager.ConvertGeneralName(battleField.AttachTravel.Captain), GeneralManager.ConvertGeneralName(battleField.DefendTravel.Owner), GeneralManager.ConvertGeneralName(battleField.DefendTravel.Captain));
                }
                else if (battleField.BattleHeroType == BattleHeroType.DefendCity)
                {
                    talks = string.Format(GameManager.Session.IsEnglish ? "Report master, {0}'s general {1}'s army meet our {2} city, we need to defend!" : "报告主公，{0}军{1}攻击我军{2}城，需立即迎战！",
                    GeneralManager.ConvertGeneralName(battleField.AttachTravel.Owner), GeneralManager.ConvertGeneralName(battleField.AttachTravel.Captain), CityDataManager.ConvertCityName(battleField.DefendCityData.Name));
                }
                else if (battleField.BattleHeroType == BattleHeroType.DefendTravel)
                {
                    talks = string.Format(GameManager.Session.IsEnglish ? "Report master, {0}'s general {1}'s army start to attach our general {2}'s army, we need to defend!" : "报告主公，{0}军{1}开始攻击我军{2}部，需立即迎战！",
                    GeneralManager.ConvertGeneralName(battleField.AttachTravel.Owner), GeneralManager.ConvertGeneralName(battleField.AttachTravel.Captain), GeneralManager.ConvertGeneralName(battleField.DefendTravel.Captain));
                }
                else
                    return;



                PopUpPanel popUp = new PopUpPanel(new string[] { talks }, new string[] { GameManager.Session.Singleton.GameDataExpand.Country.PremierMinister }, ShowScenePicType.BingLinChengXia.ToString(), null, options);
                if (battleField.BattleViewType == BattleViewType.Detail)
                {
                    // In this branch the battle joins BattleFieldList only when the player
                    // accepts, through StartDetailBattle.
                    popUp.Accepted += delegate
                    {
                        SanguoSeason.GameScreens.MainGameScreen.Current.PopUpPanel = null;
                        StartDetailBattle(battleField);
                    };
                }
                else
                {
                    GameManager.Session.Singleton.GameDataExpand.BattleFieldList.Add(travelOwn.tempField);
                }

                if (options != null)
                {
                    // The Cancelled handler is chosen by matching the option text.
                    if (options[1].Contains("原地驻扎"))//原地驻守
                    {
                        popUp.Cancelled += travelOwn.CancelDetailBattle;
                    }
                    else if (options[1].Contains("继续前进"))//继续前进
                    {
                        popUp.Cancelled += travelOwn.MoveOnTravel;
                    }
                }
                SanguoSeason.GameScreens.MainGameScreen.Current.PopUpPanel = popUp;
            }
            else
            {
                // Common battles are queued at once and only reported, naming either a city or an
                // army as the defender.
                string type = ((battleField.BattleFieldType == BattleFieldType.AttachCity) ? (CityDataManager.ConvertCityName(battleField.DefendCityData.Name) + (GameManager.Session.IsEnglish ? " City" : "城"))
                    : (battleField.BattleFieldType == BattleFieldType.AttachTravel) ? (GeneralManager.ConvertGeneralName(battleField.DefendTravel.Owner) + (GameManager.Session.IsEnglish ?  " Army":"军") + GeneralManager.ConvertGeneralName(battleField.DefendTravel.Captain) + (GameManager.Session.IsEnglish ? " Travel" : "部队")) : "");

                talks = string.Format(GameManager.Session.IsEnglish ? "Report master, {0}'s general {1}'s army attach {2}'s army!" : "{0}军{1}与{2}间发生战斗！",
                    GeneralManager.ConvertGeneralName(battleField.AttachTravel.Owner), GeneralManager.ConvertGeneralName(battleField.AttachTravel.Captain), type);

                var popUp = new PopUp2Panel(new string[] { talks }, new string[] { GameManager.Session.Singleton.GameDataExpand.Country.PremierGeneral });
                SanguoSeason.GameScreens.MainGameScreen.Current.PopUp2Panel = popUp;
                GameManager.Session.Singleton.GameDataExpand.BattleFieldList.Add(travelOwn.tempField);
            }
        }


        public static void StartDetailBattle(BattleField tempField)
        {
            // Queues the battle, switches to battle music and shows a loading screen that builds
            // the battle screen.
            GameManager.Session.Singleton.GameDataExpand.BattleFieldList.Add(tempField);

            BattleFieldScreen battleScreen = null;
            GameManager.Session.PlayMusic(SanguoSeason.GameManager.MusicType.Battle.ToString());

            var loadingScreen = new SanguoSeason.GameScreens.LoadingScreen();
            loadingScreen.LoadingMode = SanguoSeason.GameScreens.LoadingMode.FlyAway;

            loadingScreen.LoadScreenEvent1 += delegate
            {
                try
                {
                    // Building and loading the screen happen in the loading screen's first event.
                    // Failures are stored in CoreGame.err and reported instead of thrown.
                    battleScreen = new BattleFieldScreen(tempField);

                    battleScreen.LoadContent();

                }
                catch (Exception ea)
                {
                    SanguoSeason.GameManager.CoreGame.Current.err = ea.ToString();
                    SeasonTools.SendErrMsg("StartDetailBattle", ea);

                }
            };

            //过渡效果
            loadingScreen.LoadScreenEvent2 += delegate
            {
                // The second event inserts the battle screen at index Count - 1, just below the
                // last screen in the manager's list.
                SanguoSeason.GameManager.CoreGame.Current.ScreenManager.InsertScreen(battleScreen,
                SanguoSeason.GameManager.CoreGame.Current.ScreenManager.Screens.Count - 1);
            };

            SanguoSeason.GameManager.CoreGame.Current.ScreenManager.AddScreen(loadingScreen);
        }


        #endregion
    }
}
