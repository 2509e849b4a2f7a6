using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.InstrumentServices.RFManager
{
    /// <summary>
    /// A <see cref="IInstrumentComponent"/> implementation for managing an instrument propsim.
    /// </summary>
    public class PropsimComponent : IPropsimComponent
    {
        #region private members

        private readonly Propsim propsim;
        private readonly IHeadComponent headComponent;
        private readonly ISystemConfiguration configuration;
        private Dictionary<ConnectorId, PropsimConfig> _configPerExtPortDic;
        private Dictionary<ConnectorId, double> gains;
        #endregion

        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of <see cref="T:Keysight.InstrumentServices.RFManager.PropsimComponent" />.
        /// </summary>
        /// <param name="propsim">The instrument propsim.</param>
        /// <param name="headComponent"></param>
        /// <param name="configuration"></param>
        public PropsimComponent(Propsim propsim, IHeadComponent headComponent, ISystemConfiguration configuration)
        {
            this.propsim = propsim ?? throw new ArgumentNullException(nameof(propsim));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.headComponent = headComponent ?? throw new ArgumentNullException(nameof(headComponent));
            Connectors = propsim.Connectors.AsReadOnly();

            _configPerExtPortDic = new Dictionary<ConnectorId, PropsimConfig>();
            gains = new Dictionary<ConnectorId, double>();
        }

        #region public members
        /// <inheritdoc />
        public bool IsConnected { get; private set; }

        /// <inheritdoc />
        public event InstrumentStateChangedEventHandler StateChanged;

        /// <inheritdoc />
        public IReadOnlyCollection<Connector> Connectors { get; }
        #endregion

        #region public methods
        /// <inheritdoc />
        public bool IsSpectrumInverted(Connector connector, Direction direction, double frequency)
        {            
            return false;
        }

        /// <inheritdoc />
        public void Configure(Connector connector, Direction direction, double frequency, double power, double papr)
        {
            var maximumPower = GetMaximumOutputPower(connector.Id);
            // The upper bound is the stored maximum output power for this connector, so
            // SetMaximumOutputPower must run first or this throws ArgumentException; the lower
            // bound is fixed at -110.
            if (false == Range<double>.IsIn(power, -110, maximumPower))
            {
                throw new ArgumentOutOfRangeException(nameof(power),
                  $"Target power cannot be achieved on propsim. Power range = [-110..{maximumPower}]");
            }

            // Only the stored output power changes here; frequency, direction and PAPR are
            // accepted but not applied.
            SetOutputPower(connector.Id, power);
        }

        /// <inheritdoc />
        public void Configure(Connector connector, Direction direction, double frequency, double power, double papr, int headPort, string connectorPath)
        {
            // Head port and connector path are ignored; this overload behaves exactly like the
            // shorter one.
            Configure(connector, direction, frequency, power, papr);
        }

        /// <inheritdoc />
        public double GetInputFrequency(Connector connector, Direction direction, double frequency)
        {
            return frequency;
        }

        /// <inheritdoc />
        public double GetGains(Connector connector, Direction direction, double frequency, double power)
        {
            // Stores and returns output power minus the stored input power, e.g. -20 minus -40
            // gives 20; throws if SetInputPower was never called for the connector.
            return (gains[connector.Id] = power - GetInputPower(connector.Id));
        }

        /// <inheritdoc />
        public void PowerOff()
        {
        }

        /// <inheritdoc />
        public void PowerOn()
        {

        }

        /// <inheritdoc />
        public void Open()
        {
            IsConnected = true;
        }

        /// <inheritdoc />
        public void Close()
        {
            IsConnected = false;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "Propsim";
        }

        /// <summary>
        /// Raises the <see cref="StateChanged"/> event.
        /// </summary>
        protected virtual void OnStateChanged(InstrumentStateChangedEventArgs args)
        {
            StateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        #region private methods
        private void OnStateChanged(InstrumentState state)
        {
            OnStateChanged(new InstrumentStateChangedEventArgs(state));
        }
        #endregion

        /// <summary>
        /// Per-connector power record; every field defaults to 0 until set.
        /// </summary>
        private class PropsimConfig
        {
            public double InputPower { get; set; }
            public double MaxOutputPower { get; set; }

            public double OutputPower { get; set; }
        }
        #region IPropsimComponent members

        /// <summary>
        /// Gets the RF gains of all path used by source.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <returns>Total gains of the path between the source and the propsim.</returns>
        public double GetGains(ConnectorId connector)
        {
            // Returns only a value cached by the four-argument GetGains; a connector never passed
            // there throws KeyNotFoundException.
            return gains[connector];
        }

        /// <summary>
        /// Sets the input power.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <param name="power">The input power.</param>
        public void SetInputPower(ConnectorId connector, double power)
        {
            // Creates the per-connector record on first use so the assignment cannot miss the key.
            UpdateConfigPerConnector(connector);

            _configPerExtPortDic[connector].InputPower = power;
        }

        /// <summary>
        /// Gets the input power.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <returns>The input power.</returns>
        public double GetInputPower(ConnectorId connector)
        {
            if (false == _configPerExtPortDic.ContainsKey(connector))
            {
                throw new ArgumentException($"There is not available Propsim input power for the connector {connector}.", nameof(connector));
            }

            return _configPerExtPortDic[connector].InputPower;
        }

        /// <summary>
        /// Sets the maximum output power.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <param name="power">The maximum output power.</param>
        /// <param name="papr">The Peak to Average power ratio (Signal PAPR).</param>
        public void SetMaximumOutputPower(ConnectorId connector, double power, double papr)
        {
            // The record is created even when no head is found, so GetMaximumOutputPower then
            // returns 0 instead of throwing.
            UpdateConfigPerConnector(connector);

            var propsimConnector = configuration.FindConnector<Propsim>(c => (c.Id == connector));
            // Finds the head whose connectors receive one of the cables leaving the matching
            // propsim connector.
            var head = configuration.Find<Head>(h => h.Connectors.Any(c => propsimConnector.Cables.Any(cab => cab.OutConnector.Id == c.Id)));


            if (head != null)
            {
                // First throws if the head has no external connector.
                var headExternalConnector = head.Connectors.First(c => c.External);
                // Validation runs before anything is sent to the head, so an out-of-range power
                // leaves both the head and the stored maximum unchanged.
                var ifTargetPeak = ValidateIFTargetPeak(power, papr);
                headComponent.SetIfPeakTarget(headExternalConnector, ifTargetPeak);
                // The maximum is stored only when a head is found, after the head accepts the IF
                // peak target.
                _configPerExtPortDic[connector].MaxOutputPower = power;
            }
        }

        /// <summary>
        /// Gets the maximum output power.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <returns>The maximum output power.</returns>
        public double GetMaximumOutputPower(ConnectorId connector)
        {
            if (false == _configPerExtPortDic.ContainsKey(connector))
            {
                throw new ArgumentException($"There is not available Propsim maximum output power for the connector {connector}.", nameof(connector));
            }

            return _configPerExtPortDic[connector].MaxOutputPower;
        }

        /// <summary>
        /// Sets the output power.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <param name="power">The output power.</param>
        public void SetOutputPower(ConnectorId connector, double power)
        {
            // Creates the record if needed; no range check is done here, Configure does it.
            UpdateConfigPerConnector(connector);
            _configPerExtPortDic[connector].OutputPower = power;
           
        }

        /// <summary>
        /// Gets the Propsim output power.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <returns>The output power.</returns>
        public double GetOutputPower(ConnectorId connector)
        {
            if (false == _configPerExtPortDic.ContainsKey(connector))
            {
                throw new ArgumentException($"There is not available Propsim output power for the connector {connector}.", nameof(connector));
            }

            return _configPerExtPortDic[connector].OutputPower;
        }

        /// <summary>
        /// Sets Remote Radio Head (RRH) input power.
        /// </summary>
        /// <param name="connector">The targeted ConnectorId.</param>
        /// <param name="power">The power.</param>
        /// <param name="papr">>The Peak to Average power ratio (Signal PAPR).</param>
        public void SetRemoteRadioHeadInputPower(ConnectorId connector, double power, double papr)
        {
            UpdateConfigPerConnector(connector);

            var propsimConnector = configuration.FindConnector<Propsim>(c => (c.Id == connector));
            var head = configuration.Find<Head>(h => h.Connectors.Any(c => propsimConnector.Cables.Any(cab => cab.OutConnector.Id == c.Id)));


            if (head != null)
            {
                var headExternalConnector = head.Connectors.First(c => c.External);
                // Unlike SetMaximumOutputPower, the target is passed without range check or
                // rounding, e.g. -20 dBm with 10 dB PAPR gives -30.
                headComponent.SetIfPeakTarget(headExternalConnector, power - papr);
            }
        }

        private void UpdateConfigPerConnector(ConnectorId connector)
        {
            if (false == _configPerExtPortDic.ContainsKey(connector))
            {
                _configPerExtPortDic.Add(connector, new PropsimConfig());
            }
        }

        /// <summary>
        /// Turns a maximum output power and PAPR into an IF peak target in 5 dB steps, never below
        /// -15.
        /// </summary>
        private int ValidateIFTargetPeak(double power, double papr)
        {
            // Accepts power only in [-30, -10] dBm, whatever the message text says.
            if(false == Range<double>.IsIn(power, -30d, -10d))
            {
                throw new ArgumentOutOfRangeException(nameof(power), $"Propsim Maximum output power {power} is out of valid range [-15,-30]dBm");
            }

            // Subtracts PAPR and a 0.5 dB margin, then rounds down to a multiple of 5, e.g. power
            // -12, PAPR -8 gives floor(-4.5/5)*5 = -5.
            var result = (int)Math.Floor((power - papr - 0.5) / 5) * 5;
            // Clamps to a floor of -15, e.g. power -30, PAPR 0 gives -35, which becomes -15.
            if (result < -15) result = -15;
            return result;
        }
        #endregion
    }
}
