namespace NorviLio.Helpers
{
    /// <summary>
    /// The HTTP method of an API call.
    /// </summary>
    public enum APIMethod
    {
        GET,
        POST,
        DELETE,
    }
}
