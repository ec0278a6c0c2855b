namespace NorviLio.Service
{
    /// <summary>
    /// How this start relates to the last one, as InstallTypeService finds it.
    /// </summary>
    public enum InstallType
    {
        UnknownInstall,
        None,
        NewInstall,
        ReInstall,
        CopyInstall,
        Upgrade,
    }
}
