// Stand-in for the platform's trace manager, which can't be had here.
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Logging
{
    /// <summary>
    /// Creates the trace sources that the library logs to.
    /// </summary>
    public static class TraceManager
    {
        public static TraceSource Create(string name)
        {
            return new TraceSource(name);
        }
    }
}
