/*
 * Animates a selection frame for keyboard and gamepad menu navigation. FadeCheck fades the frame
 * out when the mouse moves and back in on any key press or while a gamepad is active. Blink cycles
 * the image's alpha between 0.5 and 1. Both coroutines start in OnEnable and stop in OnDisable.
 * CrossFadeAlpha works on the CanvasRenderer alpha, while Blink writes Image.color, so the two
 * effects combine rather than overwrite each other.
 */
using System.Collections;
using ylands;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISelectionFrame : MonoBehaviour {
		private Image m_Image;
		/// <summary>
		/// Notified each time mouse movement starts a fade out. It may be left unset.
		/// </summary>
		public YGUIMenuItemSelector ParentSelector;

		private enum EFadeState { None, FadeIn, FadeOut }
		private EFadeState m_FadeState = EFadeState.None;
		private float m_MinBlinkAlpha = 0.5f;

		private void OnEnable()
		{
			StartCoroutine(FadeCheck());
			StartCoroutine(Blink());
		}

		private void OnDisable()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// StartCoroutine runs this up to its first yield, so m_Image is set before Blink, started
		/// next, first reads it.
		/// </summary>
		IEnumerator FadeCheck()
		{
			if (!m_Image) {
				m_Image = GetComponent<Image>();
			}
			while (true) {
				// The state check makes the fade and the parent notification happen once per mouse
				// takeover, not every frame.
				if (MouseMoved() && m_FadeState != EFadeState.FadeOut) {
					m_FadeState = EFadeState.FadeOut;
					m_Image.CrossFadeAlpha(0f, 0.5f, true);
					if (ParentSelector) {
						ParentSelector.MouseSelectionActivated();
					}
				}

				if (KeysOrGamepadeNavigationActive()) {
					
					// Fades in only after a fade out. In the initial None state the frame is
					// already visible.
					if (m_FadeState != EFadeState.None && m_FadeState != EFadeState.FadeIn) {
						m_FadeState = EFadeState.FadeIn;
						m_Image.CrossFadeAlpha(1f, 0.5f, true);
					}
				}

				yield return null;
			}
		}

		IEnumerator Blink()
		{
			while (true) {
				float i = 1f;
				// Alpha changes at one unit per second, so each half of the cycle takes about 0.5
				// s.
				while (i > m_MinBlinkAlpha) {
					m_Image.color = new Color(m_Image.color.r, m_Image.color.g, m_Image.color.b, i);
					yield return null;
					i -= Time.deltaTime * 1f;
				}
				i = m_MinBlinkAlpha;
				while (i < 1f) {
					m_Image.color = new Color(m_Image.color.r, m_Image.color.g, m_Image.color.b, i);
					yield return null;
					i += Time.deltaTime * 1f;
				}
			}
		}

		private bool KeysOrGamepadeNavigationActive()
		{
			// A gamepad counts as active on every frame it is the active controller type, not only
			// when a button is pressed.
			if (Input.anyKeyDown || (CSingleton<CControls>.Instance != null && CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD)) {
				return true;
			}
			return false;
		}

		private bool MouseMoved()
		{
			bool didMove = false;
			if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0) {
				didMove = true;
				// Mouse movement also clears the static keyboard-selection flag on
				// YGUIMenuItemSelector.
				YGUIMenuItemSelector.KeyboarSelectionActive = false;
			}
			return didMove;
		}
	}
}
