namespace NorviLio.Enums
{
    /// <summary>
    /// The VPN operations VpnOperationDeduplicator keeps apart.
    /// </summary>
    public enum VpnOperationType
    {
        Connect,
        Disconnect,
    }
}
