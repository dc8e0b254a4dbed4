namespace SanguoSeason
{
    /// <summary>
    /// How the build sells its packs and silver. Normal needs no store: silver is kept by the
    /// server and packs are asked of the platform's store.
    /// </summary>
    public enum PayMode
    {
        Normal,
        Pay,
        Default,
        Silver,
        StoreSilver,
        InApp,
        GooglePay,
        Common,
        Tencent,
        Domestic
    }

    public static class SeasonPayMode
    {
        public const PayMode InApp = PayMode.InApp;
    }

    public static class SeasonPayModeType
    {
        public const PayMode Domestic = PayMode.Domestic;
    }

    public static class PayModeEnum
    {
        public const PayMode Tencent = PayMode.Tencent;
    }
}
