namespace NorviLio.Service
{
    /// <summary>
    /// Called once a queued dialog has been shown and closed.
    /// </summary>
    public delegate void AppDialogInfoDoneCallback();
}
