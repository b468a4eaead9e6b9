using System.Linq;
using System.Runtime.CompilerServices;
using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Defines parameters causing behavior in the case of a human getting closer to some animal.
    /// </summary>
    [DataVersion(0)]
    public struct MeetingHumanCloseContact
    {
        /// <summary>
        /// Maximum distance of human from animal at which the animal to respond.
        /// </summary>
        public float distanceAwake;

        /// <summary>
        /// Probability of change to different state.
        /// </summary>
        public StatePercentage[] transitions;
    }
}
