// Stand-in for the platform's logging extensions, which can't be had here.
using System.Diagnostics;

namespace Keysight.Uxm.Platform.Logging
{
    /// <summary>
    /// Logs a message at one level.
    /// </summary>
    public static class TraceSourceExtensions
    {
        public static void Debug(this TraceSource source, string message)
        {
            source.TraceEvent(TraceEventType.Verbose, 0, message);
        }

        public static void Info(this TraceSource source, string message)
        {
            source.TraceEvent(TraceEventType.Information, 0, message);
        }

        public static void Warning(this TraceSource source, string message)
        {
            source.TraceEvent(TraceEventType.Warning, 0, message);
        }
    }
}
