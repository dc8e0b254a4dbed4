/*
 * Thirteen record kinds numbered 0 to 12 from Record; an unset value reads as Record.
 */
namespace SeasonContracts
{
    public enum RecordType
    {
        Record,
        ClientStatus,
        GameUser,
        GamerRank,
        Chat,
        ErrorLog,
        UnknownTexts,
        WebRecord,
        PayOrder,
        PaidPhone,
        Gamer,
        GamerPlay,
        AnalyzeDay
    }
}
