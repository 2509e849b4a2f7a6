namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The configuration entry of a Propsim.
    /// </summary>
    public class Propsim : Instrument
    {
    }
}
