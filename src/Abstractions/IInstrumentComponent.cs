using System;
using System.Collections.Generic;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// An instrument of the system, on a path between the RF port and an external connector.
    /// </summary>
    public interface IInstrumentComponent : IDisposable
    {
        /// <summary>Whether the instrument is open.</summary>
        bool IsConnected { get; }

        /// <summary>Raised when the state of the instrument changes.</summary>
        event InstrumentStateChangedEventHandler StateChanged;

        /// <summary>The connectors of the instrument.</summary>
        IReadOnlyCollection<Connector> Connectors { get; }

        /// <summary>Whether the instrument inverts the spectrum of a signal at <paramref name="frequency"/> on its output connector.</summary>
        bool IsSpectrumInverted(Connector connector, Direction direction, double frequency);

        /// <summary>Configures the instrument for a signal of <paramref name="frequency"/> and <paramref name="power"/> on its output connector.</summary>
        void Configure(Connector connector, Direction direction, double frequency, double power, double papr);

        /// <summary>Configures the instrument as above, for a head port and a connector path.</summary>
        void Configure(Connector connector, Direction direction, double frequency, double power, double papr, int headPort, string connectorPath);

        /// <summary>The input frequency that gives <paramref name="frequency"/> on the output connector.</summary>
        double GetInputFrequency(Connector connector, Direction direction, double frequency);

        /// <summary>The gain of the instrument for a signal on its output connector.</summary>
        double GetGains(Connector connector, Direction direction, double frequency, double power);

        void PowerOn();

        void PowerOff();

        void Open();

        void Close();
    }
}
