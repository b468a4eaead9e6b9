using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	/// <summary>
	/// Audio settins config panel
	/// </summary>
	public class CGUIPanelConfigAudio : CGUIPanel
	{

		public Text m_InfoBoxText;

		/// <summary>
		/// Slider values run ten times the stored volume, so a stored 0.5 shows as 5 and
		/// CTools.SliderAdjustedVal maps it back into 0..1.
		/// </summary>
		public Slider m_SFXSlider;
		public Slider m_MusicSlider;
		public Slider m_EditorSlider;

		public Toggle m_CustomMusicToggle;


		public Text m_MusicValue;
		public Text m_SFXValue;
		public Text m_EditorValue;
	


		public CGUIPanelConfigAudio ()
		{
		}

		protected override bool FirstTimeInit ()
		{
			// Make sure it has actually been initialized.
			if (!base.FirstTimeInit ()) {
				return false;
			}

			// Loads the stored volumes once on first setup; OnOpenOrClose reloads them on every
			// open so edits made elsewhere show up.
			GetStoredValues ();

			return true;
		}

		protected override void OnOpenOrClose (bool open)
		{
			base.OnOpenOrClose (open);
			// Open
			if (open) {
				// Ensure we are properly initialized
				FirstTimeInit ();
				// Runs on every open, after the guarded first-time setup, so the sliders reflect
				// the current stored values.
				GetStoredValues ();
			}

			YGUICanvas.OnSettingPanelToggled (open);
		}


		/// <summary>
		/// Get values from the config and update the UI elements to show them
		/// </summary>
		private void GetStoredValues ()
		{
			// Get the config variable values from the CVARs and set UI elements

			// SFX
			m_SFXSlider.value = CvarAudioSfxVolume.Value * 10;

			// Music
			m_MusicSlider.value = CvarAudioMusicVolume.Value * 10;

			// Editor
			m_EditorSlider.value = CvarAudioSfxEditorVolume.Value * 10;

			// Custom music
			m_CustomMusicToggle.isOn = CvarAudioCustomTracksEnabled.Value;

			// Update ui
			RefreshTexts();
		}

		#region Keybind buttons
		/// <summary>
		/// Event handler for open keyboard panel button
		/// </summary>
		public void OnEnterKeybindingsKeyboard ()
		{
			g.Menu.EnablePanelKeybingings (true, KeyboardBindings.Instance);
		}

		/// <summary>
		/// Event handler for open gamepad panel button
		/// </summary>
		public void OnEnterKeybindingsGamepad ()
		{
			g.Menu.EnablePanelKeybingings (true, GamepadBindings.Instance);
		}
		#endregion

		/// <summary>
		/// Update ui text based on member variable states.
		/// </summary>
		private void RefreshTexts ()
		{
			// Literals
			m_MusicValue.text = ((int)m_MusicSlider.value).ToString ();
			m_SFXValue.text = ((int)m_SFXSlider.value).ToString ();
			m_EditorValue.text = ((int)m_EditorSlider.value).ToString ();

			// Only used for display in the info box; the folder the tracks are actually counted in
			// is decided by CMusicTracks.
			string tracksFolder = System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments) + "\\YLANDS\\MUSIC";

			int tracksCount = CMusicTracks.CustomTrackPresentCount ();
			// With no tracks present the toggle is forced off, which can fire its change handler
			// and write false into the stored setting.
			if (tracksCount == 0) {
				m_CustomMusicToggle.isOn = false;
			}

			if (tracksCount == 0) {
				m_InfoBoxText.text = g.LangManager.GetTextValue ("gui.configMenu.audioSettings.labelNoCustomTracks") + "\n" + tracksFolder.ToUpper ();
			} else {
				m_InfoBoxText.text = tracksCount + " " + g.LangManager.GetTextValue ("gui.configMenu.audioSettings.labelNumberOfCustomTracksFound") + "\n" + tracksFolder.ToUpper ();
			}
		}


		/// <summary>
		/// Go back to the parent config screen
		/// </summary>
		public void OnResume ()
		{
			g.PanelManager.GoBackInPanelSuccession ();
		}


		/// <summary>
		/// Event handler for SFX volume changes
		/// </summary>
		public void OnSFXSliderChange ()
		{
			CvarAudioSfxVolume.Value = CTools.SliderAdjustedVal (m_SFXSlider, 0.0f, 1.0f);
			RefreshTexts ();

			YGUICanvas.OnGUISliderDragged ();
		}

		/// <summary>
		/// Event handler for editor audio volume changes
		/// </summary>
		public void OnEditorSliderChange ()
		{
			CvarAudioSfxEditorVolume.Value = CTools.SliderAdjustedVal (m_EditorSlider, 0.0f, 1.0f);
			RefreshTexts ();

			YGUICanvas.OnGUISliderDragged ();
		}

		/// <summary>
		/// Event handler for music volume changes
		/// </summary>
		public void OnMusicSliderChange ()
		{
			// The stored value is written first because both branches below read it back.
			CvarAudioMusicVolume.Value = CTools.SliderAdjustedVal (m_MusicSlider, 0.0f, 1.0f);

			// With no music manager present the mixer is set directly, so the change is heard at
			// once without a fade.
			if (CMusicManager.Instance != null) {
				CMusicManager.Instance.Volume = CvarAudioMusicVolume.Value;
			}
			// We want to set the base volume directly without fading in case we're showing the starter scene
			else {
				// Zero is sent straight to -80 dB because the log curve below does not reach the
				// bottom of the range at zero.
				if (CvarAudioMusicVolume.Value == 0) {
					// for 0 go directly to mute
					CMasterMixer.Instance.MasterMixer.SetFloat ("MusicVol", -80f);
				} else {
					// else set the volume level accordingly
					CMasterMixer.Instance.MasterMixer.SetFloat ("MusicVol", Mathf.Lerp (CMasterMixer.Instance.LowestVolDB, CMasterMixer.MaxGroupVolumeMusic, Mathf.Log10 ((CvarAudioMusicVolume.Value * 10.0f + 1.0f) * 0.9f)));
				}
			}
				

			RefreshTexts ();

			YGUICanvas.OnGUISliderDragged ();
		}


		/// <summary>
		/// Event handler for (de)activation of custom tracks
		/// </summary>
		public void OnTogleCustomMusicChange ()
		{
			// Update the state
			CvarAudioCustomTracksEnabled.Value = m_CustomMusicToggle.isOn;

			// Update UI
			RefreshTexts ();

			YGUICanvas.OnGUIElementClicked ();
		}

		/// <summary>
		/// Event handler for Back/Done button
		/// </summary>
		public void OnDone ()
		{
			// Makes sure the toggle is enabled again before leaving the panel.
			m_CustomMusicToggle.enabled = true;
			g.PanelManager.GoBackInPanelSuccession ();
		}


	}
}
