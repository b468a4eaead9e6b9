/*
 * Every frame, projects this object's local x and y as a screen point at depth m_Z through the
 * world camera and moves the pivot to that world position.
 */
using UnityEngine;

public class CPreloaderContentPositioner : MonoBehaviour {
	
	public Transform m_ContentTransformPivot;
	public Camera m_GUICamera;
	public Camera m_WorldCamera;

	public float m_Z;
	
	private void Update()
	{
		Vector3 pos = m_WorldCamera.ScreenToWorldPoint(new Vector3(transform.localPosition.x, transform.localPosition.y, m_Z));
		m_ContentTransformPivot.position = pos;
	}
}
