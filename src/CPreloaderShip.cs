/*
 * Bobs the object up and down around its starting local y, following the sine of an angle that
 * grows by m_Speed degrees per second.
 */
using UnityEngine;

public class CPreloaderShip : MonoBehaviour
{
	public float m_Speed = 200.0f;
	public float m_MaxUpAndDown = 1.0f;
	/// <summary>
	/// Degrees-to-radians factor (pi/180), since Mathf.Sin takes radians.
	/// </summary>
	private float m_ToDegrees = 0.017453292f;
	private float m_InitY;
	public float m_Angle;

	private void Awake()
	{
		m_InitY = transform.localPosition.y;
	}

	private void Update ()
	{
		m_Angle += m_Speed * Time.deltaTime;
		if ( m_Angle > 360) m_Angle -= 360;

		Vector3 pos = transform.localPosition;
	
		// With m_MaxUpAndDown 1, an angle of 90 puts the object 1 unit above m_InitY and 270 puts
		// it 1 unit below.
		pos.y = m_InitY + m_MaxUpAndDown * Mathf.Sin(m_Angle * m_ToDegrees);
		
		transform.localPosition = pos;
	}
}
