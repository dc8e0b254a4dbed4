#region

using System.Linq;
using SanguoSeason.GameManager;
using SanguoSeason.GameObjects.GameData;
using SanguoSeason.GameObjects.GameDataExpand;

#endregion

namespace SanguoSeason.GameObjects.GameDataManager
{
    /// <summary>
    /// Looks up the country of an owner (a ruler's name) and the generals shown for it.
    /// </summary>
    public static class CountryManager
    {
        /// <summary>
        /// The flag key of the owner's country (Liu Bei, Cao Cao, Sun Quan, Commander, General...),
        /// which names the flag and grid frames; "" when the owner has no country. The extension's
        /// countries come before the game's.
        /// </summary>
        public static string GetDisplayOwner(string owner, GameDataExpand.GameDataExpand gameDataExpand, GameDataExtend gameDataExtend)
        {
            if (string.IsNullOrEmpty(owner))
            {
                return "";
            }
            Country country = null;
            if (gameDataExtend != null && gameDataExtend.CountryList != null)
            {
                country = gameDataExtend.CountryList.FirstOrDefault(co => co.Emperor == owner);
            }
            if (country == null && gameDataExpand != null && gameDataExpand.CountryList != null)
            {
                country = gameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == owner);
            }
            return country != null ? country.OwnerFlag.NullToString() : "";
        }

        public static string GetOwnerFlag(string owner)
        {
            return GetDisplayOwner(owner, Session.Singleton != null ? Session.Singleton.GameDataExpand : null, null);
        }

        /// <summary>
        /// The character written on the owner's city flag: the first of the country's CountryName2,
        /// "无" without one.
        /// </summary>
        public static string GetDisplayOwnerFlag(string owner)
        {
            var country = Session.Singleton.GameDataExpand.CountryList.FirstOrDefault(co => co.Emperor == owner);
            return (country != null ? country.CountryName2 : null).NullToString("无名氏").Substring(0, 1);
        }

        /// <summary>
        /// A general by English name: the game's own list first, then every known general; null
        /// when none has the name.
        /// </summary>
        public static General GetGeneral(string name)
        {
            return GetGeneral(name, Session.Singleton != null ? Session.Singleton.GameDataExpand : null);
        }

        /// <summary>
        /// The portrait of a general, its English name when no Avatar is set; any other speaker
        /// ("Civilian", "Navy Commander"...) is its own portrait name.
        /// </summary>
        public static string GetGeneralAvatar(string name, GameDataExpand.GameDataExpand gameDataExpand)
        {
            var general = GetGeneral(name, gameDataExpand);
            return general != null ? general.Avatar.NullToString(general.English) : name;
        }

        private static General GetGeneral(string name, GameDataExpand.GameDataExpand gameDataExpand)
        {
            General general = null;
            if (gameDataExpand != null && gameDataExpand.GeneralList != null)
            {
                general = gameDataExpand.GeneralList.FirstOrDefault(ge => ge.English == name);
            }
            return general ?? Session.AllGeneralList.NullToEmptyList().FirstOrDefault(ge => ge.English == name);
        }
    }
}
