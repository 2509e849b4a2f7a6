namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// Identifies a connector; callers cast the connector number to it.
    /// </summary>
    public enum ConnectorId : uint
    {
    }
}
