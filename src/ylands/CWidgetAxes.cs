/*
 * Keeps a set of axis handles aligned to the world or to the parent, rescales itself each frame so
 * it keeps a steady size on screen, and maps a picked handle object back to its axis. Start caches
 * the handle transforms and their starting local rotations, and later steps read these arrays.
 * Update resets the rotation, then runs the camera hook and then the scale step, in that order.
 * The camera hook is empty here and subclasses fill it in. EnableAxis swaps a full handle for its
 * small counterpart.
 */
using UnityEngine;

namespace ylands
{
	public class CWidgetAxes : MonoBehaviour
	{
		public enum AxisType
		{
			AXIS_X,
			AXIS_Y,
			AXIS_Z,
			NONE
		}

		public bool LocalCoordinateSystem { get; set; }

		public GameObject[] m_Axes;

		public GameObject[] m_AxesSmall;
		public GameObject[] m_AxesCircle;
		protected Quaternion[] m_OriginalRotation;
		protected Transform[] m_AxesTransform;
		protected Transform[] m_AxesSmallTransform;
		protected Quaternion[] m_AxesInverseTransform;
		protected Transform m_Transform;
		protected Transform m_ChildTransform;

		protected virtual void Start()
		{
			m_Transform = transform;

			// Only the first child is cached; the loop breaks after one pass.
			foreach (Transform child in m_Transform)
			{
				m_ChildTransform = child;
				break;
			}

			m_OriginalRotation = new Quaternion[m_Axes.Length];
			m_AxesTransform = new Transform[m_Axes.Length];
			m_AxesInverseTransform = new Quaternion[m_Axes.Length];

			for (int i = 0; i < m_AxesTransform.Length; ++i)
			{
				m_AxesTransform[i] = m_Axes[i].transform;
				m_OriginalRotation[i] = m_AxesTransform[i].localRotation;
				// Starts as identity; subclasses overwrite it when they flip a handle.
				m_AxesInverseTransform[i] = Quaternion.identity;
			}

			m_AxesSmallTransform = new Transform[m_AxesSmall.Length];

			for (int i = 0; i < m_AxesSmallTransform.Length; ++i)
			{
				// Small handles may be left unassigned, and their transform slot then stays null.
				if (m_AxesSmall[i])
				{
					m_AxesSmallTransform[i] = m_AxesSmall[i].transform;
				}
			}
		}

		protected virtual void Update()
		{
			if (LocalCoordinateSystem)
			{
				m_Transform.localRotation = Quaternion.identity;
			}
			else
			{
				m_Transform.rotation = Quaternion.identity;
			}

			UpdateAccordingCamera();
			UpdateScale();
		}

		protected virtual void UpdateAccordingCamera()
		{
		}

		/// <summary>
		/// Passing true shows the full handle and hides the small one, and false does the reverse;
		/// any exception, such as an out-of-range index, is caught and logged with which arrays or
		/// entries were null.
		/// </summary>
		public void EnableAxis(int axis, bool enable)
		{
			try
			{
				m_Axes[axis].SetActive(enable);
				if (m_AxesSmall[axis])
				{
					m_AxesSmall[axis].SetActive(enable == false);
				}
			}
			catch (System.Exception ex)
			{
				string debug = (m_Axes == null).ToString();
				if (m_Axes != null)
				{
					debug += " A " + (m_Axes[axis] == null);
				}
				debug += (m_AxesSmall == null).ToString();
				if (m_AxesSmall != null)
				{
					debug += " AS " + (m_AxesSmall[axis] == null);
				}
				Debug.Log("This should not happen:" + debug + " " + ex.Message + " " + ex.StackTrace);
			}
		}

		protected virtual void UpdateScale()
		{
			if (g.CameraMgr == null || g.CameraMgr.activeCamera == null)
			{
				return;
			}

			var c = g.Camera;

			// Zooming
			Vector3 p1 = c.WorldToScreenPoint(m_Transform.position);
			// p2 is 100 pixels above p1 at the same depth, so the world distance between their
			// unprojections is the world size of 100 pixels; if that is 0.5 units, mag is 2.
			Vector3 p2 = new Vector3(p1.x, p1.y + 100f, p1.z);

			Vector3 p1p = c.ScreenToWorldPoint(p1);
			Vector3 p2p = c.ScreenToWorldPoint(p2);

			// These values normally inncrease with fov and resolution, and decrease with distance
			var mag = (p1p - p2p).magnitude * 4f;

			Vector3 widgetScale = Vector3.one * mag * CvarGfxScreenResolutionScale.Value;

			// This makes sure the widget gets unstretched because of the parent object's scale
			widgetScale.x /= base.transform.parent.localScale.x;
			widgetScale.y /= base.transform.parent.localScale.y;
			widgetScale.z /= base.transform.parent.localScale.z;

			m_Transform.localScale = widgetScale;
		}

		/// <summary>
		/// Linear search by reference; the handle's world-space left direction is the axis vector,
		/// and the array index is cast to AxisType, so element order must be X, Y, Z.
		/// </summary>
		public bool GetVector(GameObject gameObject, out Vector3 vector, out AxisType type)
		{
			GameObject myGameObject = null;
			int axisIndex = -1;

			for (int i = 0; i < m_Axes.Length; ++i)
			{
				if (gameObject == m_Axes[i])
				{
					myGameObject = m_Axes[i];
					axisIndex = i;
					break;
				}
			}

			if (myGameObject == null)
			{
				vector = Vector3.zero;
				type = AxisType.NONE;
				return false;
			}

			vector = myGameObject.transform.rotation * Vector3.left;
			type = (AxisType) axisIndex;
			return true;
		}
	}
}
