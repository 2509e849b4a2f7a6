using System;
using System.Collections.Generic;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// Manages the instrument components of the system and the signals on its connectors.
    /// </summary>
    public interface IRfManager : IDisposable
    {
        /// <summary>The managed instrument components.</summary>
        IList<IInstrumentComponent> Components { get; }

        /// <summary>Opens and powers on each component.</summary>
        void Open();

        /// <summary>Closes each component.</summary>
        void Close();

        /// <summary>Powers on each component.</summary>
        void PowerOn();

        /// <summary>Powers off each component.</summary>
        void PowerOff();

        /// <summary>Works out the source frequency and power of each signal on the connector, and the connector's path gain.</summary>
        void SetConfiguration(ConnectorId connector, double centralFreq, IEnumerable<Signal> signals);

        /// <summary>Whether the spectrum on the connector's path of <paramref name="direction"/> is inverted.</summary>
        bool IsSpectrumInverter(ConnectorId connector, double frequency, Direction direction);

        /// <summary>The path gain of the last configuration of the connector in <paramref name="direction"/>.</summary>
        double GetPathGain(ConnectorId connector, Direction direction);

        /// <summary>The source frequency that gives <paramref name="frequency"/> on the connector.</summary>
        double GetSourceFrequency(ConnectorId connector, double frequency, Direction direction);

        /// <summary>The target input power for the detector calibration of the connector.</summary>
        double GetDownlinkTargetInputPowerDetectorCal(ConnectorId connector, double frequency, double papr, Direction direction);

        /// <summary>The target detector level of the connector.</summary>
        double GetDetectorTargetLevel(ConnectorId connector, double frequency, Direction direction);

        /// <summary>Sets or clears the internal loopback path of the connector.</summary>
        void SetLoopbackInternalPath(ConnectorId connector, bool status);

        /// <summary>Measures the detector level of the connector.</summary>
        double MeasureDetectorLevel(ConnectorId connector, double frequency, Direction direction);

        /// <summary>The gain of the connector's internal loopback path.</summary>
        double GetInternalLoopbackPathGain(ConnectorId connector, double frequency);

        /// <summary>The spectral flatness of the connector over <paramref name="bandwidth"/> around <paramref name="frequency"/>.</summary>
        Dictionary<int, double> GetSpectralFlatness(ConnectorId connector, double frequency, double bandwidth, double frequencyStep, Direction direction);

        /// <summary>The bandwidth of the head that owns the connector.</summary>
        double GetHeadBandwidth(ConnectorId connector, double centralFrequency);

        /// <summary>Switches the temperature compensation of the head that owns the connector.</summary>
        void SetTemperatureCompensation(ConnectorId connector, Direction direction, bool state);

        /// <summary>Enables or disables the spectral flatness of the connector.</summary>
        void SetSpectralFlatnessState(ConnectorId connector, bool state);

        /// <summary>Whether the spectral flatness of the connector is enabled.</summary>
        bool GetSpectralFlatnessState(ConnectorId connector);
    }
}
