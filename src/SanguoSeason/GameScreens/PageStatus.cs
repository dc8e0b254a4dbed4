namespace SanguoSeason.GameScreens
{
    enum PageStatus
    {
        /// <summary>
        /// SelectCustomGen is zero, so an unset field of this type starts there.
        /// </summary>
        SelectCustomGen,
        SelectSystemGen,
        EditCustomGen
    }
}
