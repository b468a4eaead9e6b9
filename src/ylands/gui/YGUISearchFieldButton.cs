/*
 * Runs the icon button inside a search field. It shows a magnifier while the field is empty and a
 * clear icon otherwise, and a click empties the field. Awake finds the parent InputField and the
 * named child images, and hooks ValueChangeCheck to every text change. Until the user has typed
 * something once, which is remembered in a persistent bool cvar, the placeholder text blinks each
 * time the object is enabled.
 */
using System.Collections;
using ylands;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISearchFieldButton : MonoBehaviour {
		private InputField m_InputField;
		private Image m_MagnifGlassImage;
		private Image m_ClearImage;
		private Text m_PlaceholderText;



		private void Awake()
		{
			// Expects the InputField on the parent, and children named Image M Glass and Image
			// Clear. The placeholder child is optional.
			m_InputField = transform.parent.GetComponent<InputField>();
			m_MagnifGlassImage = transform.FindChild("Image M Glass").GetComponent<Image>();
			m_ClearImage = transform.FindChild("Image Clear").GetComponent<Image>();
			// The listener ignores the new value and lets ValueChangeCheck read m_InputField.text
			// itself.
			m_InputField.onValueChanged.AddListener( (a) => { ValueChangeCheck(); });

			Transform phTransform = m_InputField.transform.FindChild("Placeholder");
			if (phTransform) {
				m_PlaceholderText = phTransform.gameObject.GetComponent<Text>();
			}
			Refresh();
		}

		public void Refresh()
		{
			m_MagnifGlassImage.gameObject.SetActive(IsEmpty);
			m_ClearImage.gameObject.SetActive(!IsEmpty);
			ToggleButtonHighlight(!IsEmpty);
		}

		void ToggleButtonHighlight(bool enable)
		{
			// The Button sits on the magnifier's parent. ColorBlock is a struct, so it is copied,
			// changed and assigned back. A non-empty field gets a grey highlight and pressed
			// colour, and an empty field gets white.
			Button button = m_MagnifGlassImage.transform.parent.GetComponent<Button>();
			if (button) {
				ColorBlock editData = button.colors;
				Color highlightColor = enable ? new Color(0.8f, 0.8f, 0.8f) : Color.white;
				editData.highlightedColor = highlightColor;
				editData.pressedColor = highlightColor;
				button.colors = editData;
			}
		}

		private bool IsEmpty
		{
			get
			{
				return string.IsNullOrEmpty(m_InputField.text);
			}
		}

		private void OnEnable()
		{
			// Blinking needs the placeholder, and it stops for good once the cvar records that the
			// field has been used.
			if (m_PlaceholderText != null && CvarBase<bool, CvarEverDidUseSearchField>.Value == false) {
				StopAllCoroutines();
				StartCoroutine(BlinkPlaceholderText());
			}
		}

		IEnumerator BlinkPlaceholderText()
		{
			Color initColor = m_PlaceholderText.color;
			Color blinkColor = new Color(0.40392157f, 0.35686275f, 0.2901961f);
			Color defColor = new Color(0.28235295f, 0.25490198f, 0.21568628f);

			// After a 1.5 s wait, the colour fades to blinkColor over about one second. It then
			// fades from blinkColor toward defColor as i counts back down, and ends on the default
			// colour.
			yield return YieldersUtil.WaitForSeconds(1.5f);
			float i = 0f;
			while (i < 1f) {
				m_PlaceholderText.color = Color.Lerp(initColor, blinkColor, i);
				i += Time.deltaTime;
				yield return null;
			}
			while (i > 0f) {
				m_PlaceholderText.color = Color.Lerp(blinkColor, defColor, 1f - i);
				i -= Time.deltaTime;
				yield return null;
			}
			ResetPlaceHolderTextColor();
		}

		void ResetPlaceHolderTextColor()
		{
			if (m_PlaceholderText != null) {
				m_PlaceholderText.color = new Color(0.28235295f, 0.25490198f, 0.21568628f);

			}
		}

		public void ValueChangeCheck()
		{
			// Any change stops a blink in progress and restores the placeholder colour. The first
			// non-empty text sets the cvar, so later OnEnable calls no longer blink.
			StopAllCoroutines();
			ResetPlaceHolderTextColor();
			if (string.IsNullOrEmpty(m_InputField.text) == false && CvarBase<bool, CvarEverDidUseSearchField>.Value == false) {
				CvarBase<bool, CvarEverDidUseSearchField>.Value = true;
			}
			Refresh();
		}

		public void OnButtonClicked()
		{
			Clear();
		}

		private void Clear()
		{
			m_InputField.text = string.Empty;
			// Drops input focus after emptying the text.
			m_InputField.DeactivateInputField();
		}

	}
}
