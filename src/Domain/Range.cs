using System;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// Range checks on comparable values.
    /// </summary>
    public static class Range<T> where T : IComparable<T>
    {
        /// <summary>Whether <paramref name="value"/> lies in [<paramref name="min"/>, <paramref name="max"/>].</summary>
        public static bool IsIn(T value, T min, T max)
        {
            return min.CompareTo(value) <= 0 && value.CompareTo(max) <= 0;
        }
    }
}
