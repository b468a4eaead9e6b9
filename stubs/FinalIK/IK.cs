// Stand-in for the FinalIK components (RootMotion.FinalIK.AimIK, BipedIK, LimbIK, Grounder,
// GrounderQuadruped, IKSolverAim): they hold the values set on them and move no bones.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolverAim
    {
        public Vector3 IKPosition;
        public float IKPositionWeight = 1f;
    }

    public class AimIK : SolverManager
    {
        public IKSolverAim solver = new IKSolverAim();
    }

    public class BipedIK : SolverManager
    {
    }

    public class LimbIK : SolverManager
    {
    }

    public class Grounder : MonoBehaviour
    {
        public float weight = 1f;
    }

    public class GrounderQuadruped : Grounder
    {
    }
}
