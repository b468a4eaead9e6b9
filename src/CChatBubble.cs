/*
 * Keeps a bubble placed 1.5 units above the transform that was its parent at Start, and each frame
 * sets its rotation to the active camera's rotation turned 180 degrees about Y. The object
 * deactivates itself in Awake. WaitLoop waits for the given time and then calls Hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands;

public class CChatBubble : MonoBehaviour
{
	public CChatBubble()
	{

	}

	void Awake()
	{
		m_Transform = transform;

		gameObject.SetActive( false );
	}

	public void ShowText( string text, float time = 5.0f)
	{
	}

    public void Hide()
	{
		// The flag guard means repeated Hide calls start the hide coroutine once, not once per
		// call.
		if( !m_Shown )
			return;

		m_Shown = false;
		StartCoroutine( HideText() );
	}

	void StopTweens()
	{
	}

	IEnumerator WaitLoop( float time )
	{
		yield return YieldersUtil.WaitForSeconds( time );

		Hide();
	}

	IEnumerator HideText()
	{
		yield break;
	}

	void Start()
	{
		m_TargetTransform = transform.parent;
	}

	void LateUpdate()
	{
		// The target is read only in Start, so a bubble with no parent at that moment is never
		// moved.
		if (m_TargetTransform == null)
		{
			return;
		}

		m_Transform.position = m_TargetTransform.position + Vector3.up * 1.5f ;
		m_Transform.rotation = ylands.g.CameraMgr.activeCameraTr.rotation * Quaternion.Euler( 0, 180, 0 );
	}

	private Transform m_Transform;
	private Transform m_TargetTransform;
	private bool m_Shown = false;
}
