// Stand-in for Bolt.NetworkTransform: the engine transform that a state's transform property
// follows; the owner's position and rotation are read from it.
using UnityEngine;

namespace Bolt
{
    public class NetworkTransform
    {
        public Transform Simulate { get; internal set; }
        public Transform Render { get; internal set; }

        public Vector3 Position { get { return Simulate != null ? Simulate.position : Vector3.zero; } }
        public Quaternion Rotation { get { return Simulate != null ? Simulate.rotation : Quaternion.identity; } }

        public void SetTransforms(Transform simulate, Transform render)
        {
            Simulate = simulate;
            Render = render;
        }

        public void ChangeTransforms(Transform simulate) { Simulate = simulate; }
    }
}
