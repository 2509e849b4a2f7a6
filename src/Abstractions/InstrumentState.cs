namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// The state of an instrument, as <see cref="InstrumentStateChangedEventArgs"/> reports it.
    /// </summary>
    public enum InstrumentState
    {
    }
}
