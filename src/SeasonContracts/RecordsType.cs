/*
 * Eleven kinds numbered 0 to 10, from GameUser up to Market.
 */
namespace SeasonContracts
{
	public enum RecordsType
	{
		GameUser,
		SystemRecord,
		RecentGamerRanks,
		RecentChats,
		PayOrder,
		PaidPhones,
		AnalyzeTotal,
		AnalyzeError,
		RecentLogs,
		Summary,
        Market
	}
}
