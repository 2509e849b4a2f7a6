namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// Handles <see cref="IInstrumentComponent.StateChanged"/>.
    /// </summary>
    public delegate void InstrumentStateChangedEventHandler(object sender, InstrumentStateChangedEventArgs args);
}
