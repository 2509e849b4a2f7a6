// Describes a small system, hands its components to RfManager and calls each of its operations once.
using System;
using System.IO;
using Devices;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.RFManager;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

// Casts the number to ConnectorId and, unless told otherwise, makes an internal connector that is
// not external.
Connector NewConnector(uint id, ConnectorType type = ConnectorType.Internal, bool external = false) =>
    new Connector { Id = (ConnectorId)id, Type = type, External = external };
// Hangs the cable on the from connector. An empty calibration file marks the cable as
// uncalibrated, so ConnectorPath.GetCablesGain gives it no gain.
void Join(Connector from, Connector to, string calibrationFile = "") =>
    from.Cables.Add(new Cable { OutConnector = to, CalibrationFile = calibrationFile });
void Show(string what, object value) => Console.WriteLine($"{what}: {value}");

// RF port -> propsim -> head, and RF port -> CIU, and RF port -> a mocked head.
Connector rfPort = NewConnector(1), propsimIn = NewConnector(2), propsimOut = NewConnector(3);
// Only connectors marked External with type External or Ciu end a path. Per ConnectorType, the
// type picks the device that calls on the connector go to.
Connector headIn = NewConnector(4), headExternal = NewConnector(5, ConnectorType.External, true);
Connector ciuPort = NewConnector(10), ciuIn = NewConnector(11), ciuExternal = NewConnector(12, ConnectorType.Ciu, true);
Connector mockPort = NewConnector(20), mockExternal = NewConnector(21, ConnectorType.External, true);
Join(rfPort, propsimIn);
// This is the only calibrated cable. GetCablesGain reads cable.csv next to the executable with
// File.ReadLines, so the file must exist there with frequency_Hz,gain_dB lines.
Join(propsimOut, headIn, Path.Combine(AppContext.BaseDirectory, "cable.csv"));
Join(ciuPort, ciuIn);
Join(mockPort, mockExternal);

// The RF ports rfPort, ciuPort and mockPort go into no instrument entry, because a path starts at
// a connector that no component owns.
var propsimEntry = new Propsim { Connectors = { propsimIn, propsimOut } };
var headEntry = new Head { Connectors = { headIn, headExternal } };
var ciuEntry = new Ciu { Connectors = { ciuIn, ciuExternal } };
// GetPath matches the direction exactly. Only the head connector has an uplink path, so an uplink
// lookup on the CIU or mock connector gives null.
var configuration = new SystemConfiguration(
    new Instrument[] { propsimEntry, headEntry, ciuEntry, new HeadMock { Connectors = { mockExternal } } },
    new[]
    {
        new ConnectorPath(Direction.Downlink, rfPort, propsimIn, propsimOut, headIn, headExternal),
        new ConnectorPath(Direction.Uplink, rfPort, propsimIn, propsimOut, headIn, headExternal),
        new ConnectorPath(Direction.Downlink, ciuPort, ciuIn, ciuExternal),
        new ConnectorPath(Direction.Downlink, mockPort, mockExternal),
    });

// With the LO at 1.2 GHz, the head maps a frequency f to |f - 1.2 GHz|. It inverts the spectrum
// whenever the LO is above f.
var head = new HeadComponent(headEntry, loFrequency: 1.2e9, gain: 20);
var ciu = new CiuComponent(ciuEntry, gain: 10);
var propsim = new PropsimComponent(propsimEntry, head, configuration);
// The HeadMock entry gets no component here, and the using declaration disposes the manager when
// the program ends.
using var manager = new RfManager(configuration, new InternalCompensation(), new IInstrumentComponent[] { propsim, head, ciu });

manager.Open();
Show("Propsim connected after Open", propsim.IsConnected);
propsim.SetInputPower(propsimOut.Id, -30);
propsim.SetMaximumOutputPower(propsimOut.Id, -10, -3);
Show("Propsim input / maximum output power", $"{propsim.GetInputPower(propsimOut.Id)} / {propsim.GetMaximumOutputPower(propsimOut.Id)} dBm");
Show("Head IF peak target", $"{head.IfPeakTarget} dBm");

var signals = new[]
{
    new Signal { Name = "cw", Direction = Direction.Downlink, TargetFrequency = 1e9, FinalPower = -40 },
    new Signal { Name = "lte", Direction = Direction.Downlink, TargetFrequency = 1.005e9, FinalPower = -40 },
    new Signal { Name = "pusch", Direction = Direction.Uplink, TargetFrequency = 1e9, FinalPower = -50 },
};
// The two downlink signals and the one uplink signal are all set on the head connector, around a 1
// GHz centre.
manager.SetConfiguration(headExternal.Id, 1e9, signals);
foreach (var signal in signals)
{
    Show($"Signal {signal} ({signal.Direction})", $"source {signal.SourceFrequency / 1e6} MHz, {signal.SourcePower} dBm");
}
Show("Head connector spectrum inversion", headExternal.SpectrumInversion);
Show("Path gain downlink / uplink", $"{manager.GetPathGain(headExternal.Id, Direction.Downlink)} / {manager.GetPathGain(headExternal.Id, Direction.Uplink)} dB");
// On its own, the head maps 1010 MHz to |1010 - 1200| = 190 MHz.
Show("Source frequency of 1010 MHz", $"{manager.GetSourceFrequency(headExternal.Id, 1.01e9, Direction.Downlink) / 1e6} MHz");
// The head reports inversion at 1000 MHz because the 1200 MHz LO is above it. At 1300 MHz it
// reports none.
Show("Spectrum inverted at 1000 / 1300 MHz", $"{manager.IsSpectrumInverter(headExternal.Id, 1e9, Direction.Downlink)} / {manager.IsSpectrumInverter(headExternal.Id, 1.3e9, Direction.Downlink)}");
Show("Propsim output power / gains", $"{propsim.GetOutputPower(propsimOut.Id)} dBm / {propsim.GetGains(propsimOut.Id)} dB");
// CiuComponent passes the frequency through unchanged and keeps this 2 GHz, -30 dBm as its last
// configuration.
manager.SetConfiguration(ciuExternal.Id, 2e9, new[] { new Signal { Name = "cw", Direction = Direction.Downlink, TargetFrequency = 2e9, FinalPower = -30 } });
Show("CIU path gain", $"{manager.GetPathGain(ciuExternal.Id, Direction.Downlink)} dB");

// The mocked head's connector belongs to the HeadMock entry, which has no component of its own.
foreach (var (name, connector) in new[] { ("head", headExternal), ("CIU", ciuExternal), ("mocked head", mockExternal) })
{
    // The head answers IfPeakTarget + PAPR - gain, which here is IfPeakTarget + (-15) - 20. The
    // CIU ignores PAPR and answers its last configured power plus its gain.
    Show($"Detector cal target input power, {name}", $"{manager.GetDownlinkTargetInputPowerDetectorCal(connector.Id, 2e9, -15, Direction.Downlink)} dBm");
    // DetectorVolts gives 10^(dBm/20), so -20 dBm reads 0.1 V. The format shows at most four
    // decimals.
    Show($"Detector target level, {name}", $"{manager.GetDetectorTargetLevel(connector.Id, 2e9, Direction.Downlink):0.####} V");
    // The CIU reads 0 V unless asked at exactly its last configured frequency, and 2 GHz matches
    // the CIU configuration above.
    Show($"Measured detector level, {name}", $"{manager.MeasureDetectorLevel(connector.Id, 2e9, Direction.Downlink):0.####} V");
}

manager.SetLoopbackInternalPath(headExternal.Id, true);
manager.SetLoopbackInternalPath(ciuExternal.Id, true);
// While the loopback is set, DeviceComponent gives twice its gain: 40 dB for the head and 20 dB
// for the CIU. Without it, the gain is negative infinity.
Show("Internal loopback path gain, head / CIU", $"{manager.GetInternalLoopbackPathGain(headExternal.Id, 1e9)} / {manager.GetInternalLoopbackPathGain(ciuExternal.Id, 2e9)} dB");
// The range signals[..1] keeps only the "cw" signal.
manager.SetConfiguration(headExternal.Id, 1e9, signals[..1]);
Show("Path gain with the loopback set (cable only)", $"{manager.GetPathGain(headExternal.Id, Direction.Downlink)} dB");

// The head gives (int)(20e6 / 5e6) + 1 = 5 points, keyed in MHz as 990, 995, 1000, 1005 and 1010,
// each at its flat 20 dB gain.
Show("Spectral flatness, head", string.Join(", ", manager.GetSpectralFlatness(headExternal.Id, 1e9, 20e6, 5e6, Direction.Downlink)));
Show("Spectral flatness points, CIU", manager.GetSpectralFlatness(ciuExternal.Id, 2e9, 20e6, 5e6, Direction.Downlink).Count);
// The state is read before disabling so that both values can be shown.
var flatnessAtStart = manager.GetSpectralFlatnessState(headExternal.Id);
manager.SetSpectralFlatnessState(headExternal.Id, false);
Show("Head spectral flatness enabled at start / after disabling", $"{flatnessAtStart} / {manager.GetSpectralFlatnessState(headExternal.Id)}");

// HeadComponent gives 2 × |1000 - 1200| MHz, which is 400 MHz.
Show("Head bandwidth at 1000 MHz", $"{manager.GetHeadBandwidth(headExternal.Id, 1e9) / 1e6} MHz");
manager.SetTemperatureCompensation(headExternal.Id, Direction.Downlink, true);
// The dictionary indexer throws KeyNotFoundException unless the entry was set, which the call
// above must have done.
Show("Head temperature compensation", head.TemperatureCompensation[headExternal.Id]);
propsim.SetRemoteRadioHeadInputPower(propsimOut.Id, -22, -10);
Show("Head IF peak target after the RRH input power", $"{head.IfPeakTarget} dBm");

manager.PowerOff();
// PowerOff and PowerOn only flip IsPoweredOn on each device component.
Show("Powered after PowerOff, head / CIU", $"{head.IsPoweredOn} / {ciu.IsPoweredOn}");
manager.PowerOn();
Show("Powered after PowerOn, head / CIU", $"{head.IsPoweredOn} / {ciu.IsPoweredOn}");
manager.Close();
// Close clears IsConnected on the devices. Their Dispose calls Close again, so closing twice is
// harmless for them.
Show("Connected after Close, propsim / head / CIU", $"{propsim.IsConnected} / {head.IsConnected} / {ciu.IsConnected}");
