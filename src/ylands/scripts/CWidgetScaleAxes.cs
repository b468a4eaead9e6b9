/*
 * Scale widget variant that, every frame, flips each axis handle and its small counterpart by 180°
 * depending on where the camera sits, and records the flip in m_AxesInverseTransform. X and Z flip
 * by the camera's horizontal quadrant, computed as in the rotation widget. Y flips about the left
 * axis when the camera is below the widget.
 */
using UnityEngine;
using ylands;

namespace ylands.scripts
{
	public class CWidgetScaleAxes : CWidgetAxes
	{

		protected override void UpdateAccordingCamera()
		{
			Vector3 cameraToGizmo = (g.CameraMgr.activeCameraTr.position - m_Transform.position);
			cameraToGizmo.y = 0;
			cameraToGizmo.Normalize();
			Vector3 gizmoForward = m_Transform.forward;
			gizmoForward.y = 0;
			gizmoForward.Normalize();
			float angle = CTools.AngleSigned(cameraToGizmo, gizmoForward, Vector3.up);
			int q = (Mathf.RoundToInt((angle + 45) / 90) + 4) % 4; // from -1/0/1/2 to 0/1/2/3

			// X keeps its start rotation in quadrants 0 and 3 and flips in 1 and 2; Z further down
			// keeps it in 0 and 1.
			if (q == 0 || q == 3)
			{
				var axesSmallTransform = m_AxesSmall[0].transform;
                var localRotation = m_OriginalRotation[0];
				m_Axes[0].transform.localRotation = localRotation;
				// The small handle gets the same rotation, so here every m_AxesSmall entry for
				// axes 0–2 must be assigned.
				axesSmallTransform.localRotation = localRotation;
				m_AxesInverseTransform[0] = Quaternion.identity;
			}
			else
			{
				var axesSmallTransform = m_AxesSmall[0].transform;
                var localRotation = Quaternion.AngleAxis(180, Vector3.up) * m_OriginalRotation[0];
				m_Axes[0].transform.localRotation = localRotation;
				axesSmallTransform.localRotation = localRotation;
				// Records the inverse of the applied flip; it stays identity when the handle is
				// unflipped.
				m_AxesInverseTransform[0] = Quaternion.Inverse(Quaternion.AngleAxis(180, Vector3.up));
			}

			if (q == 0 || q == 1)
			{
				var axesSmallTransform = m_AxesSmall[2].transform;
                var localRotation = m_OriginalRotation[2];
				m_Axes[2].transform.localRotation = localRotation;
				axesSmallTransform.localRotation = localRotation;
				m_AxesInverseTransform[2] = Quaternion.identity;
			}
			else
			{
				var axesSmallTransform = m_AxesSmall[2].transform;
                var localRotation = Quaternion.AngleAxis(180, Vector3.up) * m_OriginalRotation[2];
				m_Axes[2].transform.localRotation = localRotation;
				axesSmallTransform.localRotation = localRotation;
				m_AxesInverseTransform[2] = Quaternion.Inverse(Quaternion.AngleAxis(180, Vector3.up));
			}

			// A camera exactly level with the widget counts as above and leaves Y unflipped.
			if ((g.CameraMgr.activeCameraTr.position.y - m_Transform.position.y) >= 0)
			{
				var axesSmallTransform = m_AxesSmall[1].transform;
                var localRotation = m_OriginalRotation[1];
				m_Axes[1].transform.localRotation = localRotation;
				axesSmallTransform.localRotation = localRotation;
				m_AxesInverseTransform[1] = Quaternion.identity;
			}
			else
			{
				var axesSmallTransform = m_AxesSmall[1].transform;
                var localRotation = Quaternion.AngleAxis(180, Vector3.left) * m_OriginalRotation[1];
				m_Axes[1].transform.localRotation = localRotation;
				axesSmallTransform.localRotation = localRotation;
				m_AxesInverseTransform[1] = Quaternion.Inverse(Quaternion.AngleAxis(180, Vector3.left));
			}
		}
	}
}
