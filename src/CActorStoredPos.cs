/*
 * Empty MonoBehaviour marker that also runs in edit mode and holds no state.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CActorStoredPos : MonoBehaviour
{
}
