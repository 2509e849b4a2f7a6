// Stand-in for the RF head device, which is not rebuilt here: it keeps what is set on it and
// answers from that and from its arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;

namespace Devices
{
    /// <summary>
    /// A head that converts signals with a local oscillator at <c>loFrequency</c>.
    /// </summary>
    public class HeadComponent : DeviceComponent, IHeadComponent
    {
        private readonly double loFrequency;

        public HeadComponent(Head head, double loFrequency, double gain) : base(head, gain)
        {
            this.loFrequency = loFrequency;
        }

        public double IfPeakTarget { get; private set; }

        /// <summary>Whether temperature compensation is on, by connector.</summary>
        public Dictionary<ConnectorId, bool> TemperatureCompensation { get; } = new Dictionary<ConnectorId, bool>();

        public override bool IsSpectrumInverted(Connector connector, Direction direction, double frequency) => loFrequency > frequency;

        public override double GetInputFrequency(Connector connector, Direction direction, double frequency) => Math.Abs(frequency - loFrequency);

        /// <summary>The average input power that puts the IF peak at its target.</summary>
        public double GetTargetPowerDetectorCal(Connector connector, Direction direction, double frequency, double papr) => IfPeakTarget + papr - Gain;

        public double GetDetectorTargetLevel(Connector connector, Direction direction, double frequency) => DetectorVolts(IfPeakTarget);

        /// <summary>The detector sees the configured power at the connector before the head's gain.</summary>
        public double MeasureDetectorLevel(Connector connector, Direction direction) => DetectorVolts(Configuration.Power + Gain);

        /// <summary>The gain at each point of the band, by the point's frequency in MHz.</summary>
        public Dictionary<int, double> GetSpectralFlatness(Connector connector, Direction direction, double frequency, double bandwidth, double frequencyStep) =>
            Enumerable.Range(0, (int)(bandwidth / frequencyStep) + 1).ToDictionary(i => (int)((frequency - bandwidth / 2 + i * frequencyStep) / 1e6), i => Gain);

        /// <summary>The widest signal whose IF stays above 0 Hz.</summary>
        public double GetBandwidth(Connector connector, double centralFrequency) => 2 * GetInputFrequency(connector, Direction.Downlink, centralFrequency);

        public void SetTemperatureCompensationState(Connector connector, bool state) => TemperatureCompensation[connector.Id] = state;

        public void SetIfPeakTarget(Connector connector, double ifPeakTarget) => IfPeakTarget = ifPeakTarget;
    }
}
