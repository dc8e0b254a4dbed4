namespace SanguoSeason.GamePanels.ControlPanels
{
    /// <summary>
    /// What the city menu or a city content panel shows. A content panel parses its command buttons' IDs into it.
    /// </summary>
    public enum CityViewType
    {
        All,
        Human,
        Army,
        Strategy,
        Travel,
        CityView,
        Chat,
        BackToStreet,
        ViewInfo,
        ViewGeneral,
        Employee,
        GoBack,
        Distribute,
        BuyWeapon,
        SoldWeapon,
        BuyTreasure,
        SoldTreasure,
        StoryCard,
        ViewBridge,
        GoBoat,
        College,
        Palace,
        Hotel,
        Inn,
        Camp,
        BlacksmithShop,
        TreasureShop,
        CityGate,
        Boatyard,
        Garden,
        Temple,
        Taoist,
        Appointment
    }
}
