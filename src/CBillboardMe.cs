/*
 * Keeps the parent object facing the active camera and, when KeepSize is set, scales the parent so
 * it keeps a constant on-screen size. A single coroutine, started on enable and stopped on
 * disable, alternates each frame between turning toward the camera and rescaling.
 */
using System.Collections;
using UnityEngine;
using ylands;

public class CBillboardMe : MonoBehaviour
{
	public bool KeepSize = true;

	private Transform _transform;
	private IEnumerator coroutine;
	public void OnEnable()
    {
		if (coroutine == null)
		{
			_transform = transform;
			coroutine = UpdateBillboard();
			StartCoroutine(coroutine);
		}
	}

	public void OnDisable()
    {
		// The parent's scale is put back to one so a disabled billboard keeps no camera-dependent
		// size.
		_transform.parent.localScale = Vector3.one;

		StopCoroutine(coroutine);
		coroutine = null;
	}

    public IEnumerator UpdateBillboard()
    {
        // Polls once a second until a camera manager with an active camera exists.
        while (g.CameraMgr == null || g.CameraMgr.activeCamera == null) {
            yield return YieldersUtil.WaitForSeconds(1);
        }

		while (!g.IsCleaningUp) {
			_transform.LookAt(g.CameraMgr.activeCamera.m_Transform);
			yield return YieldersUtil.EndOfFrame;
			UpdateScale();
			yield return YieldersUtil.EndOfFrame;
		}
	}

	private void UpdateScale() {
		if (_transform.parent.position == Vector3.zero
			|| !KeepSize) {
			return;
		}
		var activeCamera = g.Camera;
		Vector3 origPoint = activeCamera.WorldToScreenPoint(_transform.parent.position);
		// Measures how many world units 100 screen pixels span at the parent's depth; e.g. if the
		// two unprojected points lie 2 units apart, the parent scale becomes 2 times
		// CvarGfxScreenResolutionScale.Value on every axis.
		Vector3 cameraCenter = new Vector3(origPoint.x, origPoint.y + 100, origPoint.z);

		Vector3 origPointCenter = activeCamera.ScreenToWorldPoint(origPoint);
		Vector3 cameraCenterPoint = activeCamera.ScreenToWorldPoint(cameraCenter);

		_transform.parent.localScale = Vector3.one * (origPointCenter - cameraCenterPoint).magnitude * CvarGfxScreenResolutionScale.Value;

		if (g.Editor.OnGLObjectScaleChanged != null) {
			g.Editor.OnGLObjectScaleChanged();
		}
	}

}
