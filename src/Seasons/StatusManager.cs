/*
 * Static helpers over the contract types. ComputeBaseScore and ComputeHeroBattleRank turn
 * GamerRankInfo settings from a ServerStatus into integer scores, TransPlatform normalizes
 * platform strings, and GetPlatformStatus formats user and error counts from an AnalyzeDay.
 */
using System.Linq;
using SeasonContracts;

namespace Seasons
{
    public static class StatusManager
    {
        /// <summary>
        /// 统计基础得分
        /// </summary>
        /// <param name="server"></param>
        /// <param name="english"></param>
        /// <param name="hero"></param>
        /// <returns></returns>
        public static int ComputeBaseScore(ServerStatus server, string english, string hero)
        {
            var baseScore = 0;
            // Any missing link in this chain yields 0 instead of throwing.
            if (server != null && server.GamerRankInfo != null && server.GamerRankInfo.GameDataStatus != null)
            {
                // With duplicate English entries only the first match counts.
                var gameDataStatus = server.GamerRankInfo.GameDataStatus.FirstOrDefault(gd => gd.English == english);
                if (gameDataStatus != null)
                {
                    baseScore += gameDataStatus.BaseScore;
                    if (gameDataStatus.SeasonParams != null && gameDataStatus.SeasonParams.Count > 0 &&
                        gameDataStatus.SeasonParams.ContainsKey(hero))
                    {
                        var sp = 0;
                        // TryParse leaves sp at 0 on failure, so with BaseScore 100 a value of
                        // "20" gives 120 and "abc" gives 100.
                        int.TryParse(gameDataStatus.SeasonParams[hero], out sp);
                        baseScore += sp;
                    }
                }
            }
            return baseScore;
        }

        /// <summary>
        /// 统计英雄战役排序基数
        /// </summary>
        /// <param name="server"></param>
        /// <param name="rank"></param>
        /// <returns></returns>
        public static int ComputeHeroBattleRank(ServerStatus server, GamerRank rank)
        {
            // Unlike ComputeBaseScore, this dereferences server.GamerRankInfo and rank without
            // checks, so both must be non-null. Example: ChapterIndex 3 with CHAPTERMODULUS 1000
            // adds 3000 on top of the base score.
            int battleRank = ComputeBaseScore(server, rank.BattleEnglish, rank.HeroID)
                  + rank.ChapterIndex * server.GamerRankInfo.CHAPTERMODULUS
                  + rank.CitiesNumber * server.GamerRankInfo.CITYMODULUS
                  + rank.Credit * server.GamerRankInfo.CREDITMODULUS
                  + rank.TotalScore * server.GamerRankInfo.CURRENTSCOREMODULUS;

            return battleRank;
        }

        public static string TransPlatform(this string originPlatform)
        {
            // Order matters: the input is lowered first, winrt is matched before win, and Replace
            // is case-sensitive, so WinRT and Desktop are not rewritten again; "SanguoWinRT"
            // becomes "WinRT" and "macos" becomes "Desktop". A null string throws.
            return
                originPlatform.ToLower()
                    .Replace("sanguo", "")
                    .Replace("winrt", "WinRT")
                    .Replace("wp", "WP")
                    .Replace("ios", "iOS")
                    .Replace("android", "Android")
                    .Replace("win", "Win")
                    .Replace("macos", "Desktop")
                    .Replace("linux", "Desktop")
                    .Replace("desktop", "Desktop");
        }

        /// <summary>
        /// 获取平台的使用情况
        /// </summary>
        /// <param name="anaDay"></param>
        /// <param name="platforms"></param>
        /// <returns></returns>
        public static string GetPlatformStatus(AnalyzeDay anaDay, params string[] platforms)
        {
            if (anaDay != null)
            {
                if (platforms == null || platforms.Length == 0)
                    return string.Format("{0}/{1}/{2} E{3}", anaDay.NewGuidUsers, anaDay.NewVerUsers, anaDay.TotalUsers, anaDay.Errors);

                // Matching is exact and case-sensitive; if nothing matches, every sum is 0 and the
                // result is "0/0/0 E0". The filtered query is enumerated once per Sum.
                var curPlatforms = anaDay.PlatForms.Where(pl => platforms.Contains(pl.Platform));

                return string.Format("{0}/{1}/{2} E{3}", curPlatforms.Sum(an => an.NewGuidUsers), curPlatforms.Sum(an => an.NewVerUsers), curPlatforms.Sum(an => an.TotalUsers), curPlatforms.Sum(an => an.Errors));
            }
            return "";
        }

    }
}
