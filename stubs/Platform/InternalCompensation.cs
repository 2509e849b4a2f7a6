// Stand-in for the platform's internal compensation, which can't be had here: it holds what it is given.
using System;
using System.Collections.Generic;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// An <see cref="IInternalCompensation"/> that answers from the state, active sets and profiles set on it.
    /// </summary>
    public class InternalCompensation : IInternalCompensation
    {
        public bool SystemState { get; set; }

        /// <summary>The active correction sets by port.</summary>
        public Dictionary<uint, List<CorrectionSet>> ActiveCorrectionSets { get; } = new Dictionary<uint, List<CorrectionSet>>();

        /// <summary>The profiles by port and direction.</summary>
        public Dictionary<(uint Port, PortDirection Direction), ProfileData> Profiles { get; } = new Dictionary<(uint, PortDirection), ProfileData>();

        /// <inheritdoc />
        public bool GetSystemState()
        {
            return SystemState;
        }

        /// <inheritdoc />
        public List<CorrectionSet> PortActiveCSetsGet(uint port)
        {
            return ActiveCorrectionSets.TryGetValue(port, out var sets) ? sets : new List<CorrectionSet>();
        }

        /// <inheritdoc />
        public ProfileData GetProfileData(uint port, PortDirection direction)
        {
            return Profiles.TryGetValue((port, direction), out var profile)
                ? profile
                : throw new ArgumentException($"Port {port} has no {direction} profile.", nameof(port));
        }
    }
}
