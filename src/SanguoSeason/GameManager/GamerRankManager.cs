/*
 * Holds a plain view record and computes the score as the number of months from the session's
 * start date to the current season date.
 */
namespace SanguoSeason.GameManager
{
    public class MoveAspect : IGoodView
	{
		public string Name { get; set; }
		public string ViewName { get; set; }
		public string DescriptionView { get ; set ; }
		public string Comment { get; set; }
		public float UseTime { get; set; }
	}

	public static class GamerRankManager
	{
        /// <summary>
        /// 计算当前所达到的分数
        /// </summary>
        /// <returns></returns>
        public static int ComputeCurrentScore()
        {
            // 开始年月
            int StartYearMonth = Session.StartYear * 12 + Session.StartMonth;

            // Dates become month counts: a start of 2020-03 gives 24243, a season date of 2021-01
            // gives 24253, so the score is 10, and it turns negative if the season date comes
            // before the start.
            int CurrentScore = Session.Singleton.GameDataExpand.SeasonDate.Year * 12 + Session.Singleton.GameDataExpand.SeasonDate.Month - StartYearMonth;
            return CurrentScore;
        }
    }
}
