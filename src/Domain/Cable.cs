namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// A cable from one connector to another.
    /// </summary>
    public class Cable
    {
        /// <summary>The connector at the far end of the cable.</summary>
        public Connector OutConnector { get; set; }

        /// <summary>The calibration file of the cable; empty when the cable is not calibrated.</summary>
        public string CalibrationFile { get; set; } = string.Empty;
    }
}
