namespace SeasonContracts.Service
{
    /// <summary>
    /// 数据文件的操作，与 DataFileLite.Action 比较
    /// </summary>
    public static class DataAction
    {
        public const string Del = "Del";
    }
}
