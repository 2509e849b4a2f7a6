namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// A signal to be generated or received at a connector.
    /// </summary>
    public class Signal
    {
        public string Name { get; set; }

        public Direction Direction { get; set; }

        public double TargetFrequency { get; set; }

        public double FrequencyOffset { get; set; }

        public double FinalPower { get; set; }

        public double SourceFrequency { get; set; }

        public double SourcePower { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return Name;
        }
    }
}
