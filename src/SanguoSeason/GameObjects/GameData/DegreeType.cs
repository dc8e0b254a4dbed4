namespace SanguoSeason.GameObjects.GameData
{
    /// <summary>
    /// Ranks from the highest, in the order of GameData.DegreeList, whose Name is one of these:
    /// the ruler, six civil ranks, fifteen military ranks and last the plain General. Lower values
    /// rank higher, so sorting by rank puts the ruler first.
    /// </summary>
    public enum DegreeType
    {
        Emperor,
        SiTu,
        SiKong,
        ShangShuLing,
        ShiZhong,
        TaiChang,
        TingWei,
        DaJiangJun,
        PiaoQiJiangJun,
        CheQiJiangJun,
        WeiJiangJun,
        QianJiangJun,
        HouJiangJun,
        ZuoJiangJun,
        YouJiangJun,
        ZhengDongJiangJun,
        ZhengXiJiangJun,
        ZhengNanJiangJun,
        ZhengBeiJiangJun,
        ZhenJunJiangJun,
        PianJiangJun,
        PiJiangJun,
        General
    }
}
