/*
 * Sets up a panel where the player configures a new world (name, seed, size, height, land count,
 * landscape, random encounters, date, time and game speed) and builds a preview map in the
 * background before handing off to caller callbacks. Widget values are mirrored into static config
 * variables saved to the user config: RestoreValues copies them into the widgets when the panel
 * opens, and StoreValues copies them back on close and before each generation. Generation runs as
 * a coroutine that polls the generator and then caches the settings and preview texture through
 * SetGenerationResult. Most edits to generation inputs call ClearStoredSettings, which drops that
 * cache so the next create generates again. Name, encounter and game-speed edits patch the cached
 * settings instead.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using ylands.persistence;

namespace ylands.gui
{
	public class CGUIPanelYlandCreator : CGUIPanel
	{
		/// <summary>
		/// Default world date and time: it is the config default for the stored date, and
		/// FirstTimeInit writes it into the stored date whenever initialisation runs.
		/// </summary>
		public static readonly DateTime DEFAULT_DATETIME = new DateTime(2015, 7, 1, 8, 0, 0);

		public InputField m_InputName;
		public InputField m_InputSeed;
		public InputField m_InputDate;
		public InputField m_InputTime;
		public Slider m_SliderSize;
		public Slider m_SliderLandCount;
		public Slider m_SliderLandHeight;
		public Slider m_GameSpeedSlider;
		public Text m_HeightText;
		public Text m_SizeText;
		public Text m_FractalityText;
		public Text m_LandCountText;
		public Text m_PositionText;
		public Text m_PreviewSizeText;
		public Text m_DateFormatText;
		public Text m_GameSpeedValueText;
		public bool m_NewLoadingText;
		public string m_LoadingText;
		public Text m_GeneratingText;
		public Text m_WarningText;
		public Text m_RandomEncText;
		public RawImage m_MapPreview;
		public Image m_MapPrevewBcg;
		public GameObject m_Hint;
		/// <summary>
		/// Each listed object has the interactable flag set on its Button, Slider, InputField and
		/// Dropdown by ToggleNonModifiables; null entries are skipped.
		/// </summary>
		public GameObject[] m_ObjectsDisabledWhenModifying;
		/// <summary>
		/// FadeNonModifiables sets the alpha of these texts to 0.25 or 1.
		/// </summary>
		public Text[] m_ObjectsFadedWhenModifying;
		public GameObject[] m_ObjectsHiddenWhenModifying;
		public Text m_PanelHeaderText;
		public Text m_ButtonDoneText;
		public Button m_MakePreview;
		public CGUIPanelGlobe m_GlobePanel;
		public GameObject m_Globe;
		public GameObject m_Pin;
		CMapGenerator m_MapGenerator;
		public Button m_SimpleButton;
		public Button m_GenerateButton;
		public Button m_ContinueButton;
		public Button m_RefreshButton;
		public Dropdown m_LandscapeDefDropdown;
		public Dropdown m_RandomEndDropdown;
		public GameObject[] m_GOValidWhenNonEmptyWorld;
		public GameObject m_GeneratingOverlay;

		/// <summary>
		/// Captured from the date field's highlighted color in FirstTimeInit, before any field is
		/// turned red, so valid input can get its original color back.
		/// </summary>
		Color m_ValidDateTextColor;

		/// <summary>
		/// Range of the game time scale; the slider is inverted, so slider 0 means 30 and slider 1
		/// means 1.
		/// </summary>
		const float GAME_TIME_SPEED_MAX = 30f;
		const float GAME_TIME_SPEED_MIN = 1f;

		/// <summary>
		/// Filled lazily by DateFormat from the current culture.
		/// </summary>
		string m_DateFormat;

		public string YlandName
		{
			get { return this.m_InputName.text; }
			set { this.m_InputName.text = value; }
		}
		public float YlandHeight
		{
			get { return this.m_SliderLandHeight.value; }
			set { this.m_SliderLandHeight.value = value; }
		}
		public float YlandSize
		{
			get { return this.m_SliderSize.value; }
			set { this.m_SliderSize.value = value; }
		}
		public int YlandCount
		{
			// Rounds to the nearest whole number, so a slider value of 2.6 gives 3.
			get { return Mathf.RoundToInt(this.m_SliderLandCount.value); }
			set { this.m_SliderLandCount.value = value; }
		}
		public int YlandRandomEncounters
		{
			get { return this.m_RandomEndDropdown.value; }
			set { this.m_RandomEndDropdown.value = value; }
		}
		/// <summary>
		/// Latitude and longitude have no widget of their own; they read and write the stored
		/// config variables directly.
		/// </summary>
		public float YlandLongitude
		{
			get { return m_StoredLong.Value; }
			set { m_StoredLong.Value = value; }
		}
		public float YlandLatitude
		{
			get { return m_StoredLat.Value; }
			set { m_StoredLat.Value = value; }
		}
		public string YlandSeed
		{
			get { return this.m_InputSeed.text; }
			set { this.m_InputSeed.text = value; }
		}
		public AssetID YlandBiomeAreaId
		{
			get { return new AssetID(m_StoredBiomeAreaID.Value); }
			set { m_StoredBiomeAreaID.Value = (int)value; }
		}
		public int YlandLandscapeDefinitionId
		{
			// Each landscape option carries a landscape definition id as its int payload; the
			// setter selects the option whose payload matches.
			get { return this.m_LandscapeDefDropdown.options[this.m_LandscapeDefDropdown.value].GetPayload<int>(); }
			set
			{
				this.m_LandscapeDefDropdown.value =
					this.m_LandscapeDefDropdown.FindOptionByPayload<int>(x => x == value);
			}
		}
		public float YlandGameTimeScale
		{
			// Example: slider 0.25 gives Lerp(1, 30, 0.75) = 22.75; the setter maps 30 back to
			// slider 0 and 1 to slider 1.
			get { return Mathf.Lerp(GAME_TIME_SPEED_MIN, GAME_TIME_SPEED_MAX, 1f - this.m_GameSpeedSlider.value); }
			set { this.m_GameSpeedSlider.value = 1f - Mathf.InverseLerp(GAME_TIME_SPEED_MIN, GAME_TIME_SPEED_MAX, value); }
		}

		public DateTime YlandDate
		{
			get { return m_StoredYlandDate.Value; }
			// Writes the config value first, because both formatting methods read the stored date
			// rather than the value argument.
			set
			{
				m_StoredYlandDate.Value = value;

				this.m_InputTime.text = this.GetFormatedTime();
				this.m_InputDate.text = this.GetFormatedDate();
			}
		}

		/// <summary>
		/// Static, so the values are shared by every panel instance and outlive the panel; they are
		/// null until EnsureInitStoredValues runs.
		/// </summary>
		public static TypedConfigVariable<float> m_StoredSize;
		public static TypedConfigVariable<float> m_StoredHeight;
		public static TypedConfigVariable<string> m_StoredYlandName;
		public static TypedConfigVariable<int> m_StoredLandCount;
		public static TypedConfigVariable<string> m_StoredSeed;
		public static TypedConfigVariable<int> m_StoredRandomEncounters;
		public static TypedConfigVariable<float> m_StoredLat;
		public static TypedConfigVariable<float> m_StoredLong;
		public static TypedConfigVariable<int> m_StoredBiomeAreaID;
		public static TypedConfigVariable<DateTime> m_StoredYlandDate;
		public static TypedConfigVariable<int> m_StoredLandscapeDefinition;
		public static TypedConfigVariable<float> m_StoredGameTimeScale;

		// Map generation.
		Coroutine _mapGenerationCoro = null;

		/// <summary>
		/// Callbacks given by Setup; the switch-to-basic callback may be null.
		/// </summary>
		Action<CGUIPanelYlandCreator> _onSwitchToBasic;
		Action<CGUIPanelYlandCreator> _onDone;
		Action<CGUIPanelYlandCreator> _onCancel;

		/// <summary>
		/// Settings of the last preview, or null when the preview is stale and must be generated
		/// again; SetGenerationResult destroys the texture it holds when replacing it.
		/// </summary>
		YlandSettings _lastGeneratedSettings = null;
		MapGenerationResult _result;

		private ScenarioSettings _scenario;

		void Awake()
		{
		}
		/// <summary>
		/// Guarded by m_StoredSize alone, so all variables are created together exactly once;
		/// persisted values win over the defaults given here. The landscape default is the first
		/// landscape not limited to explore, and First throws if none exists.
		/// </summary>
		public static void EnsureInitStoredValues()
		{
			if (m_StoredSize == null)
			{
				m_StoredSize = GameConfig.FindOrCreateVariable("general.lastYCreated.size", 0.75f, ConfigVariableFlags.SaveToUserConfig);
				m_StoredHeight = GameConfig.FindOrCreateVariable("general.lastYCreated.height", 3.0f, ConfigVariableFlags.SaveToUserConfig);
				m_StoredRandomEncounters = GameConfig.FindOrCreateVariable("general.lastYCreated.randomEncounters", 1, ConfigVariableFlags.SaveToUserConfig);
				m_StoredLandCount = GameConfig.FindOrCreateVariable("general.lastYCreated.landCount", 1, ConfigVariableFlags.SaveToUserConfig);

				m_StoredYlandName = GameConfig.FindOrCreateVariable("general.yCreating.nsaame", string.Empty, ConfigVariableFlags.SaveToUserConfig);
				m_StoredLat = GameConfig.FindOrCreateVariable("general.lastYCreated.latitude", 0f, ConfigVariableFlags.SaveToUserConfig);
				m_StoredLong = GameConfig.FindOrCreateVariable("general.lastYCreated.longitude", -16f, ConfigVariableFlags.SaveToUserConfig);
				m_StoredBiomeAreaID = GameConfig.FindOrCreateVariable("general.lastYCreated.biomeAreaID", (int)BaseLocationType.Hills, ConfigVariableFlags.SaveToUserConfig);
				m_StoredYlandDate = GameConfig.FindOrCreateVariable("general.yCreating.datetime", DEFAULT_DATETIME, ConfigVariableFlags.SaveToUserConfig);
				m_StoredLandscapeDefinition = GameConfig.FindOrCreateVariable("general.yCreating.landscapeDef", g.DB.Landscapes.First(x => !x.OnlyInExplore).ID.m_Id, ConfigVariableFlags.SaveToUserConfig);
				m_StoredSeed = GameConfig.FindOrCreateVariable("general.yCreating.seed", string.Empty, ConfigVariableFlags.SaveToUserConfig);
				m_StoredGameTimeScale = GameConfig.FindOrCreateVariable("general.yCreating.gameTimeScale", GAME_TIME_SPEED_MAX, ConfigVariableFlags.SaveToUserConfig);
			}
		}

		protected override bool FirstTimeInit()
		{
			// This is called from OnOpenOrClose, but with a Setup before
			// any actual OnOpenOrClose. This creates an initialisation issue.
			// We apply values that cure the rest of the inits, but it's
			// awkward at best.

			if (!base.FirstTimeInit())
				return false;

			// Stored values must exist before the date and seed lines below write to them.
			EnsureInitStoredValues();

			m_ValidDateTextColor = m_InputDate.colors.highlightedColor;

			m_DateFormatText.text = this.DateFormat.ToUpper();
			m_StoredYlandDate.Value = DEFAULT_DATETIME;

			m_Pin.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);
			// Also clears any cached preview, since a new seed invalidates it.
			this.RandomizeSeed();

			return true;
		}

		public void Setup(ScenarioSettings scenario, Action<CGUIPanelYlandCreator> onDone, Action<CGUIPanelYlandCreator> optOnSwitchToBasic, Action<CGUIPanelYlandCreator> onCancel)
		{
			_scenario = scenario;		// <<-- Make sure this goes first!
										// onDone relies on _scenario being set.
			_onDone = onDone;
			_onCancel = onCancel;
			_onSwitchToBasic = optOnSwitchToBasic;

			// Destroys any previous preview texture and resets the preview area and button.
			SetGenerationResult(null, null);
		}

		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);

			// The texts and dropdowns are filled first, and RestoreValues runs last so the widgets
			// end up with the stored values.
			if (open)
			{
				CGUIPanelYlandCreatorSimple.SimplePanelActive = false;
				this.FirstTimeInit();

				this.ToggleMakePreviewButton(true);
				this.RefreshGlobePin();

				// Continue and basic-panel buttons only exist in the starter scene; the generate
				// button only outside it.
				this.m_ContinueButton.gameObject.SetActive(ylands.g.IsInStarterScene);
				this.m_SimpleButton.gameObject.SetActive(ylands.g.IsInStarterScene);
				this.m_GenerateButton.gameObject.SetActive(!ylands.g.IsInStarterScene);

				// Links navigation from the refresh button to whichever of generate or continue is
				// shown.
				YGuiUtility.SetNavigation(m_RefreshButton.gameObject, m_GenerateButton.gameObject.activeInHierarchy ? m_GenerateButton.gameObject : m_ContinueButton.gameObject, Vector2.right, true);


				// May switch to the basic pannel, hence this is needed.
				if (_onSwitchToBasic != null)
					this.m_SimpleButton.gameObject.SetActive(true);

				// Don't show these, when the panel is opened for the first time.
				this.ToggleNonModifiables(false);
				this.FadeNonModifiables(false);
				this.ToggleHidden(false);

				this.m_PanelHeaderText.text = ylands.g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.buttonCreateYland");
				this.m_ButtonDoneText.text = ylands.g.LangManager.GetTextValue("gui.general.closeMenuContinueToNext");

				this.SizeTextRefresh();
				this.FractalityTextRefresh();
				this.LandCountTextRefresh();
				this.PositionTextRefresh();
				this.LandHeightTextRefresh();
				this.RefreshGameSpeedText();
				this.RandomEncTextRefresh();

				// Dropdown options must exist before RestoreValues selects options by value or
				// payload.
				this.SetDropDownValues();
				this.SetRandEncDropDownValues();

				this.RefreshLocationText();

				this.m_Hint.SetActive(false);
				this.m_WarningText.enabled = false;

				this.RestoreValues();
			}
            else
            {
				// Saves the widget values so the next opening or a generation picks them up.
				this.StoreValues();
            }
		}

		public void RestoreValues()
		{
			this.YlandName = m_StoredYlandName.Value;
			this.YlandSeed = m_StoredSeed.Value;
			this.YlandSize = m_StoredSize.Value;
			this.YlandHeight = m_StoredHeight.Value;
			this.YlandCount = m_StoredLandCount.Value;
			this.YlandLatitude = m_StoredLat.Value;
			this.YlandLongitude = m_StoredLong.Value;
			this.YlandDate = m_StoredYlandDate;
			this.YlandRandomEncounters = m_StoredRandomEncounters.Value;
			this.YlandBiomeAreaId = new AssetID(m_StoredBiomeAreaID.Value);
			this.YlandLandscapeDefinitionId = m_StoredLandscapeDefinition.Value;
			this.YlandGameTimeScale = m_StoredGameTimeScale.Value;
		}

		/// <summary>
		/// Latitude, longitude and biome area read from config, so those three lines write back the
		/// same values.
		/// </summary>
		public void StoreValues()
		{
			m_StoredYlandName.Value = this.YlandName;
			m_StoredSeed.Value = this.YlandSeed;
			m_StoredSize.Value = this.YlandSize;
			m_StoredHeight.Value = this.YlandHeight;
			m_StoredLandCount.Value = this.YlandCount;
			m_StoredLat.Value = this.YlandLatitude;
			m_StoredLong.Value = this.YlandLongitude;
			m_StoredYlandDate.Value = this.YlandDate;
			m_StoredRandomEncounters.Value = this.YlandRandomEncounters;
			m_StoredBiomeAreaID.Value = (int)this.YlandBiomeAreaId;
			m_StoredLandscapeDefinition.Value = this.YlandLandscapeDefinitionId;
			m_StoredGameTimeScale.Value = this.YlandGameTimeScale;
		}

		/// <summary>
		/// Loads an existing settings object into the widgets; latitude and longitude are narrowed
		/// to float.
		/// </summary>
		public void SetValuesFromSettings(YlandSettings settings)
		{
			YlandName = settings.mName;
			YlandSeed = settings.mSeed;
			YlandSize = settings.mSize;
			YlandHeight = settings.mHeight;
			YlandCount = settings.mYlandCount;
			YlandLatitude = (float)settings.mLatitude;
			YlandLongitude = (float)settings.mLongitude;
			YlandDate = settings.mYlandDateTime;
			YlandRandomEncounters = settings.mRandomEncounterDensity;
			YlandBiomeAreaId = settings.mBiomeAreaID;
			YlandLandscapeDefinitionId = settings.mLandscapeDefinition;
			YlandGameTimeScale = settings.mInitialGameTimeScale;
		}

		/// <summary>
		/// True from GenerateMap until the coroutine finishes; user actions check it to avoid
		/// starting a second generation.
		/// </summary>
		public bool IsGeneratingMap { get { return _mapGenerationCoro != null; } }

		// Hide objects while modifying settings.
		void ToggleHidden(bool disable)
		{
			foreach (GameObject go in m_ObjectsHiddenWhenModifying)
				if (go != null)
					go.SetActive(!disable);
		}

		/// <summary>
		/// An object may carry several of these components; each one found is toggled.
		/// </summary>
		void ToggleNonModifiables(bool disable)
		{
			foreach (GameObject go in m_ObjectsDisabledWhenModifying)
			{
				if (go == null)
					continue;

				Button button = go.GetComponent<Button>();

				if (button)
				{
					button.interactable = !disable;
				}

				Slider slider = go.GetComponent<Slider>();

				if (slider)
				{
					slider.interactable = !disable;
				}

				InputField inputField = go.GetComponent<InputField>();

				if (inputField)
				{
					inputField.interactable = !disable;
				}

				Dropdown dropdown = go.GetComponent<Dropdown>();

				if (dropdown)
				{
					dropdown.interactable = !disable;
				}
			}
		}

		void FadeNonModifiables(bool disable)
		{
			foreach (Text text in m_ObjectsFadedWhenModifying)
			{
				if (text == null)
					continue;

				Color color = text.color;
				color.a = disable ? 0.25f : 1.0f;
				text.color = color;
			}
		}

		void SizeTextRefresh()
		{
			// Truncates, so the default size of 0.75 shows as 0.
			m_SizeText.text = ((int)m_SliderSize.value).ToString();
		}

		void FractalityTextRefresh()
		{
		}

		void LandCountTextRefresh()
		{
			m_LandCountText.text = (m_SliderLandCount.value).ToString();
		}

		void LandHeightTextRefresh()
		{
			m_HeightText.text = (this.m_SliderLandHeight.value).ToString();
		}

		void PositionTextRefresh()
		{
			m_PositionText.text = CWorldCoordinates.GetPositionFormatedText(this.YlandLatitude, this.YlandLongitude, true);
		}

		/// <summary>
		/// Also renames the cached preview so it stays usable without regenerating.
		/// </summary>
		void RandomizeName()
		{
			this.YlandName = YlandNameGenerator.GetRandomName();

			if (_lastGeneratedSettings != null)
				_lastGeneratedSettings.mName = this.YlandName;
		}

		void RandomizeSeed()
		{
			this.YlandSeed = CTools.GenerateRandomSeed();
			this.ClearStoredSettings();
		}

		void RandomEncTextRefresh()
		{
		}

		/// <summary>
		/// Three fixed options whose indexes 0, 1 and 2 are the stored encounter density.
		/// </summary>
		void SetRandEncDropDownValues()
		{
			this.m_RandomEndDropdown.options.Clear();

			this.m_RandomEndDropdown.options.Add(new Dropdown.OptionData());
			this.m_RandomEndDropdown.options[0].text = LanguageManager.Instance.GetTextValue("gui.starter.ylandCreationMenu.randomSpots.none");

			this.m_RandomEndDropdown.options.Add(new Dropdown.OptionData());
			this.m_RandomEndDropdown.options[1].text = LanguageManager.Instance.GetTextValue("gui.starter.ylandCreationMenu.randomSpots.normal");

			this.m_RandomEndDropdown.options.Add(new Dropdown.OptionData());
			this.m_RandomEndDropdown.options[2].text = LanguageManager.Instance.GetTextValue("gui.starter.ylandCreationMenu.randomSpots.high");

			this.m_RandomEndDropdown.value = m_StoredRandomEncounters.Value;

			m_RandomEndDropdown.MatchCaptionTextToSelection();
		}

		/// <summary>
		/// Patches the cached preview instead of discarding it.
		/// </summary>
		public void OnRanEncDropDownValueChanged()
		{
			if (this._lastGeneratedSettings != null)
				_lastGeneratedSettings.mRandomEncounterDensity = this.YlandRandomEncounters;
		}

		/// <summary>
		/// Uses the same OnlyInExplore filter as the stored default in EnsureInitStoredValues, so
		/// that default has a matching option.
		/// </summary>
		void SetDropDownValues()
		{
			this.m_LandscapeDefDropdown.options.Clear();

			foreach (LandscapeDefinition landscapeDefinition in g.DB.Landscapes)
			{
				if (landscapeDefinition.OnlyInExplore)
					continue;

				this.m_LandscapeDefDropdown.options.Add(DropdownUtility.CreateOption(landscapeDefinition.NameTr, landscapeDefinition.ID.m_Id));
			}

			this.YlandLandscapeDefinitionId = m_StoredLandscapeDefinition.Value;

			m_LandscapeDefDropdown.MatchCaptionTextToSelection();
		}

		/// <summary>
		/// A landscape change invalidates the preview.
		/// </summary>
		public void OnDropDownValueChanged()
		{
			this.ClearStoredSettings();
			YGUICanvas.OnGUIElementClicked();
		}

		/// <summary>
		/// Shows 86400 seconds divided by the time scale as hours and minutes. Example: scale 30
		/// gives 2880 s, 48 min, so only minutes are shown; scale 1 gives 86400 s, 24 h and 0 min,
		/// so only hours.
		/// </summary>
		void RefreshGameSpeedText()
		{
			int timeStep = (int)(86400.0f / this.YlandGameTimeScale);
			int mins = timeStep / 60;
			int hours = mins / 60;
			mins %= 60;

			string result = string.Empty;

			if (hours > 0)
				result = hours.ToString() + LanguageManager.Instance.GetTextValue("general.abbrevHour") + " ";

			if (mins > 0)
				result = result + mins + " " + LanguageManager.Instance.GetTextValue("general.abbrevMinute");

			this.m_GameSpeedValueText.text = result;
		}

		/// <summary>
		/// With clear set, the caller takes the settings and their texture, which later
		/// SetGenerationResult calls no longer destroy.
		/// </summary>
		public YlandSettings GetLastGeneratedSettings(bool clear)
		{
			YlandSettings settings = _lastGeneratedSettings;

			if (clear)
            {
				_lastGeneratedSettings = null;
            }

			return settings;
		}

		public MapGenerationResult LastResult { get { return _result; } }

		/// <summary>
		/// Settings come from config, so StoreValues must run first to include the current widget
		/// values.
		/// </summary>
		public void GenerateMap(bool continueWhenDone)
		{
			// Don't wait for first bck update for text to change.
			this.m_PreviewSizeText.text = g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating");

			this.StoreValues();
			YlandSettings settings = CreateSettingsFromStoredValues(_scenario);
			CMapGenerator generator = CMapGenerator.GenerateMapInBackground(settings);
			_mapGenerationCoro = this.StartCoroutine(this.AwaitMapGenerationCoro(generator, settings, continueWhenDone));
		}

		/// <summary>
		/// Polls every 0.2 s and updates the progress line until the generator reports done. The
		/// handle is cleared before the result is applied, so the done callback sees no generation
		/// running.
		/// </summary>
		private IEnumerator AwaitMapGenerationCoro(CMapGenerator generator, YlandSettings settings, bool continueWhenDone)
		{
			this.m_GeneratingOverlay.SetActive(true);
			UiLoadingOverlay.Instance.ActivateLoadingSignOverlayOnly();
			string progressBase = "progress.generatingMapData".LocalizeBase() + "\n";

			while (true)
			{
				yield return YieldersUtil.WaitForSeconds(0.2f);

				if (generator.IsDone)
					break;

				UiLoadingOverlay.Instance.SetBottomProgressText(progressBase + generator.GetProgressString());
			}

			UiLoadingOverlay.Instance.IsOverlayActive = false;
			this.m_GeneratingOverlay.SetActive(false);
			_mapGenerationCoro = null;

			var result = generator.GetResult();

			SetGenerationResult(settings, result);

			// Set when OnCreateYland started this generation, so creation goes on without a second
			// click.
			if (continueWhenDone)
			{
				this._onDone(this);
			}
		}

		/// <summary>
		/// Destroys the old preview texture first. For settings without a texture, the result is
		/// copied into them and a texture is built and also used as the screenshot. Null settings
		/// reset the preview; the result is stored in either case.
		/// </summary>
		public void SetGenerationResult(YlandSettings settings, MapGenerationResult result)
		{
			if (_lastGeneratedSettings != null && _lastGeneratedSettings.mTexture2D)
			{
				UnityEngine.Object.Destroy(_lastGeneratedSettings.mTexture2D);
			}

			if (settings != null)
			{
				if (settings.mTexture2D == null)
				{
					CMapGenerator.StoreResultToSettings(result, settings);
					settings.mTexture2D = CMapGenerator.CreateMapTexture(result);
					settings.mScreenshot = settings.mTexture2D;
				}

				float mapLength = result.mapLen;
				// Example: mapLen 2.5 shows "2.50 km / 1.55 mi" (2.5 / 1.609 = 1.554).
				this.m_PreviewSizeText.text = mapLength.ToString("F2") + " km / " + (mapLength / 1.609f).ToString("F2") + " mi";

				this.m_MapPreview.texture = settings.mTexture2D;
				this.m_MapPreview.enabled = true;
				this.m_MapPrevewBcg.enabled = true;
				this.ToggleMakePreviewButton(false);
			}
			else
			{
				this.m_MapPreview.texture = null;
				this.m_MapPreview.enabled = false;
				this.m_MapPrevewBcg.enabled = false;
				this.ToggleMakePreviewButton(true);
			}

			this._lastGeneratedSettings = settings;
			this._result = result;
		}

		/// <summary>
		/// Reads only the config variables, never the widgets; the world is flagged as explore when
		/// the scenario guid equals the explore guid. The scenario is dereferenced, so it must not
		/// be null.
		/// </summary>
		public static YlandSettings CreateSettingsFromStoredValues(ScenarioSettings scenario)
		{
			YlandSettings settings = CMapGenerator.CreateSettings(
				m_StoredYlandName.Value,
				m_StoredSize.Value,
				m_StoredHeight.Value,
				m_StoredSeed.Value,
				m_StoredLat.Value,
				m_StoredLong.Value,
				m_StoredLandCount.Value, // land count
				m_StoredBiomeAreaID.Value,
				m_StoredLandscapeDefinition.Value,
				m_StoredYlandDate.Value, // yland date
				m_StoredRandomEncounters.Value,
				scenario.Guid == YSaveManager.ExploreGuid,
				scenario.Guid
			);
			settings.mInitialGameTimeScale = m_StoredGameTimeScale.Value;
			return settings;
		}

		void ToggleMakePreviewButton(bool enable)
		{
			this.m_MakePreview.interactable = enable;

			// Clears the size text, so no size is shown while there is no preview.
			if (enable)
				this.m_PreviewSizeText.text = string.Empty;
		}

		public void OnMakePreview()
		{
			if (!this.IsGeneratingMap)
			{
				this.GenerateMap(false);
			}
		}

		public void OnYlandNameEditDone()
		{
			if (this._lastGeneratedSettings != null)
				this._lastGeneratedSettings.mName = this.YlandName;
		}

		public void OnYlandNameChange()
		{
			if (this._lastGeneratedSettings != null)
				this._lastGeneratedSettings.mName = this.YlandName;
		}

		public void OnYlandSeedEditDone()
		{
			this.ClearStoredSettings();
		}

		public void OnSliderSizeAddOrSubst(bool add = true)
		{
			// Steps by 0.2, then runs the same refresh and invalidation as a drag.
			this.m_SliderSize.value += add ? 0.2f : -0.2f;
			OnSliderSizeChanged();
		}

		public void OnSliderLandCountAddOrSubst(bool add = true)
		{
			this.m_SliderLandCount.value += add ? 0.2f : -0.2f;
			OnSliderLandCountChanged();
		}

		public void OnSliderFractalityAddOrSubst(bool add = true)
		{
		}

		public void OnYlandSeedChange()
		{
			this.m_MapPreview.enabled = false;
			this.m_MapPrevewBcg.enabled = false;
			this.ClearStoredSettings();
		}

		/// <summary>
		/// Live check while typing: only the field color changes and the stored date is left alone.
		/// </summary>
		public void OnYlandDateStrChanged()
		{
			if (this.ParseDateString(true))
				this.ToggleDateInputTextColor(true);
			else
				this.ToggleDateInputTextColor(false);
		}

		/// <summary>
		/// On submit the stored date is updated or the text reverts to it, so the field is valid
		/// afterwards either way.
		/// </summary>
		public void OnYlandDateStrSubmit()
		{
			this.ParseDateString(false);
			this.ToggleDateInputTextColor(true);
		}

		public void OnYlandTimeStrChanged()
		{
			if (this.ParseTimeString(true))
				this.ToggleTimeInputTextColor(true);
			else
				this.ToggleTimeInputTextColor(false);
		}

		public void OnYlandTimeStrSubmit()
		{
			this.ParseTimeString(false);
			this.ToggleTimeInputTextColor(true);
		}

		public void OnSliderSizeChanged()
		{
			this.SizeTextRefresh();
			this.ClearStoredSettings();
			YGUICanvas.OnGUISliderDragged();
		}

		public void OnSliderHeightChanged()
		{
			this.LandHeightTextRefresh();
			this.ClearStoredSettings();
			YGUICanvas.OnGUISliderDragged();
		}

		public void OnSliderLandCountChanged()
		{
			// Truncates: a slider at 2.8 stores 2, while YlandCount would give 3.
			m_StoredLandCount.Value = (int)m_SliderLandCount.value;
			this.LandCountTextRefresh();
			this.ClearStoredSettings();
			YGUICanvas.OnGUISliderDragged();
		}

		public void OnRandomizeName()
		{
			if (IsGeneratingMap)
				return;

			this.RandomizeName();
		}

		public void OnRandomizeSeed()
		{
			if (IsGeneratingMap)
				return;

			this.RandomizeSeed();
		}

		public void OnPickPosition()
		{
			if (IsGeneratingMap)
				return;

			g.PanelManager.ShowPanel(this.m_GlobePanel);

			YGUICanvas.OnGUIElementClicked();
		}

		BiomeArea StoredBiomeArea
		{
			get { return g.DB.GetBiomeArea(new AssetID(m_StoredBiomeAreaID.Value)); }
		}

		private void RefreshLocationText()
		{
			this.m_PositionText.text = CGUIPanelYlandCreatorSimple.LocalizeLocationType(this.StoredBiomeArea);
		}

		/// <summary>
		/// An empty name fades in the warning and fades it out over 4 s, and nothing else happens.
		/// Otherwise a missing preview is generated and then completed, a cached one completes at
		/// once, and clicks during generation do nothing.
		/// </summary>
		public void OnCreateYland()
		{
			if (m_InputName.text.IsNullOrWhitespaces())
			{
				m_WarningText.enabled = true;
				m_WarningText.CrossFadeAlpha(1.0f, 0.0f, true);
				m_WarningText.CrossFadeAlpha(0.0f, 4.0f, true);
				return;
			}

			YGUIGeneralControlHint.Instance.UnRegisterAllControls();

			if (!this.IsGeneratingMap)
			{
				if (_lastGeneratedSettings == null)
				{
					this.GenerateMap(true);
				}
				else
				{
					this._onDone(this);
				}
			}
		}

		public void OnSelectImage()
		{
		}

		public void OnToggleBasicPanel()
		{
			if (!this.IsGeneratingMap)
			{
				_onSwitchToBasic(this);
			}
		}

		public void OnCancel()
		{
			if (this.IsGeneratingMap)
				return;

			// Drops the preview and its texture before handing control to the caller.
			this.ClearStoredSettings();
			this._onCancel(this);
		}

		void RefreshGlobePin()
		{
			// Places the globe pin from the stored latitude and longitude.
			this.m_Pin.transform.localPosition = CGUIPanelGlobe.LngAndLatToVector(m_StoredLat, m_StoredLong);
		}

		private void Modify()
		{
			UnityEngine.Debug.LogError("obsolete?");
			if (IsGeneratingMap)
				return;
		}

		public void OnGameSpeedSliderChange()
		{
			this.RefreshGameSpeedText();
			if (this._lastGeneratedSettings != null)
				this._lastGeneratedSettings.mInitialGameTimeScale = this.YlandGameTimeScale;
			YGUICanvas.OnGUISliderDragged();
		}

		/// <summary>
		/// Cached after the first read; for example, the en-US short pattern is M/d/yyyy.
		/// </summary>
		string DateFormat
		{
			get
			{
				if (m_DateFormat.IsNullOrWhitespaces())
					m_DateFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;

				return m_DateFormat;
			}
		}

		private void ClearStoredSettings()
		{
			SetGenerationResult(null, null);
		}

		string GetFormatedDate()
		{
			return m_StoredYlandDate.Value.ToString(this.DateFormat);
		}

		string GetFormatedTime()
		{
			// 24-hour clock with zero padding, for example 07:05.
			return m_StoredYlandDate.Value.ToString("HH:mm");
		}

		/// <summary>
		/// Parses with the culture-derived pattern under the invariant culture. On success with
		/// checkOnly off, it keeps the stored hour and minute and zeroes the seconds. On failure
		/// with checkOnly off, it puts the stored date back into the field.
		/// </summary>
		bool ParseDateString(bool checkOnly = false)
		{
			var formatString = this.DateFormat;
			DateTime checkTime = new DateTime();

			try
			{
				checkTime = DateTime.ParseExact(this.m_InputDate.text, formatString, System.Globalization.CultureInfo.InvariantCulture);
				if (!checkOnly)
					m_StoredYlandDate.Value = new DateTime(checkTime.Year, checkTime.Month, checkTime.Day, m_StoredYlandDate.Value.Hour, m_StoredYlandDate.Value.Minute, 0);

				return true;
			}
			catch (FormatException)
			{
				if (!checkOnly)
					this.m_InputDate.text = this.GetFormatedDate();

				return false;
			}
		}

		bool ParseTimeString(bool checkOnly = false)
		{
			int hour = 0;
			int minute = 0;

			if (CGameTimeManager.ParseTime(this.m_InputTime.text, out hour, out minute))
			{
				if (!checkOnly)
				{
					m_StoredYlandDate.Value = new DateTime(m_StoredYlandDate.Value.Year, m_StoredYlandDate.Value.Month, m_StoredYlandDate.Value.Day, hour, minute, 0);
					// The hour is written without padding, so 7 and 5 show as 7:05, while
					// GetFormatedTime gives 07:05.
					this.m_InputTime.text = hour.ToString() + ":" + minute.ToString("D2");
				}

				return true;
			}

			if (!checkOnly)
				this.m_InputTime.text = this.GetFormatedTime();

			return false;
		}

		/// <summary>
		/// Sets the highlighted color to red for invalid text and back to the captured color for
		/// valid text.
		/// </summary>
		void ToggleTimeInputTextColor(bool valid)
		{
			ColorBlock colors = this.m_InputTime.colors;
			colors.highlightedColor = valid ? m_ValidDateTextColor : Color.red;
			this.m_InputTime.colors = colors;
		}

		void ToggleDateInputTextColor(bool valid)
		{
			ColorBlock colors = this.m_InputDate.colors;
			colors.highlightedColor = valid ? m_ValidDateTextColor : Color.red;
			this.m_InputDate.colors = colors;
		}

	}
}
