/*
 * Routes RF requests to two direction-specific internal managers and to the CIU, head and propsim
 * components. The constructor builds a downlink manager and an uplink manager. Both get the same
 * alignment tracker, compensation, configuration and component list. Per-direction queries go
 * through GetTarget. Connector-level queries resolve the external connector on the connector's
 * path and dispatch on its type: Ciu goes to the CIU component, and any other non-internal type
 * goes to the head component. Lifecycle calls walk the components forward to open or power on, and
 * in reverse to close, power off or dispose. Per-connector spectral flatness flags are also kept
 * here.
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
    /// <summary>
    /// A <see cref="IRfManager"/> implementation for managing instrument components, optimize parameters to achieve a target level.
    /// </summary>
    public class RfManager : IRfManager
    {
        /// <summary>
        /// Serves Direction.Downlink requests; GetTarget selects it.
        /// </summary>
        private readonly RfManagerInternal txManager;
        /// <summary>
        /// Serves Direction.Uplink requests; GetTarget selects it.
        /// </summary>
        private readonly RfManagerInternal rxManager;
        /// <summary>
        /// Assigned only when the configuration has a Ciu; otherwise it stays null.
        /// </summary>
        private readonly ICiuComponent ciu;
        /// <summary>
        /// Assigned only when the configuration has both a Ciu and a Head, so a Head alone leaves
        /// it null.
        /// </summary>
        private readonly IHeadComponent heads;
        /// <summary>
        /// Assigned only when the configuration has a Propsim.
        /// </summary>
        private readonly IPropsimComponent propsim;
        private readonly ISystemConfiguration configuration;
        /// <summary>
        /// One instance shared with both internal managers, so loopback status set here is seen in
        /// both directions.
        /// </summary>
        private readonly InternalAlignment internalAlignment;
        /// <summary>
        /// Per-connector spectral flatness flags; missing keys read as false.
        /// </summary>
        private Dictionary<ConnectorId, bool> _specFlatnessState;

        /// <summary>
        /// Initializes a new instance of <see cref="RfManager"/> class.
        /// </summary>
        /// <param name="configuration">The used configuration.</param>
        /// <param name="internalCompensation">The internal compensation manager to get file folder.</param>
        /// <param name="components">The used instrument components.</param>
        public RfManager(ISystemConfiguration configuration, IInternalCompensation internalCompensation, IInstrumentComponent[] components)
        {
            // Only internalCompensation and components are null-checked; configuration is used
            // directly below.
            if (internalCompensation == null)
            {
                throw new ArgumentNullException(nameof(internalCompensation));
            }
            this.configuration = configuration;
            // Copies the array into a new list. Both internal managers and the lifecycle loops
            // share that one list.
            Components = components?.ToList() ?? throw new ArgumentNullException(nameof(components));
            internalAlignment = new InternalAlignment();

            // Both managers get the same tracker, compensation, configuration and component list;
            // they differ only in direction.
            txManager = new RfManagerInternal(Direction.Downlink) { InternalAlignment = internalAlignment,InternalCompensation = internalCompensation, Configuration = configuration, Components = Components };
            rxManager = new RfManagerInternal(Direction.Uplink) { InternalAlignment = internalAlignment, InternalCompensation = internalCompensation, Configuration = configuration, Components = Components };

            if (configuration.Has<Propsim>())
            {
                // First() throws InvalidOperationException if the configuration declares a Propsim
                // but no IPropsimComponent was supplied; the same holds for the CIU and head
                // lookups below.
                propsim = Components.OfType<IPropsimComponent>().First();
            }

            if (configuration.Has<Ciu>())
            {
                ciu = Components.OfType<ICiuComponent>().First();
                if (configuration.Has<Head>())
                {
                    heads = Components.OfType<IHeadComponent>().First();
                }
            }
            _specFlatnessState = new Dictionary<ConnectorId, bool>();

            // Every External connector starts with spectral flatness on; other connectors stay
            // absent and read as false.
            foreach (var connectorConfiguration in this.configuration.GetConnectors())
            {
                if (connectorConfiguration.Type == ConnectorType.External)
                {
                    SetSpectralFlatnessState(connectorConfiguration.Id, true);
                }
            }

        }



        #region public members
        /// <inheritdoc />
        public IList<IInstrumentComponent> Components { get; }
        #endregion

        #region public methods
        /// <inheritdoc />
        public void Open()
        {
            // Each component is opened and then powered on before the next one starts, in list
            // order.
            foreach (var component in Components)
            {
                component.Open();
                component.PowerOn();
            }
        }

        /// <inheritdoc />
        public void Close()
        {
            // Reverse order, so the component opened last closes first.
            foreach (var component in Components.Reverse())
            {
                component.Close();
            }
        }

        /// <inheritdoc />
        public void PowerOn()
        {
            foreach (var component in Components)
            {
                component.PowerOn();
            }
        }

        /// <inheritdoc />
        public void PowerOff()
        {
            // Powers off in reverse of the PowerOn order.
            foreach (var component in Components.Reverse())
            {
                component.PowerOff();
            }
        }
        #endregion

        /// <inheritdoc />
        public void SetConfiguration(ConnectorId connector, double centralFreq, IEnumerable<Signal> signals)
        {
            // Set downlink configuration.
            var TxSignals = signals.Where(s=> s.Direction.HasFlag(Direction.Downlink)).ToList();
            // Signals are split by direction flag. A signal carrying both flags goes to both
            // managers. A manager whose subset is empty is not called at all.
            if (TxSignals.Any())
            {
                txManager.SetConfiguration(connector, centralFreq, TxSignals);
            }

            // Set uplink configuration
            var RxSignals = signals.Where(s=> s.Direction.HasFlag(Direction.Uplink)).ToList();
            if (RxSignals.Any())
            {
                rxManager.SetConfiguration(connector, centralFreq, RxSignals);
            }
        }

        /// <inheritdoc />
        public bool IsSpectrumInverter(ConnectorId connector, double frequency, Direction direction)
        {
            // Loopback and None throw ArgumentOutOfRangeException from GetTarget.
            return GetTarget(direction).IsSpectrumInverter(connector, frequency);
        }

        /// <inheritdoc />
        public double GetPathGain(ConnectorId connector, Direction direction)
        {
            return GetTarget(direction).GetPathGain(connector);
        }

        /// <inheritdoc />
        public double GetSourceFrequency(ConnectorId connector, double frequency, Direction direction)
        {
            return GetTarget(direction).GetSourceFrequency(connector, frequency);
        }

        /// <inheritdoc />
        public double GetDownlinkTargetInputPowerDetectorCal(ConnectorId connector, double frequency, double papr, Direction direction)
        {
            // Only zero or negative PAPR values pass. For example, -8 dB continues, while 3 dB
            // throws.
            if (papr > 0d)
            {
                throw new ArgumentOutOfRangeException(nameof(papr), $"Peak to Average Power Ratio value {papr} dB is out of range.");
            }

            // The path is always looked up for Downlink, whatever direction is passed; direction
            // only reaches the component call.
            var connectorPath = this.configuration.GetPath(connector, Direction.Downlink);
            Connector externalConnector = this.configuration.GetExternalConnector(connector, connectorPath);

            // Returned unchanged when no external connector is found on the path.
            var targetLevel = double.NegativeInfinity;
            if(null != externalConnector)
            {
                // A path that resolves to an internal connector is rejected as an invalid caller
                // connector.
                if(externalConnector.Type == ConnectorType.Internal)
                {
                    throw new ArgumentException($"Connector {connector} is not valid.", nameof(connector));
                }

                // The CIU call gets no PAPR; the head call also receives papr.
                targetLevel = externalConnector.Type == ConnectorType.Ciu
                                ? ciu.GetTargetPowerDetectorCal(externalConnector, direction, frequency)
                                : heads.GetTargetPowerDetectorCal(externalConnector, direction, frequency,papr);      
                                        
                Logger.Debug($"{connector} target input power level for {direction} detector calibration at {frequency} Hz is {targetLevel} dBm");
            }

            return targetLevel;
        }

        /// <inheritdoc />
        public double GetDetectorTargetLevel(ConnectorId connector, double frequency, Direction direction)
        {
            // Frequency must be strictly positive; 0 Hz throws.
            if (frequency <= 0d)
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), $"Frequency {frequency} Hz is less than or equal to 0 Hz.");
            }

            var connectorPath = this.configuration.GetPath(connector, Direction.Downlink);
            Connector externalConnector = this.configuration.GetExternalConnector(connector,connectorPath);

            var detectorLevel = double.NegativeInfinity;
            if (null != externalConnector)
            {
                if(externalConnector.Type == ConnectorType.Internal)
                {
                    throw new ArgumentException($"Connector {connector} is not valid.", nameof(connector));
                }

                // Same dispatch as the detector calibration target, with the result logged in
                // volts.
                detectorLevel = externalConnector.Type == ConnectorType.Ciu
                                ? ciu.GetDetectorTargetLevel(externalConnector, direction, frequency)
                                : heads.GetDetectorTargetLevel(externalConnector, direction, frequency);      
                                  
                Logger.Debug($"{connector} target {direction} detector level for {frequency} Hz is {detectorLevel} Volts");
            }



            return detectorLevel;
        }

        /// <inheritdoc />
        public void SetLoopbackInternalPath(ConnectorId connector, bool status)
        {
            var connectorPath = this.configuration.GetPath(connector, Direction.Downlink);
            var externalConnector = this.configuration.GetExternalConnector(connector,connectorPath);

            if (null != externalConnector)
            {
                if (externalConnector.Type == ConnectorType.Internal)
                {
                    throw new ArgumentException($"Connector {connector} is not valid.", nameof(connector));
                }

                // A Ciu-type connector uses the CIU's loopback switch; any other non-internal type
                // uses the head's.
                if (externalConnector.Type == ConnectorType.Ciu)
                {
                   ciu.SetLoopbackInternalPath(externalConnector, status);
                }
                else
                {
                    heads.SetLoopbackInternalPath(externalConnector, status);
                }

                // Recorded under the caller's connector id, not the external connector, and only
                // when an external connector was resolved.
                internalAlignment.UpdateStatus(connector, status);
            }
        }

        /// <inheritdoc />
        public double MeasureDetectorLevel(ConnectorId connector, double frequency, Direction direction)
        {
            var connectorPath = this.configuration.GetPath(connector, Direction.Downlink);
            var externalConnector = this.configuration.GetExternalConnector(connector, connectorPath);

            var level = double.NegativeInfinity;
            if (null != externalConnector)
            {
                if (externalConnector.Type == ConnectorType.Internal)
                {
                    throw new ArgumentException($"Connector {connector} is not valid.", nameof(connector));
                }

                // The CIU reads its input level at the given frequency. The head measures by
                // direction and is not passed the frequency.
                level = externalConnector.Type == ConnectorType.Ciu
                                  ? ciu.MeasureInputLevel(externalConnector, frequency)
                                  : heads.MeasureDetectorLevel(externalConnector, direction);

                Logger.Debug($"{connector} {direction} detector level at {frequency} Hz is {level} Volts");
            }

        
            return level;
        }

        /// <inheritdoc />
        public double GetInternalLoopbackPathGain(ConnectorId connector, double frequency)
        {
            // Same positive-frequency rule as GetDetectorTargetLevel.
            if (frequency <= 0d)
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), $"Frequency {frequency} Hz is less than or equal to 0 Hz.");
            }

            var connectorPath = this.configuration.GetPath(connector, Direction.Downlink);
            Connector externalConnector = this.configuration.GetExternalConnector(connector, connectorPath);

            var gain = double.NegativeInfinity;
            if (null != externalConnector)
            {
                if (externalConnector.Type == ConnectorType.Internal)
                {
                    throw new ArgumentException($"Connector {connector} is not valid.", nameof(connector));
                }

                // The result is in dB; NegativeInfinity means no external connector was found.
                gain = externalConnector.Type == ConnectorType.Ciu
                        ? ciu.GetInternalLoopbackPathGain(externalConnector, frequency)
                        : heads.GetInternalLoopbackPathGain(externalConnector, frequency);
                Logger.Debug($"{connector} internal loopback path gain at {frequency} Hz is {gain} dB");
            }

            return gain;
        }

        /// <inheritdoc />
        public Dictionary<int, double> GetSpectralFlatness(ConnectorId connector, double frequency, double bandwidth, double frequencyStep, Direction direction )
        {
            // Unlike the detector methods, this uses the path for the requested direction.
            var connectorPath = this.configuration.GetPath(connector, direction);
            Connector externalConnector = this.configuration.GetExternalConnector(connector, connectorPath);

            var specFlatnessDic = new Dictionary<int, double>();
            if (null != externalConnector && externalConnector.Type != ConnectorType.Internal)
            {
                // CIU connectors return an empty dictionary; only head connectors produce flatness
                // data.
                specFlatnessDic = externalConnector.Type == ConnectorType.Ciu
                                    ? new Dictionary<int, double>()
                                    : heads.GetSpectralFlatness(externalConnector, direction, frequency, bandwidth, frequencyStep);
            }

            // Empty when the connector is unresolved, internal or CIU.
            return specFlatnessDic;
        }

        /// <inheritdoc />
        public double GetHeadBandwidth(ConnectorId connector, double centralFrequency)
        {
            var connectorPath = this.configuration.GetPath(connector, Direction.Downlink);
            Connector externalConnector = this.configuration.GetExternalConnector(connector, connectorPath);

            // No null or type check here, so whatever GetExternalConnector returned, including
            // null, is passed to the head component.
            return heads.GetBandwidth(externalConnector, centralFrequency);
        }

        /// <inheritdoc />
        public void SetTemperatureCompensation(ConnectorId connector, Direction direction, bool state)
        {
            var connectorPath = this.configuration.GetPath(connector, direction);
            Connector externalConnector = this.configuration.GetExternalConnector(connector, connectorPath);

            // Unresolved and internal connectors are skipped silently; every other type, CIU
            // included, goes to the head component.
            if (null != externalConnector && externalConnector.Type != ConnectorType.Internal)
            {
                heads.SetTemperatureCompensationState(externalConnector, state);
            }
        }

        /// <inheritdoc />
        public void SetSpectralFlatnessState(ConnectorId connector, bool state)
        {
            // Insert or overwrite, so repeated calls for one connector keep only the last state.
            if(true == _specFlatnessState.ContainsKey(connector))
            {
                _specFlatnessState[connector] = state;
            }
            else
            {
                _specFlatnessState.Add(connector, state);
            }
        }

        /// <inheritdoc />
        public bool GetSpectralFlatnessState(ConnectorId connector)
        {
            // Connectors never set, including non-external ones, report false.
            if(false == _specFlatnessState.ContainsKey(connector)) return false;

            return _specFlatnessState[connector];
        }

        public void Dispose()
        {
            // Disposes in reverse list order, matching Close and PowerOff.
            foreach (var component in Components.Reverse())
            {
                component.Dispose();
            }
        }

        /// <summary>
        /// Maps the direction to its internal manager; only Downlink and Uplink have one.
        /// </summary>
        private RfManagerInternal GetTarget(Direction direction)
        {
            switch (direction)
            {
                case Direction.Downlink:
                    return txManager;
                case Direction.Uplink:
                    return rxManager;
                // Loopback and None fall through to the throw together with any unlisted value.
                case Direction.Loopback:
                case Direction.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction));
            }
        }
        /// <summary>
        /// A static trace source shared by all instances, using the same source name as
        /// InternalAlignment.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("RfManager");
    }
}
