using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The connectors that a signal passes in one direction, from the RF port that no component
    /// owns to the connector asked for.
    /// </summary>
    public class ConnectorPath
    {
        public ConnectorPath(Direction direction, params Connector[] connectors)
        {
            Direction = direction;
            Connectors = connectors.ToList();
        }

        public Direction Direction { get; }

        public List<Connector> Connectors { get; }

        /// <summary>The cables that join two connectors of the path.</summary>
        public List<Cable> Cables => Connectors.SelectMany(c => c.Cables).Where(c => Connectors.Contains(c.OutConnector)).ToList();

        /// <summary>The sum of the gains that the calibrated cables of the path give at <paramref name="frequency"/>.</summary>
        public double GetCablesGain(double frequency)
        {
            return Cables.Where(c => !string.IsNullOrEmpty(c.CalibrationFile)).Sum(c => GetCalibratedGain(c.CalibrationFile, frequency));
        }

        /// <summary>
        /// Reads a calibration file of <c>frequency_Hz,gain_dB</c> lines, ordered by frequency, and
        /// interpolates it linearly; outside its points, the nearest point's gain is given.
        /// </summary>
        private static double GetCalibratedGain(string calibrationFile, double frequency)
        {
            var points = File.ReadLines(calibrationFile)
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(line => line.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .ToList();
            int above = points.FindIndex(p => p[0] >= frequency);
            if (above <= 0)
            {
                return points[above == 0 ? 0 : points.Count - 1][1];
            }

            double[] low = points[above - 1], high = points[above];
            return low[1] + (high[1] - low[1]) * (frequency - low[0]) / (high[0] - low[0]);
        }
    }
}
