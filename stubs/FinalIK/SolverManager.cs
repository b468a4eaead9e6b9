// Stand-in for RootMotion.SolverManager: the base of the IK components; no pose is solved here.
using UnityEngine;

namespace RootMotion
{
    public class SolverManager : MonoBehaviour
    {
    }
}
