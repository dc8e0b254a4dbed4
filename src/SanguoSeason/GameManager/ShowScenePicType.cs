/*
 * Names the scene pictures a pop-up can show; callers pass a member's name as a string, as GameAI
 * does with ShowScenePicType.QianLiChuanShu.ToString(), so each member name has to match its
 * picture's name.
 */
namespace SanguoSeason.GameManager
{
    /// <summary>
    /// The scene picture behind a popup; a pop-up shows the picture named by the member.
    /// </summary>
    public enum ShowScenePicType
    {
        /// <summary>
        /// GameAI passes names rather than numeric values, so where a member sits in this list does
        /// not change the picture shown for it.
        /// </summary>
        BaiQiJieYing,
        BingLinChengXia,
        ChengMenDuiZhan,
        CiDongZhuo,
        DengGaoWangYuan,
        ErJiangBingTui,
        ErJiangBingXing,
        ErTongFangNiu,
        GuanGongChuZheng,
        HuShanChunXiao,
        HuangJinQiYi,
        HuoShaoChiBi,
        JiangShanRuHua,
        JiuJiaChangQu,
        KongMingJiFeng,
        MingShiLunShi,
        PoRuChengMen,
        QianLiChuanShu,
        QinMengDa,
        QunShiYiLun,
        ShanYeXingJun,
        ShouJiangLaiBao,
        SouthestSea,
        Speech,
        WenChengYongTan,
        WuJiangQingLing,
        WuJiangZhaoXiang,
        XianHeXianShi,
        XianRenDuiYi,
        XinYueWanWan,
        YeJianShiBian,
        YingGeYanWu,
        YingXiongChengWang,
        YingZhanDiJun,
        YuXuShu,
        ZiLongLuoCao
    }
}
