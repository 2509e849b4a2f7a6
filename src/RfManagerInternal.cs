/*
 * Works out how each RF path for one signal direction must be set up so that signals arrive at an
 * external connector with the requested frequency and power. A path comes from Configuration, and
 * GetComponents maps its connectors to their owning entries in Components. Every walk then visits
 * those components from the far end of the path back toward the source, and hands each one the
 * connector it outputs on. SetConfiguration configures each component on the way, sums component
 * gains and correction or cable gains, and stores the total per connector for GetPathGain to read
 * back. Configuration, InternalCompensation, InternalAlignment and Components are dereferenced
 * directly, so they must be assigned before any path method is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.InstrumentServices.RFManager
{
    public class RfManagerInternal
    {
        /// <summary>
        /// The signal direction used for every path lookup, component call and log message in this
        /// instance.
        /// </summary>
        private readonly Direction direction;
        /// <summary>
        /// Derived from direction and used only when looking up internal compensation profile data
        /// in GetCorrectionSet.
        /// </summary>
        private readonly PortDirection portDirection;
        /// <summary>
        /// Total gain per connector, written by SetConfiguration through SetPathGain and read by
        /// GetPathGain; each new configuration of a connector overwrites its entry.
        /// </summary>
        private readonly Dictionary<ConnectorId, double> _pathGainDic;

        /// <summary>
        /// Static, so every instance writes to the same trace source whatever its direction.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("RfManager");

        /// <summary>
        /// Constructor of <see cref="RfManagerInternal"/>.
        /// </summary>
        public RfManagerInternal(Direction direction)
        {
            this.direction = direction;
            // Downlink maps to pdOutput, Uplink maps to pdInput, and any other direction value
            // maps to pdBoth.
            portDirection = direction == Direction.Downlink ? PortDirection.pdOutput :
                            direction == Direction.Uplink ? PortDirection.pdInput : PortDirection.pdBoth;
            _pathGainDic = new Dictionary<ConnectorId, double>();
        }

        /// <summary>Gets the system configuration.</summary>
        /// <value>The system configuration.</value>
        public ISystemConfiguration Configuration { get; set; }

        /// <summary>Gets the internal compensation.</summary>
        /// <value>The internal compensation.</value>
        public IInternalCompensation InternalCompensation { get; set; }

        /// <summary>Gets the internal alignment.</summary>
        /// <value>The internal alignment.</value>
        public InternalAlignment InternalAlignment { get; set; }

        /// <summary>Gets or sets the components.</summary>
        /// <value>The components.</value>
        public IList<IInstrumentComponent> Components { get; set; }

        /// <summary>Returns the path gain for the given connector</summary>
        public double GetPathGain(ConnectorId connector)
        {
            double gain;
            // TryGetValue leaves gain at 0 on a miss, so an unconfigured connector yields 0 dB
            // with a warning instead of an exception.
            if (!_pathGainDic.TryGetValue(connector, out gain))
            {
                Logger.Warning($"{connector} has not configured {direction} path gain. Default value (0 dB) returned");
            }
            return gain;
        }

        /// <summary>
        /// Get the signal source frequency for a connector and frequency. 
        /// </summary>
        /// <param name="connector">Connector id of the RF path.</param>
        /// <param name="frequency">Signal frequency.</param>
        /// <returns>The signal source frequency.</returns>
        public double GetSourceFrequency(ConnectorId connector, double frequency)
        {
            // Maps a frequency at the path's far end back to the frequency the source must
            // produce, by asking each component in turn for its input frequency.
            ConnectorPath path = Configuration.GetPath(connector, direction);
            
            List<Connector> connectors = path.Connectors.ToList();

            // The walk starts at the path's last connector, which belongs to the first component
            // visited.
            Connector last = path.Connectors.Last();
            foreach (var component in GetComponents(path).Reverse())
            {
                frequency = component.GetInputFrequency(last, direction, frequency);
                // Removing the visited component's connectors leaves the nearest source-side
                // connector at the tail, and the next component is asked about that one. For
                // example, with connectors c0 to c3, c3 owned by B and c1 and c2 owned by A, B is
                // asked at c3 and A is asked at c2.
                connectors.RemoveAll(c => component.Connectors.Contains(c));
                last = connectors.Last();
            }
            return frequency;
        }

        /// <summary>
        /// Determines whether the spectrum is inverted for the given connector.
        /// </summary>
        /// <param name="connector">Connector Id to check.</param>
        /// <param name="frequency">Frequency to check.</param>
        /// <returns><c>true</c> if the spectrum is inverted; otherwise <c>false</c>.</returns>
        public bool IsSpectrumInverter(ConnectorId connector, double frequency)
        {
            ConnectorPath path = Configuration.GetPath(connector, direction);

            List<Connector> connectors = path.Connectors.ToList();

            Connector last = path.Connectors.Last();
            bool result = false;
            // Like the frequency walk, this loop runs from the far end back toward the source, so
            // each component is asked with its own output connector.
            foreach (var component in GetComponents(path).Reverse())
            {
                // XOR lets an even number of inverting components cancel out: two inversions give
                // false, and one gives true.
                result ^= component.IsSpectrumInverted(last, direction, frequency);
                connectors.RemoveAll(c => component.Connectors.Contains(c));
                last = connectors.Last();
            }
            return result;
        }

        /// <summary>
        /// Sets the configuration for the specified connector using a list of signals. 
        /// </summary>
        /// <param name="connector">The connector identifier.</param>
        /// <param name="centralFrequency">The central frequency.</param>
        /// <param name="signals">The signals.</param>
        public void SetConfiguration(ConnectorId connector, double centralFrequency, IEnumerable<Signal> signals)
        {
            // The path is looked up by the requested id, but the connector that gets configured is
            // the external one returned by GetExternalConnector.
            ConnectorPath path = Configuration.GetPath(connector, direction);
            Connector targetConnector = Configuration.GetExternalConnector(connector, path);

            // The chain is configured once for all the signals, using the combined average of
            // their final powers and a PAPR chosen by signal type.
            double power = MathUtils.PowerAverage(signals.Select(s => s.FinalPower));
            double sourceCenterFrequency =
                SetConfiguration(targetConnector, centralFrequency, power, GetPeakAveragePowerRatio(signals),
                    out double gains);

            // Inversion is evaluated only at the central frequency and then applied to every
            // signal below.
            bool spectrumInverted = IsSpectrumInverter(targetConnector.Id, centralFrequency);
            targetConnector.SpectrumInversion = spectrumInverted;
            Logger.Info($"Spectrum inverted? {spectrumInverted} for Connector {targetConnector.Id}");

            foreach (Signal signal in signals)
            {
                // Each signal keeps its offset from the centre, mirrored if the path inverts. With
                // a source centre of 1000 MHz, a centre of 2000 MHz and a target of 2001 MHz, the
                // source frequency is 1001 MHz, or 999 MHz if inverted.
                signal.SourceFrequency = spectrumInverted
                    ? sourceCenterFrequency - (signal.TargetFrequency - centralFrequency)
                    : sourceCenterFrequency + (signal.TargetFrequency - centralFrequency);
                // Downlink signals get the path gain added, and other directions get it
                // subtracted. For a final power of -30 dBm and gains of 10 dB, that gives -20 dBm
                // downlink or -40 dBm otherwise.
                signal.SourcePower = signal.Direction == Direction.Downlink ? signal.FinalPower + gains : signal.FinalPower - gains;
                Logger.Debug($"{signal} configuration: " +
                             $"{nameof(signal.SourcePower)} = {signal.SourcePower} dBm, " +
                             $"{nameof(signal.FinalPower)} = {signal.FinalPower} dBm, " +
                             $"{nameof(signal.SourceFrequency)} = {signal.SourceFrequency/1e6} MHz, " +
                             $"Final Frequency = {(signal.TargetFrequency + signal.FrequencyOffset) / 1e6} MHz, ");
            }
        }

        /// <summary>
        /// Sets the configuration of incoming signals at the specified connector.
        /// </summary>
        /// <param name="connector">Input connector.</param>
        /// <param name="frequency">Signal frequency.</param>
        /// <param name="power">Signal power.</param>
        /// <param name="gains">The gain of the instruments after the connector.</param>
        /// <returns>The resultant signal source frequency.</returns>
        public double SetConfiguration(Connector connector, double frequency, double power, double papr, 
            int headPort, string connectorPath, out double gains)
        {
            // Kept because connector is reassigned during the walk; the alignment check and the
            // stored path gain both use this original id.
            Connector inputConnector = connector;
            ConnectorPath path = Configuration.GetPath(connector.Id, direction);
            
            // A working copy that shrinks as components are visited, so that its last entry tracks
            // the output connector of the current component.
            List<Connector> connectors = path.Connectors.ToList();

            double inputFrequency = frequency;
            // If the path has no components, gains stays 0 and the original frequency is returned.
            gains = 0;
            foreach (IInstrumentComponent component in GetComponents(path).Reverse())
            {
                // Each component is asked about the frequency at its own output. The answer
                // becomes the output frequency for the next component toward the source.
                inputFrequency = component.GetInputFrequency(connector, direction, frequency);
                Logger.Info($"[{connector.Id}] input frequency = {inputFrequency} Hz");

                Logger.Info($"Configuring [{connector.Id}]:[{direction}], Frequency = {frequency}, Power = {power} dBm");
                // Differs from the other overload only in passing headPort and connectorPath to
                // Configure.
                component.Configure(connector, direction, frequency, power, papr, headPort, connectorPath);

                // While internal alignment is reported for the original connector, component gains
                // are left out and only correction or cable gains are summed.
                if (!InternalAlignment.GetStatus(inputConnector.Id))
                {
                    double gain = component.GetGains(connector, direction, frequency, power);
                    Logger.Info($"[{connector.Id}] gains = {gain} dBm");

                    gains += gain;
                    // The running power is what the next component is configured with. Downlink
                    // adds the gain and other directions subtract it, so -10 dBm with a 5 dB gain
                    // becomes -5 dBm downlink or -15 dBm uplink.
                    power = direction == Direction.Downlink ? power + gain : power - gain;
                }

                // Correction set or cable gain at the current connector and its output frequency;
                // a zero result would change nothing, so it is skipped.
                double correctionSetGain = GetCorrectionSet(connector.Id, frequency);
                if (correctionSetGain != 0)
                {
                    Logger.Info($"[{connector.Id}] cables (internal) gains = {correctionSetGain} dBm");
                    gains += correctionSetGain;
                    power = direction == Direction.Downlink
                        ? power + correctionSetGain
                        : power - correctionSetGain;
                }

                // The frequency moves to this component's input only after the gain lookups,
                // because those lookups use the output frequency.
                frequency = inputFrequency;
                connectors.RemoveAll(c => component.Connectors.Contains(c));
                connector = connectors.Last();
            }

            Logger.Info($"Total path gains = {gains} dBm");
            // Stored under the original connector id for GetPathGain, replacing any earlier total.
            SetPathGain(inputConnector.Id, gains);

            // The input frequency of the component nearest the source, which is the frequency the
            // source has to generate.
            return inputFrequency;
        }

        /// <summary>
        /// Sets the configuration of incoming signals at the specified connector.
        /// </summary>
        /// <param name="connector">Input connector.</param>
        /// <param name="frequency">Signal frequency.</param>
        /// <param name="power">Signal power.</param>
        /// <returns>The resultant signal source frequency.</returns>
        public double SetConfiguration(Connector connector, double frequency, double power, double papr, out double gains)
        {
            // Follows the same walk as the overload above, except that Configure receives no head
            // port or connector path.
            Connector inputConnector = connector;
            ConnectorPath path = Configuration.GetPath(connector.Id, direction);

            List<Connector> connectors = path.Connectors.ToList();

            double inputFrequency = frequency;
            gains = 0;
            foreach (IInstrumentComponent component in GetComponents(path).Reverse())
            {
                inputFrequency = component.GetInputFrequency(connector, direction, frequency);
                Logger.Info($"[{connector.Id}] input frequency = {inputFrequency} Hz");

                Logger.Info($"Configuring [{connector.Id}]:[{direction}], Frequency = {frequency}, Power = {power} dBm");
                component.Configure(connector, direction, frequency, power, papr);

                if (!InternalAlignment.GetStatus(inputConnector.Id))
                {
                    double gain = component.GetGains(connector, direction, frequency, power);
                    Logger.Info($"[{connector.Id}] gains = {gain} dBm");

                    gains += gain;
                    power = direction == Direction.Downlink ? power + gain : power - gain;
                }

                double correctionSetGain = GetCorrectionSet(connector.Id, frequency);
                if (correctionSetGain != 0)
                {
                    Logger.Info($"[{connector.Id}] cables (internal) gains = {correctionSetGain} dBm");
                    gains += correctionSetGain;
                    power = direction == Direction.Downlink ? power + correctionSetGain : power - correctionSetGain;
                }
                frequency = inputFrequency;
                connectors.RemoveAll(c => component.Connectors.Contains(c));
                connector = connectors.Last();
            }

            Logger.Info($"Total path gains = {gains} dBm");
            SetPathGain(inputConnector.Id, gains);

            return inputFrequency;
        }

        /// <summary>Gets the path gain. Gain applied by all connected cables.</summary>
        /// <param name="connector">The connector.</param>
        /// <param name="frequency">The frequency.</param>
        /// <returns></returns>
        protected double GetCablesGain(ConnectorId connector, double frequency)
        {
            // Cable gain is taken from the path only when at least one cable has a calibration
            // file; otherwise 0 dB is assumed.
            ConnectorPath path = Configuration.GetPath(connector, direction);
            double gain = 0;
            if (path.Cables.Any(p => !string.IsNullOrEmpty(p.CalibrationFile)))
            {
                Logger.Debug($"Processing {direction} cables. There are {path.Cables.Count} cables for connector {connector}");
                gain = path.GetCablesGain(frequency);
                Logger.Debug($"Total cable gain = {gain} for Connector = {connector}");
            }
            else
            {
                Logger.Warning("Cable calibration not found, assuming 0.0 dB");
            }

            return gain;
        }

        /// <summary>Sets the path gain.</summary>
        /// <param name="connector">The connector.</param>
        /// <param name="gain">The gain.</param>
        protected void SetPathGain(ConnectorId connector, double gain)
        {
            // Adds the entry or replaces it, so the most recent total wins.
            if (!_pathGainDic.ContainsKey(connector))
            {
                _pathGainDic.Add(connector, gain);
                return;
            }
            _pathGainDic[connector] = gain;
        }

        /// <summary>Gets the Correction Set gains.</summary>
        /// <param name="connector">The connector Id.</param>
        /// <param name="frequency">The frequency.</param>
        /// <returns>The Correction Set gain.</returns>
        protected double GetCorrectionSet(ConnectorId connector, double frequency)
        {
            // Uses the active internal correction set when one exists, and otherwise falls back to
            // calibrated cable gain.
            double gain = 0;
            if (IsCorrectionSetActive(connector))
            {

                try
                {
                    // Interpolates the profile's correction data at the given frequency, looking
                    // up the profile by the connector id cast to uint.
                    gain = InternalCompensation.GetProfileData((uint) connector, portDirection).PathCorrectionData
                        .InterpolateGain(frequency, true);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // When the frequency is outside the profile's range, this retries at the
                    // source frequency that GetSourceFrequency derives for the same connector.
                    // This catch precedes the ArgumentException one because
                    // ArgumentOutOfRangeException derives from it.
                    double sourceFrequency = GetSourceFrequency(connector, frequency);
                    Logger.Warning($"Gain for {frequency} Hz cannot be interpolated. Trying with SourceFrequency: {sourceFrequency} Hz");
                    gain = InternalCompensation.GetProfileData((uint)connector, portDirection).PathCorrectionData
                        .InterpolateGain(sourceFrequency, true);
                }
                catch (ArgumentException ex)
                {
                    // Any other argument error leaves gain at 0.
                    Logger.Warning("Error getting profile data " + ex.Message + ". Gain will be set to 0.0");
                }

            }
            else
            {
                gain = GetCablesGain(connector, frequency);
            }
            return gain;
        }

        private bool IsCorrectionSetActive(ConnectorId connector)
        {
            bool active = false;
            // A port counts as corrected only when the compensation system reports true and at
            // least one correction set is active for it.
            if (InternalCompensation.GetSystemState())
            {
                List<CorrectionSet> correctionSetActive = InternalCompensation.PortActiveCSetsGet((uint) connector);
                if (correctionSetActive.Any())
                {
                    Logger.Debug(
                        $"{connector} has internal correction set(s) {string.Join(",", correctionSetActive)}");
                    active = true;
                }
                else
                {
                    Logger.Debug(
                        $"There is not any downlink internal correction set active for {connector}");
                }
            }
            return active;
        }

        private static double GetPeakAveragePowerRatio(IEnumerable<Signal> signals)
        {
            // Returns -3 when every signal's text contains cw in any letter case, and -15
            // otherwise; an empty sequence gives -3 because All is true for it.
            return signals.All(s => s.ToString().ToLower().Contains("cw")) ? -3 : -15;
        }

        private IEnumerable<IInstrumentComponent> GetComponents(ConnectorPath path)
        {
            // Skips the first connector and maps each remaining one to the first component that
            // owns it. Distinct folds a component that owns several connectors into one entry at
            // its first position, and First throws if a connector has no owner.
            var components = path.Connectors.Skip(1)
                .Select(connector =>
                    Components.First(component => component.Connectors.Contains(connector))).Distinct().ToList();

            Logger.Debug($"Components in path = {{ {string.Join(", ", components)} }}");
            return components;
        }
    }
}
