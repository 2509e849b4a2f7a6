using System.Collections.Generic;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// A connector of an instrument, or an RF port, with the cables leaving it.
    /// </summary>
    public class Connector
    {
        public ConnectorId Id { get; set; }

        public ConnectorType Type { get; set; }

        public bool External { get; set; }

        /// <summary>Whether the spectrum is inverted on the way to this connector.</summary>
        public bool SpectrumInversion { get; set; }

        /// <summary>The cables leaving this connector.</summary>
        public List<Cable> Cables { get; } = new List<Cable>();
    }
}
