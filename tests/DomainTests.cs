/*
 * Checks the domain model without instruments: cutting a configured path at a connector, summing
 * calibrated cable gain along a path, and averaging powers given in dBm.
 */
using Keysight.InstrumentServices.Common.Domain;
using Xunit;

namespace Tests
{
    public class DomainTests
    {
        [Fact]
        public void GetPath_CutsThePathAfterTheConnector_AndGivesNullForAnUnknownOne()
        {
            Connector port = Rig.New(1), input = Rig.New(2), output = Rig.New(3);
            var configuration = new SystemConfiguration(new Instrument[0],
                new[] { new ConnectorPath(Direction.Uplink, port), new ConnectorPath(Direction.Downlink, port, input, output) });

            // Connector 2 is second on the downlink path, so only the port and the input stay.
            var path = configuration.GetPath((ConnectorId)2, Direction.Downlink);

            Assert.Equal(new[] { port, input }, path.Connectors);
            Assert.Equal(Direction.Downlink, path.Direction);
            Assert.Null(configuration.GetPath((ConnectorId)9, Direction.Downlink));
        }

        [Fact]
        public void GetCablesGain_InterpolatesEachCalibrationFile_AndAddsThemUp()
        {
            Connector port = Rig.New(1), input = Rig.New(2), output = Rig.New(3), end = Rig.New(4);
            port.Cables.Add(new Cable { OutConnector = input, CalibrationFile = Rig.CalibrationFile });
            input.Cables.Add(new Cable { OutConnector = output });
            output.Cables.Add(new Cable { OutConnector = end, CalibrationFile = Rig.CalibrationFile });

            var path = new ConnectorPath(Direction.Downlink, port, input, output, end);

            // Each calibrated cable gives -1.5 dB at 1 GHz, halfway between -1 and -2, and the
            // middle cable without a file adds nothing; at 3 GHz the expected -4 means -2 dB each,
            // the gain of the last point.
            Assert.Equal(-3, path.GetCablesGain(1e9), 9);
            Assert.Equal(-4, path.GetCablesGain(3e9), 9);
        }

        [Fact]
        public void PowerAverage_AveragesLinearPowers()
        {
            // 0.1 and 0.01 mW average to 0.055 mW, which is -12.596 dBm.
            Assert.Equal(-12.596, MathUtils.PowerAverage(new[] { -10d, -20d }), 3);
        }
    }
}
