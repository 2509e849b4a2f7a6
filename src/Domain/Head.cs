namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The configuration entry of a Head.
    /// </summary>
    public class Head : Instrument
    {
    }
}
