/*
 * Holds transforms set in the editor that ShipScript reads.
 */
using UnityEngine;

namespace ylands
{
    public class ShipScriptData : MonoBehaviour
    {
        public Transform[] LadderPositions;
        /// <summary>
        /// Index 0 is shown at full HP and the last entry once the boat is dead.
        /// </summary>
        public Transform[] HullDamageTransforms;
    }
}
