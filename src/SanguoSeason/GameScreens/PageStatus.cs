namespace SanguoSeason.GameScreens
{
    enum PageStatus
    {
        /// <summary>
        /// SelectCustomGen is zero, so an unset field of this type starts there.
        /// </summary>
        SelectCustomGen,
        SelectSystemGen,
        EditCustomGen,
        // The screen's other names for its first page, the custom generals' list.
        MainPage = SelectCustomGen,
        Active = SelectCustomGen,
        Normal = SelectCustomGen,
        Summary = SelectCustomGen
    }
}
