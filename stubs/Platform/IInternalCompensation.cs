// Stand-in for the platform's internal compensation interface, which can't be had here.
using System.Collections.Generic;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// The internal compensation of the instrument: its state, the correction sets active on each
    /// port and their profiles.
    /// </summary>
    public interface IInternalCompensation
    {
        /// <summary>Whether the internal compensation is on.</summary>
        bool GetSystemState();

        /// <summary>The correction sets active on <paramref name="port"/>.</summary>
        List<CorrectionSet> PortActiveCSetsGet(uint port);

        /// <summary>The profile of <paramref name="port"/> in <paramref name="direction"/>.</summary>
        /// <exception cref="System.ArgumentException">The port has no profile in that direction.</exception>
        ProfileData GetProfileData(uint port, PortDirection direction);
    }
}
