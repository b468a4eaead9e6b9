/*
 * Binds camera-invert toggles, a mouse-sensitivity slider and an active-controller dropdown to
 * their config variables, and opens the keyboard or gamepad keybinding panel. The toggles and the
 * slider write their variables as soon as they change, while the controller choice is applied to
 * CControls only by OnDone. Each opening reruns FirstTimeInit, rebuilds the dropdown and reloads
 * the slider from CvarMouseSensitivity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class CGUIPanelConfigControls : CGUIPanel
	{
		public Toggle m_CamInvert3rd;
		public Toggle m_CamInvertFps;

		public Toggle m_CamInvert3rdGamepad;
		public Toggle m_CamInvertFpsGamepad;

		public Dropdown m_ControllerDrop;

		public Slider m_SliderMouseSensitivity;
		public Text m_SliderMouseSensitivityValue;

		protected override bool FirstTimeInit()
		{
			if (!base.FirstTimeInit()) {
				return false;
			}

			// The slider value is stored unchanged, so CvarMouseSensitivity receives values in
			// this -5 to 5 range.
			m_SliderMouseSensitivity.onValueChanged.AddListener(OnMouseSensitivityChanged);
			m_SliderMouseSensitivity.minValue = -5f;
			m_SliderMouseSensitivity.maxValue = 5f;

			GetStoredValues();
			return true;
		}

		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			// Open
			if (open) {
				FirstTimeInit();
				// Rebuilt on every opening because the gamepad option depends on whether a gamepad
				// is connected at that moment.
				RefreshControllerDrop();
				// Assigning the value raises OnMouseSensitivityChanged only when it differs, so
				// RefreshTexts is called directly for the unchanged case.
				m_SliderMouseSensitivity.value = CvarMouseSensitivity.Value;
				RefreshTexts();
			} 
		}

		private void GetStoredValues()
		{
			m_CamInvert3rd.isOn = CvarControlsCamera3rdYInvert.Value;
			m_CamInvertFps.isOn = CvarControlsCameraFPSYInvert.Value;
			m_CamInvert3rdGamepad.isOn = CvarControlsCamera3rdYInvertGamepad.Value;
			m_CamInvertFpsGamepad.isOn = CvarControlsCameraFPSYInvertGamepad.Value;
		}

		#region Keybind buttons
		/// <summary>
		/// Event handler for open keyboard panel button
		/// </summary>
		public void OnEnterKeybindingsKeyboard()
		{
			ShowKeybindsPanel(KeyboardBindings.Instance);
		}

		/// <summary>
		/// Event handler for open gamepad panel button
		/// </summary>
		public void OnEnterKeybindingsGamepad()
		{
			ShowKeybindsPanel(GamepadBindings.Instance);
		}

		private void ShowKeybindsPanel(BindingsBase bbase)
		{
			// Both branches call Init on the keybinds panel before showing it, so it lists the
			// chosen bindings. They differ only in whether the panel comes from the in-game menu
			// or from the starter scene.
			if (!g.IsInStarterScene)
			{
				g.Menu.m_ConfigPanels.ConfigPanelKeybinds.Init(bbase);
				g.PanelManager.ShowPanel(g.Menu.m_ConfigPanels.ConfigPanelKeybinds);
			}
			else
			{
				StarterSceneManager.ConfigPanels.ConfigPanelKeybinds.Init(bbase);
				g.PanelManager.ShowPanel(StarterSceneManager.ConfigPanels.ConfigPanelKeybinds);
			}
		}

		public void EnablePanelKeybingings(bool enable, BindingsBase bindings)
		{
			if (bindings != null)
			{
				// Null bindings skip Init, so the starter scene's panel keeps whatever bindings it
				// last received.
				StarterSceneManager.ConfigPanels.ConfigPanelKeybinds.Init(bindings);
			}
			g.PanelManager.ShowPanel(StarterSceneManager.ConfigPanels.ConfigPanelKeybinds);
		}
		#endregion

		private void RefreshTexts()
		{
			m_SliderMouseSensitivityValue.text = m_SliderMouseSensitivity.value.ToString();
		}


		#region General buttons
		/// <summary>
		/// Go back to the parent config screen
		/// </summary>
		public void OnResume()
		{
			g.PanelManager.GoBackInPanelSuccession();
		}

		/// <summary>
		/// Event handler for Back/Done button
		/// </summary>
		public void OnDone()
		{
			// The ControllerTypeSelection comes from the selected option's payload, not its index,
			// because the option list changes with gamepad presence.
			CControls.Instance.CurrentSelectionType = DropdownUtility.GetValuePayload<ControllerTypeSelection>(m_ControllerDrop);
			g.PanelManager.GoBackInPanelSuccession();
		}
		#endregion

		#region Dropdown(s)
		private CStarterScene StarterSceneManager
		{
			get
			{
				// Looked up by name on every access, so it needs an active object named
				// SceneManager that carries CStarterScene.
				return GameObject.Find("SceneManager").GetComponent<CStarterScene>();
			}
		}

		private void RefreshControllerDrop()
		{
			m_ControllerDrop.options.Clear();
			// The order is Automatic, Mouse, then Gamepad only when one is connected, so with no
			// gamepad there are just two options.
			m_ControllerDrop.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.controlSettings.activeController.automatic"), ControllerTypeSelection.AUTO));
			m_ControllerDrop.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.controlSettings.activeController.mouse"), ControllerTypeSelection.KEYBOARD));
			if (CControls.Instance.IsGamepadConnected)
			{
				m_ControllerDrop.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.controlSettings.activeController.gamepad"), ControllerTypeSelection.GAMEPAD));
			}
			DropdownUtility.ForceDirtyValue(m_ControllerDrop);
			// Selection is restored by matching payloads against the current CControls selection
			// rather than by a fixed index.
			m_ControllerDrop.value = DropdownUtility.FindOptionByPayload<ControllerTypeSelection>(m_ControllerDrop, x => x == CControls.Instance.CurrentSelectionType);
		}

		public void OnActiveControllerDropdownChanged()
		{
			// Only plays feedback; the choice takes effect in OnDone.
			YGUICanvas.OnGUIElementClicked();
		}
		#endregion


		public void OnCamFpsInvertToggle()
		{
			// Each invert toggle writes its variable immediately, unlike the controller dropdown.
			CvarControlsCameraFPSYInvert.Value = m_CamInvertFps.isOn;
			YGUICanvas.OnGUIElementClicked();
		}

		public void OnCam3rdInvertToggle()
		{
			CvarControlsCamera3rdYInvert.Value = m_CamInvert3rd.isOn;
			YGUICanvas.OnGUIElementClicked();
		}

		public void OnCamFpsInvertGamepadToggle()
		{
			CvarControlsCameraFPSYInvertGamepad.Value = m_CamInvertFpsGamepad.isOn;
			YGUICanvas.OnGUIElementClicked();
		}

		public void OnCam3rdInvertGamepadToggle()
		{
			CvarControlsCamera3rdYInvertGamepad.Value = m_CamInvert3rdGamepad.isOn;
			YGUICanvas.OnGUIElementClicked();
		}

		public void OnMouseSensitivityChanged(float newValue)
		{
			CvarMouseSensitivity.Value = newValue;
			YGUICanvas.OnGUISliderDragged();
			RefreshTexts();
		}
	}
}
