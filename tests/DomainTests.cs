using System.IO;
using Keysight.InstrumentServices.Common.Domain;
using Xunit;

namespace Tests
{
    public class DomainTests
    {
        private static Connector NewConnector(uint id) => new Connector { Id = (ConnectorId)id };

        private static void Join(Connector from, Connector to, string calibrationFile = "")
        {
            from.Cables.Add(new Cable { OutConnector = to, CalibrationFile = calibrationFile });
        }

        [Fact]
        public void GetPath_CutsThePathAfterTheConnector_AndGivesNullForAnUnknownOne()
        {
            Connector port = NewConnector(1), input = NewConnector(2), output = NewConnector(3);
            var configuration = new SystemConfiguration(new Instrument[0],
                new[] { new ConnectorPath(Direction.Uplink, port), new ConnectorPath(Direction.Downlink, port, input, output) });

            var path = configuration.GetPath((ConnectorId)2, Direction.Downlink);

            Assert.Equal(new[] { port, input }, path.Connectors);
            Assert.Equal(Direction.Downlink, path.Direction);
            Assert.Null(configuration.GetPath((ConnectorId)9, Direction.Downlink));
        }

        [Fact]
        public void GetCablesGain_InterpolatesEachCalibrationFile_AndAddsThemUp()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "1000000000,-2", "2000000000,-4" });
            Connector port = NewConnector(1), input = NewConnector(2), output = NewConnector(3), end = NewConnector(4);
            Join(port, input, file);
            Join(input, output);
            Join(output, end, file);

            var path = new ConnectorPath(Direction.Downlink, port, input, output, end);

            Assert.Equal(-6, path.GetCablesGain(1.5e9), 9);
            Assert.Equal(-8, path.GetCablesGain(3e9), 9);
            File.Delete(file);
        }

        [Fact]
        public void PowerAverage_AveragesLinearPowers()
        {
            Assert.Equal(-12.596, MathUtils.PowerAverage(new[] { -10d, -20d }), 3);
        }
    }
}
