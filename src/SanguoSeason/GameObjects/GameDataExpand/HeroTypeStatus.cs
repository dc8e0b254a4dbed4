namespace SanguoSeason.GameObjects.GameDataExpand
{
    /// <summary>
    /// The stage of the hero campaign. The code compares stages by order (and the fourth,
    /// GongzhuanHero, as 3), so members must keep this order.
    /// </summary>
    public enum HeroTypeStatus
    {
        None,
        LowRoad,
        Unemployment,
        GongzhuanHero,
        GongFaDongZhuo,
        Qunxiong,
        ZhuLuZhongYuan,
        YuanJunGuanDu,
        CaoCaoVSYuanShaoWin,
        CaoCaoWin,
        ZhouYuWin,
        Shugui,
        KongNiZhenTian,
        JiangShanYiTong
    }
}
