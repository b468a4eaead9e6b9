// Stand-in for the planar mirror reflection script (MirrorReflection): a component that renders
// no reflection; the game only finds and removes it.
using UnityEngine;

public class MirrorReflection : MonoBehaviour
{
}
