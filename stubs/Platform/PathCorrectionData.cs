// Stand-in for the platform's path correction data, which can't be had here.
using System;
using System.Linq;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// The gain of a path at points ordered by frequency.
    /// </summary>
    public class PathCorrectionData
    {
        private readonly (double Frequency, double Gain)[] points;

        public PathCorrectionData(params (double Frequency, double Gain)[] points)
        {
            this.points = points;
        }

        /// <summary>
        /// Interpolates the gain linearly between the points; the stand-in knows no other way, so
        /// <paramref name="linear"/> changes nothing.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The frequency is outside the points.</exception>
        public double InterpolateGain(double frequency, bool linear)
        {
            if (points.Length == 0 || frequency < points[0].Frequency || frequency > points[^1].Frequency)
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), $"{frequency} Hz is outside the correction data.");
            }

            int above = Array.FindIndex(points, p => p.Frequency >= frequency);
            if (above == 0)
            {
                return points[0].Gain;
            }

            var (low, high) = (points[above - 1], points[above]);
            return low.Gain + (high.Gain - low.Gain) * (frequency - low.Frequency) / (high.Frequency - low.Frequency);
        }
    }
}
