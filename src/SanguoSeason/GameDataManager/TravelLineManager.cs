/*
 * Builds ordered lists of CityLine legs for a journey by looking each leg up in the shared
 * Session.GameData.CityLineList. One overload takes city names and accepts lines stored in either
 * orientation. The other expands a TravelLine's comma-separated Cities and filters lines by travel
 * mode and by the chapter that the purchased products unlock.
 */
using System.Collections.Generic;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects;
using SanguoSeason.GameObjects.GameData;
using System.Linq;
using SeasonContracts;

namespace SanguoSeason.GameDataManager
{
    public static class TravelLineManager
    {
        /// <summary>
        /// Each adjacent pair of names gives one leg, so cities A, B, C yield the legs A→B and B→C.
        /// Fewer than two names give an empty list.
        /// </summary>
        public static List<CityLine> GetTravelCityLineList(params string[] cities)
        {
            List<CityLine> citiesLines = new List<CityLine>();
            for (int i = 0; i < cities.Length - 1; i++)
            {
                CityLine tempCl = Session.GameData.CityLineList.FirstOrDefault(cl => (cl.City1 == cities[i] && cl.City2 == cities[i + 1])
                    || (cl.City1 == cities[i + 1] && cl.City2 == cities[i]));
                // A line stored as B→A for the leg A→B is cloned before Reverse, so the shared
                // list entry keeps its orientation and point order.
                if (tempCl.City1 == cities[i + 1])
                {
                    tempCl = tempCl.Clone();
                    tempCl.Reverse();
                }
                citiesLines.Add(tempCl);
            }
            return citiesLines;
        }

        public static List<CityLine> GetTravelCityLineList(TravelLine travelLine)
        {
            GamePay southChinaGamePay = null;
            // The ContainProduct result sets the chapter filter below. Lines of chapter None
            // always qualify, SouthChina lines only when the product is present, and Common lines
            // only when it is not.
            bool southChina = InAppPaymentBase.Current.ContainProduct("SouthChina", ref southChinaGamePay);
            string[] cities = travelLine.Cities.Split(new[] { "," }, System.StringSplitOptions.None);
            List<CityLine> citiesLines = new List<CityLine>();
            // In BoatSeaIsland mode every listed city is looked up on its own, so two names give
            // two lookups. Other modes take one line per adjacent pair, so three names give two
            // legs.
            int count = travelLine.TravelMode == TravelMode.BoatSeaIsland ? cities.Length : cities.Length - 1;
            for (int i = 0; i < count; i++)
            {
                CityLine c = null;
                string city = cities[i] + (travelLine.TravelMode == TravelMode.BoatSeaIsland ? "1" : "");
                if (travelLine.TravelMode != TravelMode.BoatSeaIsland && (i + 1 < cities.Length))
                {
                    string city2 = cities[i + 1] + (travelLine.TravelMode == TravelMode.BoatSeaIsland ? "2" : "");
                    // Non-island legs must match City1 and City2 in the stored direction; no
                    // reversed match is tried here.
                    c = Session.GameData.CityLineList.FirstOrDefault(cl =>
                        (cl.TravelChapter == TravelChapter.None || (southChina && cl.TravelChapter == TravelChapter.SouthChina || !southChina && cl.TravelChapter == TravelChapter.Common))
                        && cl.TravelMode == travelLine.TravelMode && cl.City1 == city && cl.City2 == city2);
                }
                else
                {
                    // Reached only in BoatSeaIsland mode, because other modes stop at i = Length -
                    // 2. Here the city name gets the suffix "1" and only City1 is compared.
                    c = Session.GameData.CityLineList.FirstOrDefault(cl =>
                        (cl.TravelChapter == TravelChapter.None || (southChina && cl.TravelChapter == TravelChapter.SouthChina || !southChina && cl.TravelChapter == TravelChapter.Common))
                        && cl.TravelMode == travelLine.TravelMode && cl.City1 == city);
                }
                // A leg with no matching line adds null, so the list length always equals count.
                citiesLines.Add(c);
            }
            return citiesLines;
        }
    }
}
