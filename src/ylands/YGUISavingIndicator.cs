/*
 * Shows a saving indicator: Enable reveals a text and a cube, grows the cube over about 0.2 s and
 * spins it, and Disable hides the text and shrinks the cube back before deactivating it. Both
 * calls first stop every running coroutine, so the latest call always wins over an unfinished
 * animation. The static SaveIndicatorDisabled flag turns both calls into no-ops.
 */
namespace ylands
{
	using UnityEngine;
	using System.Collections;
	using ylands;
	using UnityEngine.UI;

	public class YGUISavingIndicator : CSingleton<YGUISavingIndicator>
	{
		/// <summary>
		/// Static, so it affects every instance. While it is true, Enable and Disable return at
		/// once and the indicator keeps whatever state it last had.
		/// </summary>
		public static bool SaveIndicatorDisabled = false;
		public GameObject m_CubeObject;
		public Text m_Text;
		public Animator m_CubeAnimator;

		private void Awake()
		{
			// Registration here is paired with SingletonDestroy in OnDestroy.
			SingletonInit(this, persistent: true, failOnDupes: true);
		}

		private void OnDestroy()
		{
			SingletonDestroy();
		}

		public void Enable()
		{
			if (SaveIndicatorDisabled) {
				return;
			}

			// Stopping first keeps a pending ScaleDown from deactivating the cube right after it
			// was shown again.
			StopAllCoroutines();
			m_Text.enabled = true;
			m_CubeObject.SetActive(true);
			m_CubeAnimator.SetBool("BlueprintCube_Rotation", true);
			StartCoroutine(ScaleUp());
			StartCoroutine(Rotate());
		}

		public void Disable()
		{
			if (SaveIndicatorDisabled) {
				return;
			}

			StopAllCoroutines();
			m_Text.enabled = false;
			m_CubeAnimator.SetBool("BlueprintCube_Rotation", false);
			StartCoroutine(ScaleDown());
		}

		/// <summary>
		/// Spins the animator's transform around the world origin on the up axis at 30 degrees per
		/// second in the negative direction. It loops until a StopAllCoroutines call ends it.
		/// </summary>
		private IEnumerator Rotate()
		{
			while (true) {
				m_CubeAnimator.transform.RotateAround(Vector3.zero, Vector3.up, -30f * Time.deltaTime);
				yield return null;
			}
		}

		/// <summary>
		/// Scale is lerped from 1 toward 150 while i grows by five times the frame time. At 60 fps,
		/// i gains about 0.083 per frame, so the loop ends after roughly 12 frames, or 0.2 s.
		/// </summary>
		private IEnumerator ScaleUp()
		{
			m_CubeObject.transform.localScale = Vector3.one;
			float i = 0f;

			while (i < 1f) {
				m_CubeObject.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 150f, i);
				yield return null;
				i += Time.deltaTime * 5f;
			}
		}

		private IEnumerator ScaleDown()
		{
			// Starts from the current scale rather than 150, so a Disable during ScaleUp shrinks
			// from wherever the cube got to.
			Vector3 initScale = m_CubeObject.transform.localScale;
			float i = 0f;

			while (i < 1f) {
				m_CubeObject.transform.localScale = Vector3.Lerp(initScale, Vector3.one, i);
				yield return null;
				i += Time.deltaTime * 5f;
			}

			m_CubeObject.SetActive(false);
			StopAllCoroutines();
		}
	}
}
