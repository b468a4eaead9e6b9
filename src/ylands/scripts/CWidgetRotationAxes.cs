/*
 * Extends the axis widget for rotation. While a rotate-around-axis tool runs, it shows only the
 * active axis circle and draws two lines from the circle centre: one to the click point and one to
 * that point turned by the angle the tool reports. Start subscribes to the editor's tool start and
 * end events, and the start handler subscribes to the tool's per-update angle event. Each frame it
 * also turns the Y handle and flips the X and Z handles by the camera's quadrant around the
 * widget.
 */
using UnityEngine;
using ylands;

namespace ylands.scripts
{
	public class CWidgetRotationAxes : CWidgetAxes
	{
		private Vector3 _clickPosition;
		private Vector3 _line;
		private AxisType _axisType;
		private Vector3 _originalScale;
		private Mesh _rotationLinesMesh;
		public Material MaterialNoDepthTest;
		bool _showRotationLines = false;

		protected override void Start()
		{
			base.Start();
			CGameModeManager.Instance.EditMode.Editor.OnToolStart += OnRotationStart;
			CGameModeManager.Instance.EditMode.Editor.OnToolEnd += OnRotationEnd;
			_rotationLinesMesh = new Mesh();
			// Placeholder vertices so the mesh exists before the first rotation fills it in.
			_rotationLinesMesh.vertices = new Vector3[3]; // positions will be modified in update
		}

		private void OnRotationStart(Tool tool)
		{
			// Exact type match; subclasses of RotateAroundAxisTool do not enable the rotation
			// lines.
			if (tool.GetType() == typeof(RotateAroundAxisTool))
			{
				RotateAroundAxisTool rotateTool = (RotateAroundAxisTool)tool;
				rotateTool.OnRotationUpdate += OnRotationUpdate;
				// Assumes at least three circles and handles, indexed by AxisType.
				for (int i = 0; i < 3; ++i)
				{
					m_AxesCircle[i].SetActive(i == (int)rotateTool.AxisType);
					m_Axes[i].SetActive(false);
				}
				_clickPosition = rotateTool.ClickPositon;
				_line = _clickPosition - m_AxesCircle[(int)rotateTool.AxisType].gameObject.transform.position;
				// Scale at drag start, used by UpdateScale to rescale _line by the zoom ratio.
				_originalScale = m_Transform.localScale;
				_axisType = rotateTool.AxisType;
				Vector3[] vertices = new[] { m_AxesCircle[(int)rotateTool.AxisType].gameObject.transform.position, _clickPosition, _clickPosition };
				// Two segments sharing vertex 0 (the centre): 0–1 to the click point and 0–2 to
				// the rotated point, which coincide until the first update.
				int[] indices = new[] { 0, 1, 0, 2 };
				_rotationLinesMesh.vertices = vertices;
				_rotationLinesMesh.SetIndices(indices, MeshTopology.Lines, 0);
				_rotationLinesMesh.RecalculateBounds();
				_showRotationLines = true;
			}
		}

		private void OnRotationEnd(Tool tool)
		{
			if (tool.GetType() == typeof(RotateAroundAxisTool))
			{
				RotateAroundAxisTool rotateTool = (RotateAroundAxisTool)tool;
				// Unsubscribing here pairs with the subscription in OnRotationStart.
				rotateTool.OnRotationUpdate -= OnRotationUpdate;
				for (int i = 0; i < 3; ++i)
				{
					m_AxesCircle[i].SetActive(false);
					m_Axes[i].SetActive(true);
				}
				_showRotationLines = false;
			}
		}

		private void OnRotationUpdate(float deltaAngle, Vector3 planeNormal)
		{
			// _line is not changed here, so each call turns the original offset by deltaAngle and
			// re-anchors it at the current circle centre.
			Vector3 newLine = Quaternion.AngleAxis(deltaAngle, planeNormal) * _line + m_AxesCircle[(int)_axisType].gameObject.transform.position;
			Vector3[] vertices = new[] { m_AxesCircle[(int)_axisType].gameObject.transform.position, _clickPosition, newLine };
			_rotationLinesMesh.vertices = vertices;
			_rotationLinesMesh.RecalculateBounds();
		}

		/// <summary>
		/// Example: value -100 gives (-55/90) rounded to -1, then (-1+4)%4 = 3, so 270; value 30
		/// gives 0.83 rounded to 1, so 90.
		/// </summary>
		float RoundTo90Degrees(float value)
		{
			// realized we can just do unsigned calculations, using the '+ 4' trick
			// to get rid of the negatives. (removes those 'nasty' Mathf.Sign()'s)
			// This formula can work with other multiples, such as rounding to the 
			// nearest 180-degrees : "* 180f % 360f"
			return (Mathf.RoundToInt((value + 45) / 90) + 4) % 4 * 90;
		}

		protected override void UpdateScale()
		{
			// Scaling after scaling the overall object
			base.UpdateScale();
			// Ratio of this frame's scale to the last one; going from 2 to 3 scales _line and the
			// click point by 1.5 around the centre.
			Vector3 deltaScale = m_Transform.localScale;
			deltaScale.x /= _originalScale.x;
			deltaScale.y /= _originalScale.y;
			deltaScale.z /= _originalScale.z;
			_line.Scale(deltaScale);
			_clickPosition = _line + m_AxesCircle[(int)_axisType].gameObject.transform.position;
			_originalScale = m_Transform.localScale;
		}

		protected override void Update()
		{
			base.Update();
			if (_showRotationLines)
			{
				// DrawMesh draws for the current frame only, so it must run every Update while the
				// lines are shown.
				Graphics.DrawMesh(_rotationLinesMesh, Vector3.zero, Quaternion.identity, MaterialNoDepthTest, 0);
			}
		}

		protected override void UpdateAccordingCamera()
		{
			// Camera direction and widget forward are flattened onto the horizontal plane before
			// taking the signed angle around up.
			Vector3 cameraToGizmo = (g.CameraMgr.activeCameraTr.position - m_Transform.position);
			cameraToGizmo.y = 0;
			cameraToGizmo.Normalize();
			Vector3 gizmoForward = m_Transform.forward;
			gizmoForward.y = 0;
			gizmoForward.Normalize();
			float angle = CTools.AngleSigned(cameraToGizmo, gizmoForward, Vector3.up);
			// Example: angle 100 gives 145/90 = 1.61, rounded to 2, so q = 2; angle -100 gives q =
			// 3.
			int q = (Mathf.RoundToInt((angle + 45) / 90) + 4) % 4; // from -1/0/1/2 to 0/1/2/3
			Vector3 yAxisEuler = m_OriginalRotation[1].eulerAngles;
			yAxisEuler.y = -q * 90;
			m_Axes[1].transform.localEulerAngles = yAxisEuler;
			m_Axes[1].transform.localRotation = m_Axes[1].transform.localRotation;

			// X keeps its start rotation in quadrants 0 and 1 and is turned 180° about up in 2 and
			// 3; Z is turned in 1 and 2.
			if (q == 0 || q == 1)
			{
				m_Axes[0].transform.localRotation = m_OriginalRotation[0];
			}
			else
			{
				m_Axes[0].transform.localRotation = Quaternion.AngleAxis(180, Vector3.up) * m_OriginalRotation[0];
			}

			if (q == 0 || q == 3)
			{
				m_Axes[2].transform.localRotation = m_OriginalRotation[2];
			}
			else
			{
				m_Axes[2].transform.localRotation = Quaternion.AngleAxis(180, Vector3.up) * m_OriginalRotation[2];
			}
		}
	}
}
