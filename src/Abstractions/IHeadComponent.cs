/*
 * Declares the calls made only on RF heads, on top of the shared instrument calls: detector
 * calibration, the internal loopback, spectral flatness, bandwidth, temperature compensation and
 * the IF peak target, each on one of the head's connectors.
 */
using System.Collections.Generic;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// The RF heads, which own the external connectors that are not on the CIU.
    /// </summary>
    public interface IHeadComponent : IInstrumentComponent
    {
        /// <summary>
        /// The PAPR lets an average input power be derived from the IF peak target.
        /// </summary>
        double GetTargetPowerDetectorCal(Connector connector, Direction direction, double frequency, double papr);

        double GetDetectorTargetLevel(Connector connector, Direction direction, double frequency);

        void SetLoopbackInternalPath(Connector connector, bool status);

        double MeasureDetectorLevel(Connector connector, Direction direction);

        double GetInternalLoopbackPathGain(Connector connector, double frequency);

        /// <summary>
        /// Keys are integers, so any sub-unit part of a point's frequency is lost.
        /// </summary>
        Dictionary<int, double> GetSpectralFlatness(Connector connector, Direction direction, double frequency, double bandwidth, double frequencyStep);

        double GetBandwidth(Connector connector, double centralFrequency);

        void SetTemperatureCompensationState(Connector connector, bool state);

        /// <summary>
        /// IPropsimComponent's documentation names the propsim as the one that sets this target.
        /// </summary>
        void SetIfPeakTarget(Connector connector, double ifPeakTarget);
    }
}
