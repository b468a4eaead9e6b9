using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Defines parameters causing behavior in the case of a human getting closer to some animal.
    /// </summary>
    [DataVersion(0)]
    public struct MeetingHumanFarContact
    {
        /// <summary>
        /// Maximum distance of human from animal at which the animal to respond.
        /// </summary>
        public float distanceAwake;

        /// <summary>
        /// Maximum distance of human from animal at which sleeping animal to wake up.
        /// </summary>
        public float distanceSleeping;
    }
}
