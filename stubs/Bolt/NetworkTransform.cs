// Stand-in for Bolt.NetworkTransform: the engine transform that a state's transform property
// follows; the owner sends its position and rotation, a replica's is set to what arrives.
using UnityEngine;

namespace Bolt
{
    public class NetworkTransform
    {
        internal Transform Simulate;
    }
}
