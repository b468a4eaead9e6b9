/*
 * Keeps a singleton axis-selection gizmo hidden until Show attaches it to a build object. While
 * enabled, LateUpdate moves it to that object's position each frame, and ChangeAxis turns its
 * pivot to a fixed rotation per axis. Show must run first, because LateUpdate reads the transform
 * that Show stores.
 */
using UnityEngine;
using UnityEngine.Assertions;
using ylands;

namespace ylands
{
	//used in build mode menu for Position/Rotation axis selection
	public class CGUITransAxisGizmo : CSingleton<CGUITransAxisGizmo>
	{
		private Transform m_GizmoPivotTr;
		private Transform m_BuildObjectTr;

		public enum ERotationAxis { X, Y, Z }
		
		private ERotationAxis m_CurrentRotationAxe = ERotationAxis.Y;

		/// <summary>
		/// Indexed by ERotationAxis cast to int, so the entries must stay in X, Y, Z enum order.
		/// </summary>
		private Vector3[] m_Rotations = new Vector3[]
		{
			new Vector3(-90, -180, 0), //X
			new Vector3(0, 90, 90), //Y
			new Vector3(-90, 90, 0), //Z
		};
			

		void Awake()
		{
			SingletonInit(this, true, true);
			
			// Starts inactive and disabled, so LateUpdate cannot run before Show sets the followed
			// transform.
			gameObject.SetActive(false);
			enabled = false;

			m_GizmoPivotTr = transform.FindChild("RotPivot");
			if (m_GizmoPivotTr == null)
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
			enabled = true;
			
			m_BuildObjectTr = parentTr;
			gameObject.SetActive(true);
			
			Transform wrongLayerObject = m_GizmoPivotTr.GetChild(0);
			if (wrongLayerObject != null)
			{
				wrongLayerObject.gameObject.layer = LayerMask.NameToLayer("Default");
			}

			RefreshRotation();
		}
		
		public void Hide()
		{
			enabled = false;
			gameObject.SetActive(false);
		}

		private void RefreshRotation()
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
			transform.position = m_BuildObjectTr.position;
		}
	}
}
