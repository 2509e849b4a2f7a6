/*
 * Picks the connector at which a path should be configured: the given id must be in the path, be
 * marked external and not belong to a HeadMock. In every other case it logs a warning and returns
 * null, and a null path throws ArgumentNullException.
 */
using System.Diagnostics;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.InstrumentServices.RFManager
{
    internal static class SystemConfigExtensions
    {
        private static TraceSource Logger = TraceManager.Create("ConfigurationManager");

        public static Connector GetExternalConnector(this ISystemConfiguration systemConfig, ConnectorId connector, ConnectorPath path)
        {
            if (path == null)
            {
                throw new System.ArgumentNullException(nameof(path));
            }

            Connector input = path.Connectors.FirstOrDefault(c => c.Id == connector);
            if (input == null)
            {
                Logger.Warning($"Connector {connector} cannot be found in {path}");
            }
            else if (!input.External)
            {
                Logger.Warning($"Connector {connector} is not external in {path}");
                input = null;
            }
            else if (systemConfig.GetConnectors<HeadMock>().Select(c => c.Id).Contains(connector))
            {
                Logger.Warning($"Mocked connector {connector} in {path}");
                input = null;
            }
            return input;
        }


    }
}
