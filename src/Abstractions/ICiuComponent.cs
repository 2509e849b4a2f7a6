/*
 * Declares the calls made only on the CIU, on top of the shared instrument calls: detector
 * calibration targets and levels, the internal loopback, and measuring the input level of one of
 * its connectors.
 */
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// The CIU, which owns the connectors of type <see cref="ConnectorType.Ciu"/>.
    /// </summary>
    public interface ICiuComponent : IInstrumentComponent
    {
        /// <summary>
        /// Unlike the head version, this takes no PAPR.
        /// </summary>
        double GetTargetPowerDetectorCal(Connector connector, Direction direction, double frequency);

        double GetDetectorTargetLevel(Connector connector, Direction direction, double frequency);

        void SetLoopbackInternalPath(Connector connector, bool status);

        /// <summary>
        /// Takes a frequency but no direction, unlike the head's MeasureDetectorLevel.
        /// </summary>
        double MeasureInputLevel(Connector connector, double frequency);

        double GetInternalLoopbackPathGain(Connector connector, double frequency);
    }
}
