namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The kind of a connector, which decides the device an external connector's calls go to.
    /// </summary>
    public enum ConnectorType
    {
        External,
        Internal,
        Ciu
    }
}
