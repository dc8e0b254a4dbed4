/*
 * Answers questions about the lines between cities: which end belongs to an owner or an enemy, the
 * total length of a route, copies of a route, and whether a city or a travelling party is within
 * reach of a viewer. Line ends are resolved to live state through CityDataManager.GetCityData, and
 * ownership tests go through CityDataManager.InOwnCountry.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;
using SanguoSeason.GamePanels;
using Microsoft.Xna.Framework.Graphics;
using SanguoSeason.GameManager;
using SanguoSeason.GameScreens;

#endregion

namespace SanguoSeason.GameObjects.GameDataManager
{
    public static class CityLineManager
    {
        /// <summary>
        /// True when the two ends are held by owner and enemy, in either order. Both ends must
        /// exist in the city data, since their Owner is read directly.
        /// </summary>
        public static bool IsRightCityLine(this CityLine cityLine, string owner, string enemy)
        {
            var city1 = CityDataManager.GetCityData(cityLine.City1);
            var city2 = CityDataManager.GetCityData(cityLine.City2);
            return (city1.Owner == owner && city2.Owner == enemy) || (city1.Owner == enemy && city2.Owner == owner);
        }

        /// <summary>
        /// City1 is tested first, so when both ends match, City1 is returned; null when neither
        /// matches.
        /// </summary>
        public static CityData GetOwnCity(this CityLine cityLine, string owner)
        {
            var city1 = CityDataManager.GetCityData(cityLine.City1);
            var city2 = CityDataManager.GetCityData(cityLine.City2);

            if (city1.Owner == owner)
                return city1;
            else if (city2.Owner == owner)
                return city2;
            else return null;
        }

        /// <summary>
        /// Same order as GetOwnCity: City1 wins when both ends belong to enemy.
        /// </summary>
        public static CityData GetEnemyCity(this CityLine cityLine, string enemy)
        {
            var city1 = CityDataManager.GetCityData(cityLine.City1);
            var city2 = CityDataManager.GetCityData(cityLine.City2);

            if (city1.Owner == enemy)
                return city1;
            else if (city2.Owner == enemy)
                return city2;
            else return null;
        }

        /// <summary>
        /// A null list, like an empty one, sums to 0.
        /// </summary>
        public static int SumDistance(List<CityLine> list)
        {
            if (list == null)
                return 0;
            return SumDistance(list.ToArray());
        }

        public static int SumDistance(this CityLine[] list)
        {
            if (list == null)
                return 0;
            var ret = 0;
            foreach (var d in list)
            {
                ret += d.Distance;
            }
            return ret;
        }

        /// <summary>
        /// Each entry is a new CityLine object, built from the same City1, City2, Distance,
        /// Positions and TravelMode values as its source line.
        /// </summary>
        public static List<CityLine> CopyList(List<CityLine> list)
        {
            List<CityLine> ret = new List<CityLine>();
            foreach (CityLine line in list)
            {
                CityLine temp = new CityLine(line.City1, line.City2, line.Distance, line.Positions, line.TravelMode);
                ret.Add(temp);
            }
            return ret;
        }

        /// <summary>
        /// True when any road touching cityData has an end held by owner. Both ends are tested,
        /// cityData included, so a city the owner already holds counts as near once it has one
        /// road. Null cityData or an empty owner gives false.
        /// </summary>
        public static bool NearOwnCity(this CityData cityData, string owner) {
            if(cityData != null && !string.IsNullOrEmpty(owner)) {
                var roads = (from cl in GameManager.Session.GameData.CityLineList where 
                                 cl != null && ((!string.IsNullOrEmpty(cl.City1) &&  cl.City1 == cityData.Name) ||
                                                (!string.IsNullOrEmpty(cl.City2) && cl.City2 == cityData.Name))
                                 select cl).ToList ();

                if(roads != null && roads.Count > 0) {
                    foreach (var rd in roads) {
                        if(!string.IsNullOrEmpty(rd.City1) && CityDataManager.InOwnCountry(rd.City1, owner) ||
                            !string.IsNullOrEmpty(rd.City2) && CityDataManager.InOwnCountry(rd.City2, owner)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An unknown name resolves to null and so gives false.
        /// </summary>
        public static bool NearOwnCity(string cityData, string owner) {
            return NearOwnCity (CityDataManager.GetCityData (cityData), owner);
        }

        /// <summary>
        /// Decides whether a target city or travelling party can be reached by a viewer city or
        /// party, with the owner taken from the viewer city first. A missing side, or the same city
        /// or captain on both sides, gives false.
        /// </summary>
        public static bool CanBeTouched(CityData targetCityData, Travel targetTravel, CityData viewCityData, Travel viewTravel)
        {
            if ((targetCityData == null && targetTravel == null) || (viewCityData == null && viewTravel == null))
                return false;
            if ((targetCityData != null && viewCityData != null && targetCityData.Name == viewCityData.Name) ||
                (targetTravel != null && viewTravel != null && targetTravel.Captain == viewTravel.Captain))
                return false;
            var owner = viewCityData != null ? viewCityData.Owner : viewTravel.Owner;


            // In a campaign every target city counts, while a party counts only when it shares the
            // viewer's owner.
            if (Session.Singleton.GameDataExpand.GameType == GameType.Campaign)
            {
                if (targetCityData != null)
                    return true;
                return targetTravel.Owner == owner;
            }
            else
            {

                // A party moving on a line with neither end held by its owner sees only that line:
                // its two end cities, or another party on an equal line.
                if (viewTravel != null)
                {
                    var line = viewTravel.GetCityLine();
                    if (line != null && !CityDataManager.InOwnCountry(line.City1, owner) && !CityDataManager.InOwnCountry(line.City2, owner))
                    {
                        if (targetCityData != null)
                        {
                            return targetCityData.Name == line.City1 || targetCityData.Name == line.City2;
                        }
                        else
                        {
                            var travelLine = targetTravel.GetCityLine();
                            return travelLine != null && travelLine.Equals(line);
                        }
                    }
                }



                // Otherwise a target city must border the owner's land, and a party counts when
                // either end of its line does; a party with no line gives false.
                if (targetCityData != null)
                    return NearOwnCity(targetCityData, owner);
                var targetLine = targetTravel.GetCityLine();
                return targetLine != null && ( NearOwnCity (targetLine.City1, owner) || NearOwnCity (targetLine.City2, owner));
            }
        }
    }
}
