/*
 * Twelve user actions numbered 0 to 11 from Info; an unset value reads as Info.
 */
namespace SeasonContracts
{
    public enum GameUserAction
    {
        Info,
        Register,
        Login,
        LoginAuto,
        Modify,
        BuyProduct,
        BuyBattle,
        ChangePass,
        ResetPass,
        ChangeAvatar,
        ConsumeCredit,
        PaidPhone
    }
}
