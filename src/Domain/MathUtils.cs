using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// Power arithmetic.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>The mean of the linear powers of the given dBm values, back in dBm.</summary>
        public static double PowerAverage(IEnumerable<double> powers)
        {
            return 10 * Math.Log10(powers.Average(p => Math.Pow(10, p / 10)));
        }
    }
}
