namespace NorviLio.Service
{
    /// <summary>
    /// The window an AppDialogInfo is shown in.
    /// </summary>
    public enum AppDialogType
    {
        Standard = 0,
        Normal,
        ApiStyle,
        VersionUpgrade,
    }
}
