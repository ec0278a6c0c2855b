namespace NorviLio.Helpers
{
    /// <summary>
    /// Called with the country code of the node the user picked.
    /// </summary>
    public delegate void OnCountryNodeChangeDelegate(string countryCode);
}
