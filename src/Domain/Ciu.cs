namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The configuration entry of a Ciu.
    /// </summary>
    public class Ciu : Instrument
    {
    }
}
