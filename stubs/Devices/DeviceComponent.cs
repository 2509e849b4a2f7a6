// Stand-in for what the head and CIU devices share, which are not rebuilt here: it keeps what is
// set on it and answers from that and from its arguments.
using System;
using System.Collections.Generic;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;

namespace Devices
{
    /// <summary>
    /// A device with a flat gain, on the connectors of its configuration entry.
    /// </summary>
    public abstract class DeviceComponent : IInstrumentComponent
    {
        protected DeviceComponent(Instrument instrument, double gain)
        {
            Connectors = instrument.Connectors.AsReadOnly();
            Gain = gain;
        }

        public double Gain { get; }

        public bool IsConnected { get; private set; }

        public bool IsPoweredOn { get; private set; }

        /// <summary>The frequency, power and PAPR of the last configuration.</summary>
        public (double Frequency, double Power, double Papr) Configuration { get; private set; }

        /// <summary>Whether the internal loopback path is set, by connector.</summary>
        public Dictionary<ConnectorId, bool> Loopback { get; } = new Dictionary<ConnectorId, bool>();

        /// <summary>The stand-in changes state only when told to, so it raises no event.</summary>
        public event InstrumentStateChangedEventHandler StateChanged { add { } remove { } }

        public IReadOnlyCollection<Connector> Connectors { get; }

        public virtual bool IsSpectrumInverted(Connector connector, Direction direction, double frequency) => false;

        public void Configure(Connector connector, Direction direction, double frequency, double power, double papr) => Configuration = (frequency, power, papr);

        public void Configure(Connector connector, Direction direction, double frequency, double power, double papr, int headPort, string connectorPath) => Configure(connector, direction, frequency, power, papr);

        public virtual double GetInputFrequency(Connector connector, Direction direction, double frequency) => frequency;

        public double GetGains(Connector connector, Direction direction, double frequency, double power) => Gain;

        public void SetLoopbackInternalPath(Connector connector, bool status) => Loopback[connector.Id] = status;

        /// <summary>Through the device and back while the loopback is set; no path otherwise.</summary>
        public double GetInternalLoopbackPathGain(Connector connector, double frequency) => Loopback.GetValueOrDefault(connector.Id) ? 2 * Gain : double.NegativeInfinity;

        public void PowerOn() => IsPoweredOn = true;

        public void PowerOff() => IsPoweredOn = false;

        public void Open() => IsConnected = true;

        public void Close() => IsConnected = false;

        public void Dispose() => Close();

        /// <summary>The voltage of a detector that reads 1 V at 0 dBm.</summary>
        protected static double DetectorVolts(double power) => Math.Pow(10, power / 20);
    }
}
