namespace NorviLio.ViewModel
{
    /// <summary>
    /// The start-up steps, in the order the start window shows their progress.
    /// </summary>
    public enum StartWindowsLoadingStatus
    {
        Start,
        StartWindowLoaded,
        InitLoaclCacheData,
        InitLocalDatabase,
        CheckEnv,
        CheckAdaperV9,
        InitFalconSDK,
        UpdatInternalNodeList,
        RigisterDevice,
        GetDeviceInfo,
        Finished,
    }
}
