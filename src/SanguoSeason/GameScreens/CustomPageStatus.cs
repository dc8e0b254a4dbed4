/*
 * Nine values numbered 0 to 8 in the order shown; SelectNewEmpire is the default.
 */
namespace SanguoSeason.GameScreens
{
    public enum CustomPageStatus
    {
        SelectNewEmpire,
        SelectFlag,
        EditCountryCities,
        SelectCapital,
        SelectCustomCity,
        EditCityBasic,
        EditCityGenerals,
        SelectCityGenerals,
        SelectCitySatrap
    }
}
