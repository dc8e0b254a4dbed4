namespace SeasonContracts.Service
{
    /// <summary>
    /// 市场数据的状态，与 GameDataExpandLite.Status 比较
    /// </summary>
    public static class DataStatus
    {
        public const string Open = "Open";
        public const string GetOne = "GetOne";
    }
}
