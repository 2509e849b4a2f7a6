/*
 * Holds the instrument entries and connector paths of the system, copied into lists when it is
 * built, and answers lookups on them. GetPath returns a new path that runs up to the asked
 * connector, taken from the first path of the asked direction that holds it. The other methods
 * filter the entries by their type, so a HeadMock entry does not count as a Head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The instruments of the system and the paths, one per external connector and direction,
    /// that lead to them.
    /// </summary>
    public class SystemConfiguration : ISystemConfiguration
    {
        private readonly List<Instrument> instruments;
        private readonly List<ConnectorPath> paths;

        public SystemConfiguration(IEnumerable<Instrument> instruments, IEnumerable<ConnectorPath> paths)
        {
            this.instruments = instruments.ToList();
            this.paths = paths.ToList();
        }

        /// <inheritdoc />
        public ConnectorPath GetPath(ConnectorId connector, Direction direction)
        {
            // The flag is compared with ==, so a combined value such as Downlink | Uplink matches
            // only a path declared with that same value.
            foreach (var path in paths.Where(p => p.Direction == direction))
            {
                int index = path.Connectors.FindIndex(c => c.Id == connector);
                if (index >= 0)
                {
                    // For headIn on the head's downlink path the index is 3, giving rfPort,
                    // propsimIn, propsimOut and headIn. The cut path's Cables then leaves out
                    // cables to later connectors.
                    return new ConnectorPath(direction, path.Connectors.Take(index + 1).ToArray());
                }
            }
            // Null is returned when no path of this direction holds the connector, as with an
            // uplink lookup on the CIU connector.
            return null;
        }

        /// <inheritdoc />
        public bool Has<T>() where T : Instrument
        {
            return instruments.OfType<T>().Any();
        }

        /// <inheritdoc />
        public IEnumerable<Connector> GetConnectors()
        {
            return instruments.SelectMany(i => i.Connectors);
        }

        /// <inheritdoc />
        public IEnumerable<Connector> GetConnectors<T>() where T : Instrument
        {
            return instruments.OfType<T>().SelectMany(i => i.Connectors);
        }

        /// <inheritdoc />
        public Connector FindConnector<T>(Func<Connector, bool> predicate) where T : Instrument
        {
            return GetConnectors<T>().FirstOrDefault(predicate);
        }

        /// <inheritdoc />
        public T Find<T>(Func<T, bool> predicate) where T : Instrument
        {
            return instruments.OfType<T>().FirstOrDefault(predicate);
        }
    }
}
