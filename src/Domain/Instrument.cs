using System.Collections.Generic;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// An instrument entry of the system configuration, with its connectors.
    /// </summary>
    public abstract class Instrument
    {
        public List<Connector> Connectors { get; } = new List<Connector>();
    }
}
