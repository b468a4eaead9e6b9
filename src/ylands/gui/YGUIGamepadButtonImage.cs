/*
 * Shows a gamepad button sprite only while a gamepad is the active controller, the parent menu
 * item is not selected and the caller has not hidden it. SetType picks the sprite and starts Init
 * the first time. Init waits for CControls and then subscribes to selection and controller
 * changes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUIGamepadButtonImage : MonoBehaviour
	{
		private Image m_SpriteImage;

		public Sprite[] m_Sprites;

		private YGUIMenuItemSelector m_Selector;
		private bool m_ParentSelected;

		private bool m_Inited;
		private bool m_ImageHidden;

		/// <summary>
		/// Waits frame by frame for CControls.Instance. The parent's selector is optional.
		/// </summary>
		private IEnumerator Init()
		{
			while(CControls.Instance == null)
				yield return null;

			m_Inited = true;

			m_Selector = transform.parent.GetComponent<YGUIMenuItemSelector>();
			if(m_Selector != null)
			{
				m_Selector.OnItemSelectionChange += HandleItemSelectionChange;
			}
			CControls.OnControllerTypeChanged += Refresh;

			Refresh();
		}

		void OnEnable()
		{
			// Has no effect until SetType has fetched the Image, because Refresh checks
			// m_SpriteImage.
			Refresh();
		}

		void OnDestroy()
		{
			// Nothing was subscribed unless Init got past its wait.
			if(m_Inited)
			{
				if(m_Selector != null)
				{
					m_Selector.OnItemSelectionChange -= HandleItemSelectionChange;
				}
				CControls.OnControllerTypeChanged -= Refresh;
			}
		}

		private void HandleItemSelectionChange(bool itemSelected)
		{
			m_ParentSelected = itemSelected;
			Refresh();
		}

		public void SetType(GamepadInput.GamePad.Button button, bool imageHidden = false)
		{
			m_ImageHidden = imageHidden;
			SpriteImage.sprite = YGUIGamepadIcons.Instance.GetSpriteForGamepadControl(button);
			if(!m_Inited)
			{
				StartCoroutine(Init());
			}
			else
			{
				Refresh();
			}
		}

		public void Refresh()
		{
			if(m_SpriteImage)
			{
				// Example: with a gamepad active, parent selected and the image not hidden, show
				// is false.
				bool show = (CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD && !m_ParentSelected && !m_ImageHidden);
				m_SpriteImage.enabled = show;
			}
		}

		private Image SpriteImage
		{
			get
			{
				if(!m_SpriteImage)
				{
					m_SpriteImage = GetComponent<Image>();
				}
				return m_SpriteImage;				
			}
		}
	}
}
