/*
 * Drives the host-game panel. It lists the current server's scenarios as "Name (guid)" captions
 * and, for the chosen scenario, a NEW GAME entry followed by that scenario's saves. OK builds one
 * "start" command with the scenario guid, save name, max players and an optional password. For the
 * Create scenario with NEW GAME, it also adds world-generation settings from the sliders,
 * dropdowns and the name, seed, date and time fields. Those fields are validated when editing ends
 * and turn red if invalid. The lists are rebuilt on enable and whenever NetworkManager reports a
 * received scenario list.
 */
namespace ylands.ServerMonitor
{
	using quarero.ServerMonitor;
	using quarero;

	using System;
	using System.Globalization;
	using System.Threading;
	using System.Linq;
	using quarero;
	using quarero.ServerMonitor;
	using UnityEngine;
	using UnityEngine.UI;

	public class HostGame : GUI
	{
		#region GUI Variables
		public Button OKButton;
		public Button BackButton;

		public Dropdown ScenariosDropdown;
		public Dropdown SavesDropdown;

		public InputField MaxPlayersInputField;
		public InputField ServerPasswordInputField;

		public Canvas CreateModeCanvas;

		public Slider DayDurationSlider;
		public Slider LandCountSlider;
		public Slider LandSizeSlider;
		public Slider LandHeightSlider;

		public InputField YlandNameInput;
		public InputField SeedInput;

		public InputField DateInput;
		public InputField TimeInput;

		public Text DayDurationText;
		public Text LandCountText;
		public Text LandSizeText;
		public Text LandHeightText;

		public Dropdown LocationsDropdown;
		public Dropdown RandomSitesDropdown;
		public Dropdown TerrainTypeDropdown;

		Color _validDateTimeColor;
		#endregion

		[HideInInspector] public Server CurrentServer;

		const float GAME_TIME_SPEED_MAX = 30f;
		const float GAME_TIME_SPEED_MIN = 1f;

		/// <summary>
		/// The end-edit handlers set these flags, and StartGame checks them only for the Create
		/// scenario with NEW GAME.
		/// </summary>
		bool _isDateValid = true;
		bool _isTimeValid = true;
		bool _isNameValid = true;
		/// <summary>
		/// Date and time combined into the datetime parameter. The date parser keeps this value's
		/// hour and minute, and the time parser keeps its date, so either field can be edited
		/// alone.
		/// </summary>
		private DateTime _dateTime;

		void Awake()
		{
			this.BackButton.onClick.AddListener(PanelManager.Instance.GoBack);
			this.OKButton.onClick.AddListener(this.StartGame);

			this.ScenariosDropdown.onValueChanged.AddListener(this.OnScenariosDropdownValueChanged);
			this.SavesDropdown.onValueChanged.AddListener(this.OnSavesDropdownValueChanged);

			NetworkManager.OnScenarioListReceived += this.ScenarioListReceived;

			this.DayDurationSlider.onValueChanged.AddListener(this.DayDurationSliderValueChanged);
			this.LandCountSlider.onValueChanged.AddListener(this.LandCountSliderValueChanged);
			this.LandSizeSlider.onValueChanged.AddListener(this.LandSizeSliderValueChanged);
			this.LandHeightSlider.onValueChanged.AddListener(this.LandHeightSliderValueChanged);
			this.RandomSitesDropdown.value = 1;

			DateInput.onEndEdit.AddListener(DateEndEdit);
			TimeInput.onEndEdit.AddListener(TimeEndEdit);
			YlandNameInput.onEndEdit.AddListener(NameEndEdit);
			SeedInput.onEndEdit.AddListener(SeedEndEdit);

			// Captures the designed normal colour so all three Toggle methods can restore it after
			// showing red.
			_validDateTimeColor = DateInput.colors.normalColor;

			// Parses the initial field text so _dateTime and the validity flags match the inputs
			// before any edit.
			ParseDateString();
			ParseTimeString();
		}

		public void OnEnable()
		{
			this.RefreshGUI();
			// A fresh random seed is generated every time the panel is shown.
			SeedInput.text = CTools.GenerateRandomSeed();
		}

		void ScenarioListReceived(Server server)
		{
			this.RefreshGUI();
		}

		void OnDestroy()
		{
			NetworkManager.OnScenarioListReceived -= this.ScenarioListReceived;
		}

		private void RefreshGUI()
		{
			// Clearing first means a server with no scenarios shows empty dropdowns instead of
			// stale entries.
			this.ScenariosDropdown.options.Clear();
			this.SavesDropdown.options.Clear();
			this.ScenariosDropdown.RefreshShownValue();
			this.SavesDropdown.RefreshShownValue();

			if (this.CurrentServer != null)
			{
				foreach (Scenario scenario in this.CurrentServer.ScenarioSavesDictionary.Keys)
				{
					this.ScenariosDropdown.options.Add(new Dropdown.OptionData(scenario.Name + " (" + scenario.Guid + ")"));
				}
				this.ScenariosDropdown.RefreshShownValue();
				this.MaxPlayersInputField.text = this.CurrentServer.MaxPlayers.ToString();
				this.ServerPasswordInputField.text = this.CurrentServer.ServerPassword;
				// Adding options does not raise onValueChanged, so this call fills the saves list
				// for whatever scenario the caption now shows.
				this.OnScenariosDropdownValueChanged(0);
			}

			this.SavesDropdown.RefreshShownValue();
		}

		void OnScenariosDropdownValueChanged(int a)
		{
			string scenarioGuidSaveName = this.ScenariosDropdown.captionText.text;
			
			if (scenarioGuidSaveName != string.Empty)
			{
				int guidStartIndex = scenarioGuidSaveName.LastIndexOf('(');
				// The name is everything before the space that precedes the last '('. The lookup
				// below needs both name and guid to match a key.
				string scenarioName = scenarioGuidSaveName.Substring(0, guidStartIndex - 1);
				int guidEndIndex = scenarioGuidSaveName.LastIndexOf(')');
				int guidLength = guidEndIndex - guidStartIndex - 1;
				string scenarioGuid = scenarioGuidSaveName.Substring(guidStartIndex + 1, guidLength);
				
				Scenario currentScenario = this.CurrentServer.ScenarioSavesDictionary.Keys.FirstOrDefault(
					x=> x.Name == scenarioName && x.Guid == new Guid (scenarioGuid));

				this.SavesDropdown.ClearOptions();
				// NEW GAME sits at index 0, which OnSavesDropdownValueChanged uses to recognise a
				// new game.
				this.SavesDropdown.options.Add(new Dropdown.OptionData("NEW GAME"));
				foreach (SavedGame saves in this.CurrentServer.ScenarioSavesDictionary[currentScenario])
				{
					this.SavesDropdown.options.Add(new Dropdown.OptionData(saves.Name));
				}

				this.SavesDropdown.RefreshShownValue();

				// The create-mode settings canvas is shown only for the Create scenario caption.
				if (this.ScenariosDropdown.captionText.text == "Create (03cdabcd-abcd-abcd-abcd-abcdabcdabcd)")
				{
					this.CreateModeCanvas.gameObject.SetActive(true);
				}
				else
				{
					this.CreateModeCanvas.gameObject.SetActive(false);
				}
			}
		}

		void StartGame()
		{
			string scenarioGuidSaveName = this.ScenariosDropdown.captionText.text;
			
			if (scenarioGuidSaveName != string.Empty)
			{
				int guidStartIndex = scenarioGuidSaveName.LastIndexOf('(');
				int guidEndIndex = scenarioGuidSaveName.LastIndexOf(')');
				int guidLength = guidEndIndex - guidStartIndex - 1;
				string scenarioGuid = scenarioGuidSaveName.Substring(guidStartIndex + 1, guidLength);

				// The save caption is sent as is, so a fresh game reaches the server with "NEW
				// GAME" as its save name.
				string currentSaveName = this.SavesDropdown.captionText.text;
				
				ServerMonitorMessage message = new ServerMonitorMessage();
				ServerMonitorMessage.Command startCommand = message.AddCommand("start");
				startCommand.AddParameter("scenarioGuid", scenarioGuid);
				startCommand.AddParameter("saveName", currentSaveName);
				startCommand.AddParameter("maxPlayers", this.MaxPlayersInputField.text);

				// An empty password is left out instead of being sent as an empty parameter.
				if (!string.IsNullOrEmpty(this.ServerPasswordInputField.text))
				{
					startCommand.AddParameter("password", this.ServerPasswordInputField.text);
				}

				if (this.ScenariosDropdown.captionText.text == "Create (03cdabcd-abcd-abcd-abcd-abcdabcdabcd)" &&
				    this.SavesDropdown.captionText.text == "NEW GAME")
				{
					// Returning here drops the partly built message unsent and keeps the panel
					// open.
					if (!this._isDateValid || !this._isTimeValid || !this._isNameValid)
					{
						return;
					}

					startCommand.AddParameter("ylandname", this.YlandNameInput.text);
					startCommand.AddParameter("seed", this.SeedInput.text);
					startCommand.AddParameter("location", this.LocationsDropdown.value.ToString());
					// "O" is the round-trip format, so the value does not depend on the UI
					// culture.
					startCommand.AddParameter("datetime", _dateTime.ToString("O"));
					startCommand.AddParameter("dayduration", this.DayDurationSlider.value.ToString());
					// Dropdown indices are zero-based, so one is added and the first option is
					// sent as 1.
					startCommand.AddParameter("randomsites", (this.RandomSitesDropdown.value + 1).ToString());
					startCommand.AddParameter("landcount", this.LandCountSlider.value.ToString());
					startCommand.AddParameter("landsize", this.LandSizeSlider.value.ToString());
					startCommand.AddParameter("landheight", this.LandHeightSlider.value.ToString());
					startCommand.AddParameter("terraintype", (this.TerrainTypeDropdown.value + 1).ToString());
				}

				this.CurrentServer.SendMessage(message);
				this.CurrentServer.AddServerLog("Launching game...");
				PanelManager.Instance.GoBack();
			}
		}

		/// <summary>
		/// Maps the day-duration slider to a time speed in reverse: 0 gives 30, 1 gives 1, and 0.5
		/// gives 15.5. Lerp clamps its factor, so values outside 0..1 act as the nearest end. The
		/// setter applies the inverse mapping.
		/// </summary>
		public float YlandGameTimeScale
		{
			get
			{ 
				return Mathf.Lerp(
					GAME_TIME_SPEED_MIN, 
					GAME_TIME_SPEED_MAX,
					(1f - this.DayDurationSlider.value)); 
			}
			set
			{
				this.DayDurationSlider.value = 1f - Mathf.InverseLerp(
					                               GAME_TIME_SPEED_MIN,
					                               GAME_TIME_SPEED_MAX,
					                               value);
			}
		}

		void OnSavesDropdownValueChanged(int value)
		{
			if (this.ScenariosDropdown.captionText.text == "Create (03cdabcd-abcd-abcd-abcd-abcdabcdabcd)" && value == 0)
			{
				this.CreateModeCanvas.gameObject.SetActive(true);
			}
			else
			{
				this.CreateModeCanvas.gameObject.SetActive(false);
			}
		}

		void RefreshGameSpeedText()
		{
			// Real seconds per in-game day is 86400 divided by the speed. Speed 30 gives 2880 s,
			// shown as "48 m", and speed 1 gives 86400 s, shown as "24h ". Seconds are dropped, so
			// a duration under a minute leaves the label empty.
			int numOfSeconds = (int)((24f * 60f * 60f) / this.YlandGameTimeScale);
			int min = numOfSeconds / 60;
			int hours = min / 60;
			min %= 60;

			string dayDuration = string.Empty;

			if (hours > 0)
			{
				dayDuration = hours.ToString() + "h ";
			}

			if (min > 0)
			{
				dayDuration += min + " m";
			}

			this.DayDurationText.text = dayDuration;
		}

		private bool ParseDateString()
		{
			// Only the pattern follows the current culture; the text itself is parsed with
			// InvariantCulture.
			string dateFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
			DateTime dateTime = new DateTime();
			try
			{
				dateTime = DateTime.ParseExact(DateInput.text, dateFormat, CultureInfo.InvariantCulture);
				// Keeps the hour and minute already taken from the time field, with seconds set to
				// zero.
				_dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, _dateTime.Hour, _dateTime.Minute, 0);
				_isDateValid = true;

				return true;
			}
			catch (FormatException)
			{
				_isDateValid = false;

				return false;
			}
		}

		private bool ParseTimeString()
		{
			int hours = 0;
			int minutes = 0;
			if (CGameTimeManager.ParseTime(TimeInput.text, out hours, out minutes))
			{
				// Rewrites the field in normalised form, so hours 9 and minutes 5 become "9:05".
				TimeInput.text = hours.ToString() + ":" + minutes.ToString("D2");
				_dateTime = new DateTime(_dateTime.Year, _dateTime.Month, _dateTime.Day, hours, minutes, 0);
				_isTimeValid = true;
				return true;
			}

			_isTimeValid = false;
			return false;
		}

		void ToggleTimeInputTextColor(bool valid)
		{
			ColorBlock cb = TimeInput.colors;
			cb.normalColor = valid ? _validDateTimeColor : Color.red;
			TimeInput.colors = cb;
		}

		void ToggleDateInputTextColor(bool valid)
		{
			ColorBlock cb = DateInput.colors;
			cb.normalColor = valid ? _validDateTimeColor : Color.red;
			DateInput.colors = cb;
		}

		void ToggleNameInputTextColor(bool valid)
		{
			ColorBlock cb = YlandNameInput.colors;
			cb.normalColor = valid ? _validDateTimeColor : Color.red;
			YlandNameInput.colors = cb;
		}

		void TimeEndEdit(string a)
		{
			this.ToggleTimeInputTextColor(this.ParseTimeString());
		}

		void DateEndEdit(string a)
		{
			this.ToggleDateInputTextColor(this.ParseDateString());
		}

		void NameEndEdit(string value)
		{
			// A blank or whitespace-only name marks the form invalid and turns the field red.
			this._isNameValid = !StringUtil.IsNullOrWhitespaces(value);
			this.ToggleNameInputTextColor(this._isNameValid);
		}

		void SeedEndEdit(string value)
		{
			// Clearing the seed refills it with a new random seed instead of leaving it blank.
			if (StringUtil.IsNullOrWhitespaces(value))
			{
				this.SeedInput.text = CTools.GenerateRandomSeed();
			}
		}

		void LandHeightSliderValueChanged(float value)
		{
			this.LandHeightText.text = value.ToString();
		}

		void LandSizeSliderValueChanged(float value)
		{
			this.LandSizeText.text = value.ToString();
		}

		void DayDurationSliderValueChanged(float value)
		{
			// Only the day-duration label is derived, and it reads YlandGameTimeScale instead of
			// the value passed in.
			this.RefreshGameSpeedText();
		}

		void LandCountSliderValueChanged(float value)
		{
			this.LandCountText.text = value.ToString();
		}
	}
}
