namespace NorviLio.ViewModel
{
    /// <summary>
    /// Why the frozen-membership page falls back from the embedded view.
    /// </summary>
    public enum FreezeFallbackReason
    {
        UnsupportedOs,
        RuntimeUnavailable,
        WebViewInitFailed,
        ApiFailed,
        InvalidRedirectUrl,
        NavigationFailed,
    }
}
