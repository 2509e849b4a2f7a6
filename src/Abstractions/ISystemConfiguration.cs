using System;
using System.Collections.Generic;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// The instruments of the system and the connector paths between them.
    /// </summary>
    public interface ISystemConfiguration
    {
        /// <summary>The path of <paramref name="direction"/> that holds the connector, cut after it; null when there is none.</summary>
        ConnectorPath GetPath(ConnectorId connector, Direction direction);

        /// <summary>Whether an instrument of type <typeparamref name="T"/> is configured.</summary>
        bool Has<T>() where T : Instrument;

        /// <summary>The connectors of all instruments.</summary>
        IEnumerable<Connector> GetConnectors();

        /// <summary>The connectors of the instruments of type <typeparamref name="T"/>.</summary>
        IEnumerable<Connector> GetConnectors<T>() where T : Instrument;

        /// <summary>The first connector of an instrument of type <typeparamref name="T"/> that matches; null when none does.</summary>
        Connector FindConnector<T>(Func<Connector, bool> predicate) where T : Instrument;

        /// <summary>The first instrument of type <typeparamref name="T"/> that matches; null when none does.</summary>
        T Find<T>(Func<T, bool> predicate) where T : Instrument;
    }
}
