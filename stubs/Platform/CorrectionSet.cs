// Stand-in for the platform's correction set, which can't be had here.
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// A named set of internal corrections.
    /// </summary>
    public class CorrectionSet
    {
        public CorrectionSet(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            return Name;
        }
    }
}
