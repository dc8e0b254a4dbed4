/*
 * Settable record properties: two integer IDs, result and error strings, a nullable creation time,
 * a refresh time kept as text, and a UserIdentity.
 */
using System;

namespace SeasonContracts
{
    public interface iRecord
    {
        int SortID { get; set; }
        int RecordID { get; set; }
        string ResultStatus { get; set; }
        string ResultDetail { get; set; }
        string ErrorMsg { get; set; }
        DateTime? CreateTime { get; set; }
        string RefreshTime { get; set; }
        UserIdentity UserIdentity { get; set; }
    }
}
