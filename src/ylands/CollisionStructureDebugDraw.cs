/*
 * Component that forwards Unity's gizmo drawing to the collision structure instance.
 */
using UnityEngine;

namespace ylands
{
    public class CollisionStructureDebugDraw : MonoBehaviour
    {
        public void OnDrawGizmos()
        {
            CCollisionStructure.Instance.OnDrawGizmos();
        }
    }
}
