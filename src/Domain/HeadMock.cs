namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The configuration entry of a declared head that is mocked.
    /// </summary>
    public class HeadMock : Instrument
    {
    }
}
