// Stand-in for the CIU device, which is not rebuilt here: it keeps what is set on it and answers
// from that and from its arguments.
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;

namespace Devices
{
    /// <summary>
    /// A CIU that passes signals at their frequency.
    /// </summary>
    public class CiuComponent : DeviceComponent, ICiuComponent
    {
        public CiuComponent(Ciu ciu, double gain) : base(ciu, gain)
        {
        }

        /// <summary>The input power that gives the configured power at the connector.</summary>
        public double GetTargetPowerDetectorCal(Connector connector, Direction direction, double frequency) => Configuration.Power + Gain;

        public double GetDetectorTargetLevel(Connector connector, Direction direction, double frequency) => DetectorVolts(Configuration.Power);

        /// <summary>Nothing is measured away from the configured frequency.</summary>
        public double MeasureInputLevel(Connector connector, double frequency) => frequency == Configuration.Frequency ? DetectorVolts(Configuration.Power + Gain) : 0;
    }
}
