using System;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// The new state of an instrument.
    /// </summary>
    public class InstrumentStateChangedEventArgs : EventArgs
    {
        public InstrumentStateChangedEventArgs(InstrumentState state)
        {
            State = state;
        }

        public InstrumentState State { get; }
    }
}
