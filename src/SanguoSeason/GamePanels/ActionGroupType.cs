namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// A skill's group is parsed from the skill name plus Left or Right. Right2Left and
    /// Left2Right are the common attack a general returns to, DefendAttach is StressDefence and
    /// UseSkillView is PerformSkill, under the names the battle screen uses.
    /// </summary>
    public enum ActionGroupType
    {
        CommonAttachLeft,
        CommonAttachRight,
        FullAttachLeft,
        FullAttachRight,
        StressDefenceLeft,
        StressDefenceRight,
        PerformSkillLeft,
        PerformSkillRight,
        ConversationLeft,
        ConversationRight,
        ChopLeft,
        ChopRight,
        StickLeft,
        StickRight,
        ReserveLeft,
        ReserveRight,
        FillMagicLeft,
        FillMagicRight,
        SpiritFaithLeft,
        SpiritFaithRight,
        SpiritPietyLeft,
        SpiritPietyRight,
        SpiritHumanityLeft,
        SpiritHumanityRight,
        SpiritJusticeLeft,
        SpiritJusticeRight,
        SpiritMannerLeft,
        SpiritMannerRight,
        SpiritWisdomLeft,
        SpiritWisdomRight,
        SpiritTrustLeft,
        SpiritTrustRight,
        PrepareLeft,
        PrepareRight,
        Right2Left = CommonAttachLeft,
        Left2Right = CommonAttachRight,
        DefendAttachLeft = StressDefenceLeft,
        DefendAttachRight = StressDefenceRight,
        UseSkillViewLeft = PerformSkillLeft,
        UseSkillViewRight = PerformSkillRight
    }
}
