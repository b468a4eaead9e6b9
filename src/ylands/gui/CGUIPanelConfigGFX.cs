/*
 * Edits copies of the display settings and the graphics quality settings, and applies them only in
 * OnDone, behind a confirmation prompt that restores the earlier settings unless the user
 * confirms. Setup supplies the two edited configs, opening pushes them into the widgets, and each
 * widget listener writes its change into those same objects, skipping the write when the value
 * already matches. Closing clears both configs, so Setup has to run before each opening. A manual
 * quality change clears the preset and blanks the preset dropdown, while picking a preset replaces
 * the whole edited quality config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class CGUIPanelConfigGFX : CGUIPanel
	{
		/// <summary>
		/// Compares resolutions by width and height only, so a stored resolution matches a dropdown
		/// entry whatever its other fields hold.
		/// </summary>
		sealed class MatchResolutionByDimensions : IEqualityComparer<Resolution>
		{
			public static readonly MatchResolutionByDimensions Instance = new MatchResolutionByDimensions();
			private MatchResolutionByDimensions()
			{
			}

			public bool Equals(Resolution x, Resolution y)
			{
				return x.width == y.width && x.height == y.height;
			}

			public int GetHashCode(Resolution obj)
			{
				return obj.GetHashCode();
			}
		}

		public Dropdown _dropResolution;
		public Toggle _toggleWindowed;
		public Slider _sliderResolutionScale;
		public Text _textResolutionScaleValue;
		public Slider _sliderFov;
		public Text _textFovValue;

		public Dropdown _dropQualityPreset;
		public Dropdown _dropLevelOfDetail;
		public Dropdown _dropShadowQuality;
		public Slider _sliderVisibilityDistance;
		public Text _textVisibilityDistanceValue;
		public Dropdown _dropAoType;
		public Toggle _toggleDynamicSky;
		public Toggle _toggleDynamicFoliage;
		public Toggle _toggleWaterReflections;

		public Text _textInfo;

		/// <summary>
		/// Working copies written by the listeners; both are null while the panel is closed.
		/// </summary>
		private GfxQualityConfig _editedGfxConfig;
		private DisplayConfig _editedDisplayConfig;

		/// <summary>
		/// Returns the same edited object, not a new copy. Clearing its preset and setting the
		/// preset dropdown to -1, the value used for a null PresetLevel, marks the config as custom
		/// once any single quality setting changes.
		/// </summary>
		private GfxQualityConfig EnsureNewGfxConfig()
		{
			GfxQualityConfig.ClearPreset(_editedGfxConfig);
			_dropQualityPreset.SetDropdownValue(-1);
			return _editedGfxConfig;
		}

		private DisplayConfig EnsureNewDisplayConfig()
		{
			return _editedDisplayConfig;
		}

		#region Unity events

		private void Awake()
		{
			_sliderFov.minValue = 40;
			_sliderFov.maxValue = 90;
			// this is called FOV multiplier, but in fact it reprecents change to vertical field-of-view.
			// Use whole number only.
			_sliderFov.wholeNumbers = true;

			// In the editor the resolution list is left as authored, and the resolution and
			// windowed controls are disabled.
			if (!Application.isEditor) // skip modifying these in editor
			{
				_dropResolution.ClearOptions();
				Resolution[] resolutions = Screen.resolutions;
				// Walks Screen.resolutions backwards, so the dropdown lists them in reverse order.
				// Each option is captioned like 1920x1080 and stores the Resolution itself as its
				// payload.
				for (int i = resolutions.Length - 1; i >= 0; i--)
				{
					if (resolutions[i].width < 800) // Filter out anything below 800x600
					{
						continue;
					}
					string resolutionString = string.Format("{0}x{1}", resolutions[i].width, resolutions[i].height);
					_dropResolution.options.Add(DropdownUtility.CreateOption(resolutionString, resolutions[i]));
				}
				DropdownUtility.ForceDirtyValue(_dropResolution);
			}
			_toggleWindowed.interactable = !Application.isEditor;
			_dropResolution.interactable = !Application.isEditor;

			_dropResolution.onValueChanged.AddListener(OnDropResolutionChanged);
			_toggleWindowed.onValueChanged.AddListener(OnToggleWindowedChanged);
			_sliderResolutionScale.onValueChanged.AddListener(OnSliderResolutionScaleChanged);
			_sliderFov.onValueChanged.AddListener(OnSliderFovChanged);
			_sliderResolutionScale.onValueChanged.AddListener(OnSliderResolutionScaleChanged);
			_dropQualityPreset.onValueChanged.AddListener(OnDropQualityPresetChanged);
			_dropLevelOfDetail.onValueChanged.AddListener(OnDropLevelOfDetailChanged);
			_dropShadowQuality.onValueChanged.AddListener(OnDropShadowQualityChanged);
			_sliderVisibilityDistance.onValueChanged.AddListener(OnSliderVisibilityDistanceChanged);
			_dropAoType.onValueChanged.AddListener(OnDropAoTypeChanged);
			_toggleDynamicSky.onValueChanged.AddListener(OnToggleDynamicSkyChanged);
			_toggleDynamicFoliage.onValueChanged.AddListener(OnToggleDynamicFoliageChanged);
			_toggleWaterReflections.onValueChanged.AddListener(OnToggleWaterReflectionsChanged);

			// Captions are rebuilt whenever the language changes; this subscription is paired with
			// its removal in OnDestroy.
			LanguageManager.Instance.OnLanguageChanged += SetupLocalizedTexts;

			SetupLocalizedTexts();
		}

		private void OnDestroy()
		{
			LanguageManager.Instance.OnLanguageChanged -= SetupLocalizedTexts;
		}

		private void SetupLocalizedTexts()
		{
			_dropQualityPreset.InitializeDropdown(3);
			_dropLevelOfDetail.InitializeDropdown(3);
			_dropShadowQuality.InitializeDropdown(3);
			// AO options depend on hardware support, so their indices differ between machines. For
			// that reason the panel selects and reads AO by payload, with null meaning no ambient
			// occlusion.
			_dropAoType.ClearOptions();
			// Ao - "none" entry
			_dropAoType.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.GFXSettings.AmbientOcclusion.none"), null as AmbientOcclusion.Mode?));
			// SSAO entry
			if (AmbientOcclusion.IsModeSupported(AmbientOcclusion.Mode.SAO))
			{
				_dropAoType.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.GFXSettings.AmbientOcclusion.SSAO"), AmbientOcclusion.Mode.SAO.MakeNullable()));
			}
			// HBAO enty
			if (AmbientOcclusion.IsModeSupported(AmbientOcclusion.Mode.HBAOPlus))
			{
				_dropAoType.options.Add(DropdownUtility.CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.GFXSettings.AmbientOcclusion.HBO"), AmbientOcclusion.Mode.HBAOPlus.MakeNullable()));
			}

			// The info line shows the localized label followed by the graphics device name in
			// upper case.
			_textInfo.text = LocalizeExt.LocalizeBase("gui.configMenu.GFXSettings.labelActiveVideoCard") + " " + SystemInfo.graphicsDeviceName.ToUpper();
		}
		#endregion

		#region Unity callbacks

		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			if (open)
			{
				// Relies on Setup having set both configs, since each one is dereferenced here.
				SetEditedDisplayConfig(_editedDisplayConfig);
				SetEditedGfxConfig(_editedGfxConfig);
			}
			else
			{
				_editedGfxConfig = null;
				_editedDisplayConfig = null;
			}
			YGUICanvas.OnSettingPanelToggled(open);
		}
		#endregion

		public void Setup(GfxQualityConfig editedGfx, DisplayConfig editedDisplay)
		{
			// Null arguments fall back to a copy of the current quality config and a snapshot of
			// the current display, so either side can be passed alone.
			if (editedGfx == null)
			{
				editedGfx = GfxQualityConfig.Current.GetCopy();
			}
			if (editedDisplay == null)
			{
				editedDisplay = DisplayConfig.CreateCurrent();
			}
			_editedDisplayConfig = editedDisplay;
			_editedGfxConfig = editedGfx;
		}

		private void SetEditedDisplayConfig(DisplayConfig config)
		{
			_editedDisplayConfig = config;
			int resolutionIndex = _dropResolution.FindOptionByPayload(config.Resolution, MatchResolutionByDimensions.Instance);
			// If no entry matches, for example because the current resolution was filtered out for
			// being under 800 wide, the first entry is selected instead.
			_dropResolution.value = resolutionIndex < 0 ? 0 : resolutionIndex;
			// The toggle shows the inverse of Fullscreen.
			_toggleWindowed.isOn = !config.Fullscreen;
			// Scale is stored as a fraction of the slider's maxValue; with a maxValue of 100, a
			// scale of 0.75 puts the slider at 75.
			_sliderResolutionScale.value = config.ResolutionScale * _sliderResolutionScale.maxValue;
			// Called directly so the percentage text is set even when the assignment leaves the
			// value unchanged and raises no event.
			OnSliderResolutionScaleChanged(_sliderResolutionScale.value);
			_sliderFov.value = config.Fov;
		}

		private void SetEditedGfxConfig(GfxQualityConfig config)
		{
			// Assigned before the widgets are set, so any listeners that fire find matching values
			// and skip EnsureNewGfxConfig, which would clear the preset.
			_editedGfxConfig = config;

			// A null preset shows as -1 in the dropdown.
			_dropQualityPreset.SetDropdownValue((int)(_editedGfxConfig.PresetLevel ?? (GfxQualityPresetLevel)(-1)));
			_dropLevelOfDetail.SetDropdownValue((int)config.LevelOfDetailLevel);
			_dropShadowQuality.SetDropdownValue((int)config.ShadowQualityLevel);
			_sliderVisibilityDistance.value = config.RelativeFarPlaneDistance * _sliderVisibilityDistance.maxValue;
			_dropAoType.value = _dropAoType.FindOptionByPayload(config.AmbientOcclusionMode);
			_dropAoType.MatchCaptionTextToSelection();
			_toggleDynamicSky.isOn = config.DynamicSky;
			_toggleDynamicFoliage.isOn = config.DynamicFoliage;
			_toggleWaterReflections.isOn = config.WaterReflections;
		}

		private void OnDropResolutionChanged(int selection)
		{
			Resolution selectedOption = _dropResolution.GetOptionPayload<Resolution>(selection);
			// Only a change in dimensions is written.
			bool resolutionChanged = !MatchResolutionByDimensions.Instance.Equals(_editedDisplayConfig.Resolution, selectedOption);
			if (resolutionChanged)
			{
				EnsureNewDisplayConfig().Resolution = selectedOption;
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void OnToggleWindowedChanged(bool windowed)
		{
			// Equal values mean the config disagrees with the toggle. For example, Fullscreen true
			// with windowed true sets Fullscreen to false.
			if (_editedDisplayConfig.Fullscreen == windowed)
			{
				EnsureNewDisplayConfig().Fullscreen = !windowed;
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void RefreshTextResolutionScaleValue(float scale)
		{
			// Truncates, so 0.755 shows as 75%.
			_textResolutionScaleValue.text = ((int)(scale * 100f)) + "%";
		}

		private void OnSliderResolutionScaleChanged(float sliderValue)
		{
			// Inverse of the mapping in SetEditedDisplayConfig.
			float scale = sliderValue / _sliderResolutionScale.maxValue;
			if (_editedDisplayConfig.ResolutionScale != scale)
			{
				EnsureNewDisplayConfig().ResolutionScale = scale;
			}
			RefreshTextResolutionScaleValue(scale);
			YGUICanvas.OnGUISliderDragged();
		}

		private void OnSliderFovChanged(float newValue)
		{
			if (_editedDisplayConfig.Fov != newValue)
			{
				EnsureNewDisplayConfig().Fov = newValue;
			}
			_textFovValue.text = newValue.ToString();
			YGUICanvas.OnGUISliderDragged();
		}

		private void OnDropQualityPresetChanged(int selection)
		{
			int preset;
			if (_dropQualityPreset.TryGetOptionPayload(selection, out preset))
			{
				int activePreset = (int)(_editedGfxConfig.PresetLevel ?? (GfxQualityPresetLevel)(-1));
				// Replaces the whole edited config only when a different preset is picked, and
				// SetEditedGfxConfig then refreshes every quality widget from it.
				if (activePreset != preset)
				{
					SetEditedGfxConfig(GfxQualityConfig.GetPreset((GfxQualityPresetLevel)preset));
				}
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void OnDropLevelOfDetailChanged(int _value)
		{
			// The dropdown index runs opposite to the enum: index 0 gives level 3, and index 3
			// gives level 0.
			var value = (GfxQualityConfig.LevelOfDetail)(3 - _value);
			if (value != _editedGfxConfig.LevelOfDetailLevel)
			{
				EnsureNewGfxConfig().LevelOfDetailLevel = value;
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void OnDropShadowQualityChanged(int _value)
		{
			var value = (GfxQualityConfig.ShadowQuality)(3 - _value);
			if (value != _editedGfxConfig.ShadowQualityLevel)
			{
				EnsureNewGfxConfig().ShadowQualityLevel = value;
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void OnSliderVisibilityDistanceChanged(float _value)
		{
			// Stored as a fraction of the slider's maxValue, while the label shows the raw slider
			// value truncated.
			float value = _value / _sliderVisibilityDistance.maxValue;
			if (_editedGfxConfig.RelativeFarPlaneDistance != value)
			{
				EnsureNewGfxConfig().RelativeFarPlaneDistance = value;
			}
			_textVisibilityDistanceValue.text = ((int)(_value)).ToString();
			YGUICanvas.OnGUISliderDragged();
		}

		private void OnDropAoTypeChanged(int selectedIndex)
		{
			var value = _dropAoType.GetOptionPayload<AmbientOcclusion.Mode?>(selectedIndex);
			// The comparison is on nullables, so switching between none and a mode counts as a
			// change.
			if (value != _editedGfxConfig.AmbientOcclusionMode)
			{
				EnsureNewGfxConfig().AmbientOcclusionMode = value;
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void OnToggleDynamicSkyChanged(bool value)
		{
			if (_editedGfxConfig.DynamicSky != value)
			{
				EnsureNewGfxConfig().DynamicSky = value;
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void OnToggleDynamicFoliageChanged(bool value)
		{
			if (_editedGfxConfig.DynamicFoliage != value)
			{
				EnsureNewGfxConfig().DynamicFoliage = value;
			}
			YGUICanvas.OnGUIElementClicked();
		}

		private void OnToggleWaterReflectionsChanged(bool value)
		{
			if (_editedGfxConfig.WaterReflections != value)
			{
				EnsureNewGfxConfig().WaterReflections = value;
			}
			YGUICanvas.OnGUIElementClicked();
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
			// The current display is captured before anything is applied so that it can serve as
			// the rollback target.
			DisplayConfig displayBefore = DisplayConfig.CreateCurrent();
			bool windowSizeChanged = !displayBefore.Equals(_editedDisplayConfig);
			// Preset level is ignored here, so picking a preset whose settings match the current
			// ones applies nothing.
			bool gfxQualityChanged = !GfxQualityConfig.Current.EqualsIgnorePresetLevel(_editedGfxConfig);
			if (windowSizeChanged || gfxQualityChanged)
			{
				// A rollback target stays null for a part that wasn't changed, and the callback
				// restores only the non-null ones.
				DisplayConfig displayCfgToRollbackTo = null;
				GfxQualityConfig gfxCfgToRollbackTo = null;
				if (windowSizeChanged)
				{
					displayCfgToRollbackTo = displayBefore;
					_editedDisplayConfig.Apply();
				}
				if (gfxQualityChanged)
				{
					// Keeps the previously current config object so it can be restored.
					gfxCfgToRollbackTo = GfxQualityConfig.Current;
					GfxQualityConfig.SetCurrent(_editedGfxConfig);
				}
				var confirmPanel = CGUIConfigPanels.Instance.ConfigPanelConfirmation;
				// Runs once the prompt resolves. On false, whether from cancel, timeout or
				// closing, the earlier settings return; FinishConfiguration runs in both cases.
				confirmPanel.OnConfirmOrCancel = (confirmed) =>
				{
					if (!confirmed)
					{
						if (displayCfgToRollbackTo != null)
						{
							displayCfgToRollbackTo.Apply();
						}
						if (gfxCfgToRollbackTo != null)
						{
							GfxQualityConfig.SetCurrent(gfxCfgToRollbackTo);
						}
					}
					CGUIConfigPanels.Instance.ConfigPanelTop.FinishConfiguration();
				};
				// Panels are cleared before the prompt is shown: the starter scene pops exactly
				// two levels, while elsewhere every panel is closed.
				if (g.IsInStarterScene)
				{
					g.PanelManager.HidePanel(g.PanelManager.Current); // this + one below to get back to Top level panel
					g.PanelManager.HidePanel(g.PanelManager.Current); // to get back to parent panel if starter scene, two levels required.
				}
				else
				{
					g.PanelManager.CloseAllPanels();
				}

				g.PanelManager.ShowPanel(confirmPanel);
			}
			else
			{
				// With nothing changed, the panel only hides and no prompt appears.
				g.PanelManager.HidePanel(this);
			}
		}

		#endregion
	}
}
