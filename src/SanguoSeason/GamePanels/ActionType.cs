/*
 * Names the animations of a battle general: twenty actions, each as a Left and a Right member,
 * running from StandLeft at 0 to SpiritTrustRight at 39.
 */
namespace SanguoSeason.GamePanels
{
    /// <summary>
    /// A general's value indexes the animations that GeneralCharacter builds from its actions
    /// list, so the members follow that list.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Each Left member has an even value and its Right member the next odd one, so the side is
        /// the value's lowest bit: Attach2Left is 8 and Attach2Right is 9.
        /// </summary>
        StandLeft,
        StandRight,
        PrepareLeft,
        PrepareRight,
        GoAheadLeft,
        GoAheadRight,
        Attach1Left,
        Attach1Right,
        Attach2Left,
        Attach2Right,
        Attach3Left,
        Attach3Right,
        DefenceLeft,
        DefenceRight,
        FillMagicLeft,
        FillMagicRight,
        StrikeBeatLeft,
        StrikeBeatRight,
        ConversationLeft,
        ConversationRight,
        StickLeft,
        StickRight,
        Stick2Left,
        Stick2Right,
        LightningLeft,
        LightningRight,
        /// <summary>
        /// The seven Spirit pairs close the list, from 26 to 39.
        /// </summary>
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
        SpiritTrustRight
    }
}
