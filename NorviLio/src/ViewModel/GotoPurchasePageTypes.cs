namespace NorviLio.ViewModel
{
    /// <summary>
    /// Where a purchase page is opened from, each with a [Description] text. No caller names a
    /// member yet.
    /// </summary>
    public enum GotoPurchasePageTypes
    {
    }
}
