using System.IO;
using Devices;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.RFManager;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Tests
{
    /// <summary>
    /// A system joined as a caller joins it: RF port -> propsim -> head (LO 1.2 GHz, gain 20 dB),
    /// with a calibrated cable between them; RF port -> CIU (gain 10 dB); a mocked head; and a head
    /// connector of internal type. The propsim takes -30 dBm in and gives -10 dBm at most.
    /// </summary>
    public class Rig
    {
        /// <summary>A calibration file of -1 dB at 0.5 GHz and -2 dB at 1.5 GHz.</summary>
        public static readonly string CalibrationFile = WriteCalibrationFile();

        public readonly Connector PropsimOut = New(3), HeadExternal = New(5, ConnectorType.External, true),
            HeadInternalType = New(6, ConnectorType.Internal, true), CiuExternal = New(12, ConnectorType.Ciu, true),
            MockExternal = New(21, ConnectorType.External, true);
        public readonly HeadComponent Head;
        public readonly CiuComponent Ciu;
        public readonly PropsimComponent Propsim;
        public readonly InternalCompensation Compensation = new InternalCompensation();
        public readonly SystemConfiguration Configuration;
        public readonly RfManager Manager;

        public Rig()
        {
            Connector rfPort = New(1), propsimIn = New(2), headIn = New(4), ciuIn = New(11);
            rfPort.Cables.Add(new Cable { OutConnector = propsimIn });
            PropsimOut.Cables.Add(new Cable { OutConnector = headIn, CalibrationFile = CalibrationFile });

            var propsim = new Propsim { Connectors = { propsimIn, PropsimOut } };
            var head = new Head { Connectors = { headIn, HeadExternal, HeadInternalType } };
            var ciu = new Ciu { Connectors = { ciuIn, CiuExternal } };
            Connector[] headPath = { rfPort, propsimIn, PropsimOut, headIn, HeadExternal };
            Configuration = new SystemConfiguration(
                new Instrument[] { propsim, head, ciu, new HeadMock { Connectors = { MockExternal } } },
                new[]
                {
                    new ConnectorPath(Direction.Downlink, headPath), new ConnectorPath(Direction.Uplink, headPath),
                    new ConnectorPath(Direction.Downlink, rfPort, ciuIn, CiuExternal),
                    new ConnectorPath(Direction.Downlink, rfPort, MockExternal),
                    new ConnectorPath(Direction.Downlink, rfPort, HeadInternalType),
                });

            Head = new HeadComponent(head, 1.2e9, 20);
            Ciu = new CiuComponent(ciu, 10);
            Propsim = new PropsimComponent(propsim, Head, Configuration);
            Manager = new RfManager(Configuration, Compensation, new IInstrumentComponent[] { Propsim, Head, Ciu });
            Propsim.SetInputPower(PropsimOut.Id, -30);
            Propsim.SetMaximumOutputPower(PropsimOut.Id, -10, -3);
        }

        public static Signal Signal(string name, Direction direction, double frequency, double power) =>
            new Signal { Name = name, Direction = direction, TargetFrequency = frequency, FinalPower = power };

        /// <summary>Configures one downlink CW signal of -40 dBm on the head's connector and gives the path gain.</summary>
        public double ConfigureHead(double frequency)
        {
            Manager.SetConfiguration(HeadExternal.Id, frequency, new[] { Signal("cw", Direction.Downlink, frequency, -40) });
            return Manager.GetPathGain(HeadExternal.Id, Direction.Downlink);
        }

        private static string WriteCalibrationFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "500000000,-1", "1500000000,-2" });
            return file;
        }

        public static Connector New(uint id, ConnectorType type = ConnectorType.Internal, bool external = false) =>
            new Connector { Id = (ConnectorId)id, Type = type, External = external };
    }
}
