/*
 * Holds a model's port transforms and the port angle constraint that EnergyNetworkNode reads.
 */
using UnityEngine;

namespace ylands
{
    public class EnergyPortScript : MonoBehaviour
    {
        public Transform[] Ports;
        public PortAngleConstraint _angleConstraint = PortAngleConstraint.ANGLE_120;
    }
}
