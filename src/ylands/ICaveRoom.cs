using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A cave room, internal to this assembly, that can hand out joints for further cave parts.
    /// </summary>
    internal interface ICaveRoom
    {
        /// <summary>
        /// Gets the containing blocks [with block sizes].
        /// </summary>
        /// <param name="blockSizes">The block sizes.</param>
        /// <param name="outBlocks">The containing blocks.</param>
        void GetContainingBlocks(Vector3 blockSizes, HashSet<VectorI3> outBlocks);

        /// <summary>
        /// Creates one random joint on the room, owned by the given blueprint.
        /// </summary>
        CaveJoint GenerateRandomJoint(FastRandom random, CaveBlueprintShape ownerBlueprint);

        bool ContainsPoint(Vector3 point);
    }
}
