/*
 * Shows a rotation-axis gizmo that follows a build object. Show stores the object's transform and
 * reveals the gizmo, and ChangeAxis picks one of three preset pivot orientations. LateUpdate then
 * copies the object's position every frame until Hide.
 */
using UnityEngine;

namespace ylands
{
    public class CGUIRotAxisGizmo : CSingleton<CGUIRotAxisGizmo>
    {
        Transform m_GizmoPivotTr;
        Transform m_BuildObjectTr;

        public enum ERotationAxis
        {
            X,
            Y,
            Z
        }

        ERotationAxis m_CurrentRotationAxe = ERotationAxis.Y;

        /// <summary>
        /// Indexed by the ERotationAxis value, so the entries must stay in X, Y, Z order; Y leaves
        /// the pivot unrotated.
        /// </summary>
        Vector3[] m_Rotations = new Vector3[]
        {
            new Vector3(-90,90,0),  // X
            Vector3.zero,           // Y
            new Vector3(-90,-180,0) // Z
        };

        void Awake()
        {
            SingletonInit(this, true, true);

            // Starting hidden and disabled keeps LateUpdate from reading m_BuildObjectTr before
            // Show has set it.
            gameObject.SetActive(false);
            enabled = false;

            m_GizmoPivotTr = transform.FindChild("RotPivot");
            if (!m_GizmoPivotTr)
            {
                CDebug.Log("Error: couldn't find rotation pivot for Axis Gizmo");
            }
        }

        void OnDestroy()
        {
            SingletonDestroy();
        }

        public void Show(Transform parentTr)
        {
            m_BuildObjectTr = parentTr;
            RefreshRotation();

            var axis = m_GizmoPivotTr.GetChild(0);
            if (axis)
            {
                axis.gameObject.layer = LayerMask.NameToLayer("Default");
            }

            gameObject.SetActive(true);
            enabled = true;
        }

        public void Hide()
        {
            enabled = false;
            gameObject.SetActive(false);
        }

        void RefreshRotation()
        {
            m_GizmoPivotTr.localEulerAngles = m_Rotations[(int)m_CurrentRotationAxe];
        }

        public void ChangeAxis(ERotationAxis currentAxis)
        {
            m_CurrentRotationAxe = currentAxis;
            RefreshRotation();
        }

        void LateUpdate()
        {
            // Only the position is copied, so the gizmo keeps its own orientation while following
            // the object.
            transform.position = m_BuildObjectTr.position;
        }
    }
}
