using System;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The direction of a signal or a path.
    /// </summary>
    [Flags]
    public enum Direction
    {
        None = 0,
        Downlink = 1,
        Uplink = 2,
        Loopback = 4
    }
}
