namespace NorviLio.Enums
{
    /// <summary>
    /// The account's plan. Expired is the default, so a level never set gets no paid features.
    /// </summary>
    public enum UserLevelType
    {
        Expired = 0,
        Standard,
        Platinum,
        FREE,
        Premium,
    }
}
