/*
 * Base component for a menu panel. It tracks its own open state, switches its GameObject on and
 * off, and on opening wires up right-stick or mouse-wheel scrolling, LB/RB tab cycling, gamepad
 * button hints and the initial selection. Callers drive it through OnFocusGained and OnFocusLost,
 * which route every open or close through OnOpenOrClose. ProcessEvents polls child listeners and
 * Escape, while Update acts only while g.PanelManager.Current is this panel. Static members carry
 * state shared by all panels: the on-screen keyboard return flags and the single active input
 * field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	/// <summary>
	/// Container of a set of GUI elements (sign content) that can be displayed as a menu.
	/// Note that all panels are by default disabled in the scene.
	/// </summary>
	public class CGUIPanel : MonoBehaviour
	{	
		/// <summary>
		/// When true, OnFocusGained restores GOFocusedPreOnScreenKeyboard instead of the initial
		/// selection. OnFocusGainedDelayed resets it to false one frame after focus is gained.
		/// </summary>
		public static bool ReturnsFromOnScreenKeyboard {get;set;}
		/// <summary>
		/// EvaluateInputFieldControls stores YGUIPanelButton.TextFieldActivatorButton here before
		/// showing the keyboard. Only the panel that owns that object reselects it and then clears
		/// it.
		/// </summary>
		public static GameObject GOFocusedPreOnScreenKeyboard {get;set;}
		public static bool PlayerInitedOnSubmit {get;set;}
        /// <summary>
        /// Backing field of ActiveInputField; being static, one input field at most is tracked
        /// across all panels.
        /// </summary>
        private static InputField s_ActiveInputField;

		/// <summary>
		/// Picked up by SelectIntialControl. If it is null, a warning is logged unless
		/// m_NoInitSelRequired is set.
		/// </summary>
		public GameObject m_InitialSelection; // optional initial control to be selected
		public bool m_NoInitSelRequired;

		private static List<CGUIPanel> OpenPanels = new List<CGUIPanel>();					
		public static CGUIPanel s_ActivePanel;

        public bool IsBeingClosed { get; set; }
		public bool m_FadesIn; // special properties for signs
		public bool m_FadesOut;
		/// <summary>
		/// When set, OnFocusGained shows the click blocker behind this panel using
		/// m_BlockerTransparency and m_BlockerDimmerAlpha, and OnFocusLost hides it again.
		/// </summary>
		public bool m_BlockClicksBelow;
		public bool m_NoClosingSound, m_NoOpeningSound; // for whatever reason the sound is played/not played when the panel is hidden/shown
		public Image m_SliderHandleImg; // fetched from panel by script because maintaining links on shortcuts is a pai
		/// <summary>
		/// m_ClickOutsideClosesThis makes HandleClickBlockerClicked step back in the panel
		/// succession. m_DontStoreInSuccList makes closing force-remove the panel from the
		/// manager's sink.
		/// </summary>
		public bool m_ClickOutsideClosesThis, m_DontStoreInSuccList;

		/// <summary>
		/// Read through CloseOtherPanels: another open panel closes itself in OnFocusLost when this
		/// panel becomes current with the flag set.
		/// </summary>
		public bool m_CloseOthers = true; // close open panels when opening this one? may have to be more advanced
		public YGUIClickBlocker.EBlockerVisbility m_BlockerTransparency = YGUIClickBlocker.EBlockerVisbility.ALWAYS_VISIBLE;
		public float m_BlockerDimmerAlpha = 0.65f;
		/// <summary>
		/// Only affects closing: opening always activates the GameObject, while closing leaves it
		/// active when this is true.
		/// </summary>
		public bool m_KeepGOActive;
		/// <summary>
		/// If either is non-null, OnOpenOrClose starts EvaluateGamepadOrMWheelScroll on open.
		/// </summary>
		public Scrollbar m_ScrBarToScrollWRStick, m_ScrBarToScrollWMWheel; // workaround: programmer can manually add this to panels without scrollbars to have them scrollable with R-stick or mwheel
		
		/// <summary>
		/// When non-empty, opening adds LB/RB listeners calling OnSelectablesViaRBLBPrev/Next. Each
		/// entry needs a Button component, because switching invokes its onClick.
		/// </summary>
		public Selectable[] m_TabsChangedViaRBLB;
		public bool m_NoAutoGamepadHints;
		public bool m_ShowSelectGamepadHint = true;
		public float m_GamepadScrollBarSpeed = 1f;
		/// <summary>
		/// Index 0 is the LB hint key and index 1 the RB hint key. An empty entry falls back to
		/// general.tabs.prev or general.tabs.next.
		/// </summary>
		public string[] m_PrevAndNextHintIdx = new string[2];
		protected float m_TimeOpened;

		private Selectable m_CurrentActiveTabButton;

		protected CGUIPanel m_PreviousPanel;
		protected bool m_Inited;
		/// <summary>
		/// Frame of the last OnInit; InitedThisFrame compares it with the current frame.
		/// </summary>
		private int m_InitFrame;
		private int m_LastEnabledFrame;
		protected float m_LastTimeClicked;
		private GameObject m_ElementToSelect;
		/// <summary>
		/// If any of these keys is down, CheckSearchEnableByTyping does not treat the input as
		/// typing. The set covers modifiers, arrows, mouse buttons, confirm keys and the gamepad
		/// face buttons.
		/// </summary>
		private static readonly KeyCode[] _toggleSearchIgnoreKeys = new KeyCode[] {
			KeyCode.Tab,
			KeyCode.RightAlt,
			KeyCode.LeftAlt,
			KeyCode.LeftWindows,
			KeyCode.RightWindows,
			KeyCode.LeftShift,
			KeyCode.RightShift,
			KeyCode.RightControl,
			KeyCode.LeftControl,
			KeyCode.UpArrow,
			KeyCode.DownArrow,
			KeyCode.LeftArrow,
			KeyCode.RightArrow,
			KeyCode.LeftArrow,
			KeyCode.Mouse0,
			KeyCode.Mouse1,
			KeyCode.F12,
			KeyCode.KeypadEnter,
			KeyCode.Return,
			GamepadInput.GamePad.GetKeycode(GamepadInput.GamePad.Button.A),		// gamepad navigation triggers
			GamepadInput.GamePad.GetKeycode(GamepadInput.GamePad.Button.B),
			GamepadInput.GamePad.GetKeycode(GamepadInput.GamePad.Button.X),
			GamepadInput.GamePad.GetKeycode(GamepadInput.GamePad.Button.Y),		
		};
		
		/// <summary>
		/// Lazy-cache flag checked by ProcessEvents and cleared by ResetListenersAndButtons.
		/// </summary>
		private bool m_ButtonPressListenersStored;
		private YGUIButtonPressListener[] m_ButtonPressListeners;

		private bool m_ButtonsStored;
		private YGUIPanelButton[] m_Buttons;

		private bool m_FirstTimeInitDone;
		
		private bool m_IsOpen;
		public bool IsOpen { get { return m_IsOpen; } set{ m_IsOpen = value; } }

		private void OnDestroy()
		{
		}
		
		/// <summary>
		/// Do things that are relevant even if the panel is not opened (keybind changes)
		/// </summary>
		/// <returns> False if this function should NOT continue to call OnInit() after everything has been initialized. </returns>
		protected virtual bool FirstTimeInit()
		{
			if( m_FirstTimeInitDone )
				return false; //return false if already called

			m_FirstTimeInitDone = true;
			return true;
		}

		private void OnDisable()
		{
		}
		
		protected virtual void OnInit()
		{
			m_Inited = true;
			m_InitFrame = Time.frameCount;
		}
	
		void Start()
		{
		}
		
		/// <summary>
		/// The caches are otherwise kept for the panel's lifetime, so clear them to make the next
		/// ProcessEvents re-fetch the child components.
		/// </summary>
		public void ResetListenersAndButtons()
		{
			m_ButtonPressListenersStored = false;
			m_ButtonsStored = false;
		}
		
		public virtual void ProcessEvents()
		{
			if(!m_ButtonPressListenersStored)
			{
				StoreButtonPressListeners();
			}

			if(!m_ButtonsStored)
			{
				StoreButtons();
			}

			//"listener first - loop"
			foreach (var listener in m_ButtonPressListeners)
			{
				listener.CheckForPress();
			}

			// Escape is handled after every listener has had its CheckForPress for this frame.
			CheckForEscPress();
		}

		private void CheckForEscPress()
		{
			// Remembers the first button clicked so that one Escape press triggers one button
			// only.
			YGUIPanelButton submitsOnceActivated = null;

			if (!CanCloseViaEscape())
				return;

			if (Input.GetKeyDown(KeyCode.Escape) || CheckInventorySpecialClose())
			{
				foreach (var but in m_Buttons)
				{
					if (but.SubmitsOnEscPress)
					{
						if( submitsOnceActivated == null )
						{
							submitsOnceActivated = but;
							// With two SubmitsOnEscPress buttons, the first in hierarchy order is
							// clicked and the second only logs the error.
							but.SimulateClick();
						}
						else
						{
							Debug.LogError( "Multiple buttons activated on ESC active!" );
						}
					}
				}
			}
		}

		protected virtual bool CanCloseViaEscape()
		{
			return true;
		}

		/// <summary>
		/// Returns true only for a YGUICharPanel when the TOGGLE_CHARACTER_PANEL binding (primary
		/// or secondary) and Tab itself are both pressed this frame. A binding on another key
		/// therefore returns true only if Tab is pressed in the same frame.
		/// </summary>
		private bool CheckInventorySpecialClose()
		{
			// inventory is closable via ESC/TAB
			if( this is YGUICharPanel )
			{
				Keybind kb = KeyboardBindings.Instance.Get(ActionTrigger.TOGGLE_CHARACTER_PANEL);
				bool keybindStrokeActivated = Input.GetKeyDown(KeyCode.Tab);

				if( kb.Primary.Key.GetDown() || kb.Secondary.Key.GetDown() )
				{
					// yes, close
					if( keybindStrokeActivated )
					{
						return true;
					}
				}
			}

			return false;
		}

		private void StoreButtonPressListeners()
		{
			// GetComponentsInChildren skips inactive children by default, so listeners activated
			// later are missed until ResetListenersAndButtons.
			m_ButtonPressListeners = GetComponentsInChildren<YGUIButtonPressListener>();
			m_ButtonPressListenersStored = true;
		}

		private void StoreButtons()
		{
			m_Buttons = GetComponentsInChildren<YGUIPanelButton>();
			m_ButtonsStored = true;
		}
		
		/// <summary>
		/// Called by subclasses when open state of the container changes.
		/// </summary>
		protected virtual void OnOpenOrClose(bool open)
		{
			if(open == IsOpen)
			{
				Debug.LogError("Panel already open/closed: " + this + " open: " + open);
				return;
			}

			IsOpen = open;

			// The GameObject is activated before the coroutines below start, since StartCoroutine
			// fails on an inactive object.
			if( open || !m_KeepGOActive )
				gameObject.SetActive(open);

			if( !open && DontStoreInSuccList )
				g.PanelManager.ForceRemoveFromSink( this );
			
			if(open)
			{
				if(m_ScrBarToScrollWRStick != null || m_ScrBarToScrollWMWheel != null)
					StartCoroutine(EvaluateGamepadOrMWheelScroll());
			}
			
			if(!open)
			{
				// Stops the scroll loop, the input field coroutine and any delayed selection when
				// the panel closes.
				StopAllCoroutines();
			}
			
			if(open)
			{
				EnsureSelectablesViaRBLBSetup();
			}
			
			if(!m_NoAutoGamepadHints)
				RefreshButtonHints();

			if(open)
			{
				IsBeingClosed = false;
				CControls.OnControllerTypeChanged += HandleControlChange;
			}
			else
			{
				// StopAllCoroutines does not clear this handle. Without nulling it, Update would
				// see a stale handle and never start another input field coroutine.
				m_InputFieldControlsEvalCoro = null;
				m_LastFocusedGameObject = null;
				CControls.OnControllerTypeChanged -= HandleControlChange;
			}

			YGuiUtility.CloseAnyOpenDropdowns();

			if( open )
				m_TimeOpened = Time.realtimeSinceStartup;
		}

		protected bool InitedThisFrame
		{
			get
			{
				return m_InitFrame == Time.frameCount;
			}
		}

		public bool IsActive
		{
			get
			{
				return g.PanelManager.Current == this;
			}
		}

		public virtual void OnFocusGained()
		{
			// Guards against a second call in the same rendered frame. The > 0 test lets a first
			// call on frame 0 through, because the field starts at 0.
			if( m_LastPanelFocusGainedFrame > 0 && m_LastPanelFocusGainedFrame == Time.renderedFrameCount )
				return;

			m_LastPanelFocusGainedFrame = Time.renderedFrameCount;

			// A panel that gains focus while closed is opened here; one already open is only
			// refreshed.
			if( !IsOpen ) //slipstream for charpanel opening via sign
				OnOpenOrClose( true );
			else
				RefreshPanel();

			if(m_BlockClicksBelow && CSingleton<YGUIClickBlocker>.Instance != null)
				CSingleton<YGUIClickBlocker>.Instance.Show(transform, m_BlockerTransparency, m_BlockerDimmerAlpha);
			
			// Subscribed regardless of m_BlockClicksBelow; OnFocusLost removes the handler again.
			CSingleton<YGUIClickBlocker>.Instance.OnBlockerClicked += HandleClickBlockerClicked;
			
			// The stored object is restored only if it lies under this panel, so another panel
			// gaining focus leaves it in place.
			if( ReturnsFromOnScreenKeyboard && GOFocusedPreOnScreenKeyboard != null && YGuiUtility.GetParentPanel(GOFocusedPreOnScreenKeyboard) == this )
			{
				if (GOFocusedPreOnScreenKeyboard != null)
					EventSystem.current.SetSelectedGameObject(GOFocusedPreOnScreenKeyboard);
				GOFocusedPreOnScreenKeyboard = null;
			}
			else
			{
				SelectIntialControl ();
			}
			
			g.Tooltip.Hide();

			// The coroutine only runs when the panel is active and enabled, so otherwise the flag
			// stays set.
			if( isActiveAndEnabled )
				StartCoroutine( OnFocusGainedDelayed() );
		}


		private IEnumerator OnFocusGainedDelayed()
		{
			yield return null;

			// Cleared one frame after focus is gained, so it stays true for the rest of the frame
			// in which focus was gained.
			ReturnsFromOnScreenKeyboard = false;
		}


		public virtual void RefreshPanel()
		{}

		public virtual void OnFocusLost()
		{
			CGUIPanel currFocus = g.PanelManager.Current;
			if( IsOpen )
			{
				// && binds tighter than ||, so this closes when there is no current panel, when
				// another current panel has CloseOtherPanels, or when the current panel is
				// EnteredFromPanel. Example: opening B with m_CloseOthers false over A leaves A
				// open.
				if( currFocus == null || (currFocus != this && currFocus.CloseOtherPanels || currFocus == EnteredFromPanel ) )
				{
					OnOpenOrClose( false );
				}
			}

			if(m_BlockClicksBelow && CSingleton<YGUIClickBlocker>.Instance != null)
				CSingleton<YGUIClickBlocker>.Instance.Hide();
			
			CSingleton<YGUIClickBlocker>.Instance.OnBlockerClicked -= HandleClickBlockerClicked;
			
			g.Tooltip.Hide();
		}

		public virtual void ForceClose()
		{
			g.PanelManager.GoBackInPanelSuccession();
		}

		public static void CloseAllOpenPanels()
		{
			// Iterates a snapshot, so the list can change during ForceClose without breaking the
			// loop.
			CGUIPanel[] copy = OpenPanels.ToArray();
			for( int i = 0; i < copy.Length; i++ )
			{
				// Only the current panel is closed, by stepping back in the succession.
				if( copy[i].IsActive )
					copy[i].ForceClose();
			}
		}
	
		/// <summary>
		/// Specifies if its okay to close this panel when another opens? Used to make panels closable or not from other panels (for example CharPanel is usually closable (when opening inventory, we want to close it), unless we are on tab 2, "Traders")
		/// </summary>
		public bool CloseOtherPanels
		{
			get { return m_CloseOthers; }	
		}
		
		public bool DontStoreInSuccList
		{
			get{ return m_DontStoreInSuccList; }	
		}
		
		public bool DontSetAsPreviousPanel
		{ get; set; }
		
		/// <summary>
		/// Gets the selected entry
		/// </summary>
		public virtual GameObject SelectedEntryGO
		{
			get{ return null; }	
		}
		
		/// <summary>
		/// Sets the selected entry
		/// </summary>
		public virtual void SetSelectedEntry(YlandSettings entry, ylands.mp.SessionInfo session, GameObject entryGO, ScenarioSettings scs = null)
		{}
		
		/// <summary>
		/// The currently active scope listcontent
		/// </summary>
		public virtual GameObject ActiveListContent
		{
			get{ return null; }	
		}
		
		public void OverridePrevPanel(CGUIPanel panel)
		{
			m_PreviousPanel = panel;
		}

		protected void Update()
        {
            // Arrow and Enter handling and input-field tracking apply only to the current panel.
            if (!IsActive)
                return;

			// With nothing selected, the first arrow or Enter press turns keyboard selection on
			// and asks the selector to pick an element. The last-focused object is reset so that
			// any later selection counts as a change.
			if( EventSystem.current.currentSelectedGameObject == null )
			{
                if (Input.GetKeyDown(KeyCode.RightArrow)
                 || Input.GetKeyDown(KeyCode.LeftArrow)
                 || Input.GetKeyDown(KeyCode.UpArrow)
                 || Input.GetKeyDown(KeyCode.DownArrow)
                 || Input.GetKeyDown(KeyCode.Return)
                 || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    YGUIMenuItemSelector.KeyboarSelectionActive = true;
                    YGUIMenuItemSelector.SelectionAnGUIElement();
                }
                m_LastFocusedGameObject = null;
            }
            else if (EventSystem.current.currentSelectedGameObject != m_LastFocusedGameObject)
            {
                // Input fields are tracked only in gamepad mode, and only when no field is already
                // active.
                if (g.GamepadActive)
                {
                    m_LastFocusedGameObject = EventSystem.current.currentSelectedGameObject;
                    if (ActiveInputField == null)
                    {
                        InputField inputField = null;
                        inputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField>();
                        // Only fields under this panel start the coroutine, and only if none is
                        // running.
                        if (inputField != null && YGuiUtility.GetParentPanel(inputField.gameObject) == this)
                        {
                            if (m_InputFieldControlsEvalCoro == null)
                                m_InputFieldControlsEvalCoro = StartCoroutine(EvaluateInputFieldControls(inputField));
                        }
                    }
                }
            }
		}


        private Coroutine m_InputFieldControlsEvalCoro;
        private GameObject m_LastFocusedGameObject;
        private int m_LastPanelFocusGainedFrame;

        /// <summary>
        /// Takes ownership of ActiveInputField and, after one frame, shows the on-screen keyboard
        /// once if a gamepad is active. It exits once the field is cleared or the keyboard stops
        /// being the current panel. Resetting the handle lets Update start it again for the next
        /// field.
        /// </summary>
        private IEnumerator EvaluateInputFieldControls(InputField inputField)
        {
            ActiveInputField = inputField;
            bool onScreenKeyboardShown = false;

            while (true)
            {
                yield return null;

                if (g.GamepadActive && !onScreenKeyboardShown)
                {
                    onScreenKeyboardShown = true;
                    // Remembers the activator button so that OnFocusGained can reselect it on
                    // return.
                    GOFocusedPreOnScreenKeyboard = YGUIPanelButton.TextFieldActivatorButton;
                    g.PanelManager.ShowPanel(YGUIOnScreenKeyboard.Instance);
                    YGUIOnScreenKeyboard.Instance.Init(inputField);
                }

                if (ActiveInputField == null || (onScreenKeyboardShown && !YGUIOnScreenKeyboard.Instance.IsActive))
                {
                    m_InputFieldControlsEvalCoro = null;
                    yield break;
                }
            }
        }

        public static InputField ActiveInputField
        {
            get{ return s_ActiveInputField; }
            set{ s_ActiveInputField = value; }
        }
		
		public void RefreshButtonHints()
		{
			// Hints belong to the current panel only; other panels would otherwise overwrite them.
			if( g.PanelManager.Current != this )
				return;
			if(m_NoAutoGamepadHints)
				return;
		
			YGUIGeneralControlHint glh = CSingleton<YGUIGeneralControlHint>.Instance;
			if( glh == null )
				return;
			
			bool gpMode = (CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD);
			
			// All registered hints are cleared first, so the set always reflects this panel alone.
			glh.UnRegisterAllControls();

			// The A "select" hint is added only if something is focused and it is not a slot.
			if( m_ShowSelectGamepadHint && gpMode && YGUIMenuItemSelector.FocusedObject != null ) // don't show this button select hints if there are no entries in the panel (container/contend/sep files needs that)
			{
				var slotContent =YGUIMenuItemSelector.FocusedObject.gameObject.GetComponent<YGUISlotContent>();
				if (slotContent == null)
					glh.RegisterGamepadControl("general.hint.gamepadSelectButton", GamepadInput.GamePad.Button.A, gameObject);
			}
			
			// Every cancel button gets a B hint, except on the CharPanel. cancelGO ends up as the
			// last of them, and that button's listener is skipped below so its B hint is not
			// registered a second time.
			YGUIPanelButton[] buttons = GetComponentsInChildren<YGUIPanelButton>();
			GameObject cancelGO = null;
			for( int i = 0; i < buttons.Length; i++ )
			{
				if( buttons[i].m_PressOnCancel )
				{
					if( gpMode )
						if( g.YCanvasGUI == null || this != g.YCanvasGUI.CharPanel ) // nevermind which panel the YCanvasGUI is using, this is a special case where we want to hide the B hint of CHARpanel
						{
							cancelGO = buttons[i].gameObject;
							glh.RegisterGamepadControl( "gui.general.backToPrevPanel", GamepadInput.GamePad.Button.B, buttons[i].gameObject );
						}
				}
			}
			
			YGUIButtonPressListener[] lsnrs = GetComponentsInChildren<YGUIButtonPressListener>();
			for( int i = 0; i < lsnrs.Length; i++ )
			{
				if( lsnrs[i].gameObject != cancelGO )
				{
                    if (lsnrs[i].m_ListenForGamepad && gpMode && lsnrs[i].AdditionalConditionsToBecomeActiveMet())
					{
						// A listener with neither a gamepad button nor a non-button control
						// removes the generic select hint before registering its own hint.
						if( lsnrs[i].m_GamepadButton == GamepadInput.GamePad.Button.NIL && lsnrs[i].m_GamepadNonButton == YGUIGeneralControlHint.ENonButtonGamepadControl.NONE //because if there is an A button clickable thing, we dont want to show "SELECT"
							&& lsnrs[i].m_ListenForGamepad )
							glh.UnRegisterControl( "general.hint.gamepadSelectButton" );
						lsnrs[i].RegisterHint();
					}
				}
			}
		}
		
		private void HandleControlChange()
		{
			if( !m_NoAutoGamepadHints )
				RefreshButtonHints();
		}
		
		/// <summary>
		/// Replaces the stored initial selection for all later calls, not just this one.
		/// </summary>
		public void SelectIntialControl(GameObject go)
		{
			m_InitialSelection = go;
			this.SelectIntialControl();
		}

		public void SelectIntialControl()
		{	
			if( m_InitialSelection )
			{
                YGUIMenuItemSelector.ElementToBeSelected = m_InitialSelection;
                // With the mouse, only the selector's ElementToBeSelected is set and nothing is
                // selected directly.
                if (YGUIMenuItemSelector.KeyboarSelectionActive || CSingleton<CControls>.Instance.ActiveControllerType == ControllerType.GAMEPAD)
                {
                	StartCoroutine( SelectInitialButtonDelayed() );
                }
            }
            else
			{
				if( !m_NoInitSelRequired )
					Debug.LogWarning( "No initial selection set for panel " + this.gameObject, this.gameObject );
            }
		}
		
		/// <summary>
		/// Runs every frame until StopAllCoroutines on close. The step is input × deltaTime ×
		/// factor × handle size. Example for the stick: y = 1, dt 0.016, size 0.25, speed 1 gives 1
		/// × 0.016 × 2 × 0.25 = 0.008 per frame. The same values with a 0.1 wheel step give 0.1 ×
		/// 0.016 × 20 × 0.25 = 0.008. Scrollbar clamps the value to 0..1.
		/// </summary>
		private IEnumerator EvaluateGamepadOrMWheelScroll()
		{
			EnsureHintListenerExists();
			CControls controls = CSingleton<CControls>.Instance;
			// Without a CControls instance the loop never runs and no scrolling happens.
			if(controls == null)
				yield break;
			
			while(true)
			{
				if(controls.ActiveControllerType == ControllerType.GAMEPAD)
				{
					if(m_ScrBarToScrollWRStick != null && m_ScrBarToScrollWRStick.gameObject.activeInHierarchy)
					{
						Vector2 axis = GamepadInput.GamePad.GetAxis(GamepadInput.GamePad.Axis.RightStick);

						if(axis != Vector2.zero)
						{
							m_ScrBarToScrollWRStick.value += axis.y * Time.deltaTime * 2f / (1f / m_ScrBarToScrollWRStick.size) * m_GamepadScrollBarSpeed;
							OnPlayerMovedScrollbar();
						}
					}
				}
				else
				{
					if(controls.ActiveControllerType == ControllerType.KEYBOARD)
					{
						if(m_ScrBarToScrollWMWheel != null && m_ScrBarToScrollWMWheel.gameObject.activeInHierarchy)
						{
							float wheel = Input.GetAxis("Mouse ScrollWheel");
							if(wheel != 0f)
							{
								m_ScrBarToScrollWMWheel.value += wheel * Time.deltaTime * 20f / (1f / m_ScrBarToScrollWMWheel.size);
								OnPlayerMovedScrollbar();
							}

						}
					}
				}

				yield return null;
			}
		}

		protected virtual void OnPlayerMovedScrollbar()
		{
		}

		/// <summary>
		/// Added listeners stay on the GameObject, so an existing right-stick listener is checked
		/// first to avoid adding a duplicate scroll hint on each open.
		/// </summary>
		private void EnsureHintListenerExists()
		{
			YGUIButtonPressListener[] lsnrs = GetComponentsInChildren<YGUIButtonPressListener>();
			for(int i = 0; i < lsnrs.Length; i++)
			{
				if(lsnrs[i].m_ListenForGamepad && lsnrs[i].m_GamepadNonButton == YGUIGeneralControlHint.ENonButtonGamepadControl.RIGHT_STICK_AXIS)
					return;
			}
			
			YGUIButtonPressListener brnc = gameObject.AddComponent<YGUIButtonPressListener>();
			brnc.SetupGamepadControl(GamepadInput.GamePad.Button.A, YGUIGeneralControlHint.ENonButtonGamepadControl.RIGHT_STICK_AXIS, "general.hint.scroll", gameObject, null);
		}

		/// <summary>
		/// LB and RB listeners are added only if missing, so repeated opens find them and add
		/// nothing.
		/// </summary>
		private void EnsureSelectablesViaRBLBSetup()
		{
			if(m_TabsChangedViaRBLB != null && m_TabsChangedViaRBLB.Length > 0)
			{
				YGUIButtonPressListener[] lsnrs = GetComponentsInChildren<YGUIButtonPressListener>();
				bool existsLB = false;
				bool existsRB = false;
				foreach(var lsnr in lsnrs)
				{
					if(lsnr.m_ListenForGamepad && lsnr.m_GamepadButton == GamepadInput.GamePad.Button.LeftShoulder)
						existsLB = true;					
					if(lsnr.m_ListenForGamepad && lsnr.m_GamepadButton == GamepadInput.GamePad.Button.RightShoulder)
						existsRB = true;					
				}
				
				YGUIButtonPressListener brnc;
				if(!existsLB)
				{
					brnc = gameObject.AddComponent<YGUIButtonPressListener>();
					brnc.SetupGamepadControl(GamepadInput.GamePad.Button.LeftShoulder, YGUIGeneralControlHint.ENonButtonGamepadControl.NONE, (!string.IsNullOrEmpty(m_PrevAndNextHintIdx[0])) ? m_PrevAndNextHintIdx[0] : "general.tabs.prev", gameObject, "OnSelectablesViaRBLBPrev");
				}
				if(!existsRB)
				{
					brnc = gameObject.AddComponent<YGUIButtonPressListener>();
					brnc.SetupGamepadControl(GamepadInput.GamePad.Button.RightShoulder, YGUIGeneralControlHint.ENonButtonGamepadControl.NONE, (!string.IsNullOrEmpty(m_PrevAndNextHintIdx[1])) ? m_PrevAndNextHintIdx[1] : "general.tabs.next", gameObject, "OnSelectablesViaRBLBNext");
				}
			}
		}
		
		public void OnSelectablesViaRBLBPrev()
		{
			// With a single tab there is nowhere to move.
			if(m_TabsChangedViaRBLB.Length == 1)
				return;
			
			ActivatePrevActiveTab();
		}
		
		public void OnSelectablesViaRBLBNext()
		{
			if(m_TabsChangedViaRBLB.Length == 1)
				return;

			ActivateNextActiveTab();
		}
		
		/// <summary>
		/// Walks forward with wrap-around, skipping null or inactive tabs, and activates the first
		/// usable one. Example: with three tabs, current index 2 and tab 0 inactive, it tries 0,
		/// skips it and picks 1. Coming back to the start index changes nothing.
		/// </summary>
		public void ActivateNextActiveTab()
		{
			int currActIdx = CurrentActiveTabIdx;
			while(true)
			{
				currActIdx++;
				if(currActIdx == m_TabsChangedViaRBLB.Length)
					currActIdx = 0;
				if(currActIdx == CurrentActiveTabIdx ) // we arrived back where we were, abort (all are inactive, btw)
					break;
				if(m_TabsChangedViaRBLB[currActIdx] != null && m_TabsChangedViaRBLB[currActIdx].gameObject.activeInHierarchy)
				{
					// Started before onClick. The coroutine runs up to its first yield at once, so
					// it records the selection from before the click.
					EnsureSelectedButtonStaysActive();
					m_TabsChangedViaRBLB[currActIdx].gameObject.GetComponent<Button>().onClick.Invoke();
					m_CurrentActiveTabButton = m_TabsChangedViaRBLB[currActIdx];
					EventSystem.current.SetSelectedGameObject(m_CurrentActiveTabButton.gameObject);
					break;
				}
			}
		}
		
		/// <summary>
		/// Mirror of ActivateNextActiveTab; stepping below 0 wraps to the last index.
		/// </summary>
		public void ActivatePrevActiveTab()
		{
			int currActIdx = CurrentActiveTabIdx;
			while(true)
			{
				currActIdx--;
				if(currActIdx == -1)
					currActIdx = m_TabsChangedViaRBLB.Length-1;
				if(currActIdx == CurrentActiveTabIdx ) // we arrived back where we were, abort (all are inactive, btw)
					break;
				if(m_TabsChangedViaRBLB[currActIdx] != null && m_TabsChangedViaRBLB[currActIdx].gameObject.activeInHierarchy)
				{
					EnsureSelectedButtonStaysActive();
					m_TabsChangedViaRBLB[currActIdx].gameObject.GetComponent<Button>().onClick.Invoke();
					m_CurrentActiveTabButton = m_TabsChangedViaRBLB[currActIdx];
					EventSystem.current.SetSelectedGameObject(m_CurrentActiveTabButton.gameObject);
					break;
				}
			}
		}
		
		void EnsureSelectedButtonStaysActive()
		{
			this.StartCoroutine(EnsureSelectedButtonStaysActiveCor());
		}

		IEnumerator EnsureSelectedButtonStaysActiveCor()
		{
			// If the click deactivated the selected control's page, focus falls back to the
			// current tab button.
			GameObject formerSelGO = EventSystem.current.currentSelectedGameObject;
			yield return null; // run the onclick (with possibly tab page deactivated) to see if it broke selected gui controls
			
			if( formerSelGO == null || !formerSelGO.activeInHierarchy )
				EventSystem.current.SetSelectedGameObject(CurrentActiveTabButton.gameObject); // select tab hdr button if something else was deleted by onclick above
		}
		
		/// <summary>
		/// Returns -1 when the current button is not in the array. The setter indexes the array
		/// directly, so its value must be in range, and it refreshes the hints afterwards.
		/// </summary>
		public int CurrentActiveTabIdx
		{
			get
			{
				for(int i = 0; i < m_TabsChangedViaRBLB.Length; i++)
				{
					if(m_TabsChangedViaRBLB[i] == CurrentActiveTabButton)
						return i;
				}
				return -1;
			}
			set
			{
				CurrentActiveTabButton = m_TabsChangedViaRBLB[value];
				this.RefreshButtonHints();
			}
		}
		
		public Selectable CurrentActiveTabButton
		{
			get
			{
				// Needs a non-empty m_TabsChangedViaRBLB; falls back to the first tab.
				if(m_CurrentActiveTabButton == null) // in case it was not initialized properly in one or more panels, prevent future crashes
					m_CurrentActiveTabButton = m_TabsChangedViaRBLB[0];
				return m_CurrentActiveTabButton;
			}
			set
			{
				m_CurrentActiveTabButton = value;
			}
		}

		public void PlayGUIClickSound()
		{
			YGUICanvas.OnGUIElementClicked();
		}
		
		public virtual void OnItemRenameDone(string name)
		{
		}
		
		/// <summary>
		/// Steps back in the panel succession and always returns false.
		/// </summary>
		public bool OnDefaultCancel()
		{
			g.PanelManager.GoBackInPanelSuccession();
			return false;
		}
		
		public CGUIPanel EnteredFromPanel { get; set; }

        protected static CGUIPanel _panelBeingEnabled = null;

		/// <summary>
		/// Waits one frame before selecting; an inactive target only logs an error. The selection
		/// sound is muted just around this one SetSelectedGameObject call.
		/// </summary>
		private IEnumerator SelectInitialButtonDelayed()
		{
			yield return null;

			if(!m_InitialSelection.activeInHierarchy)
			{
				Debug.LogError("Trying to select inactive GUI object " + m_InitialSelection);
				yield break;
            }

			// Mutes the selection sound only for the selection made by this coroutine.
			CSingleton<CSFXManager>.Instance.IgnoreNextSelectionSound = true;

            Debug.Log("SelectInitialButtonDelayed for " + this + " " + m_InitialSelection);
			// set the selection directly
			EventSystem.current.SetSelectedGameObject(m_InitialSelection, null);

			CSingleton<CSFXManager>.Instance.IgnoreNextSelectionSound = false;
		}

		private IEnumerator FadeSignContent(bool show)
		{
			CanvasGroup cg = GetComponent<CanvasGroup>();
			// Without a CanvasGroup, or with the matching fade flag off, the content is shown or
			// hidden at once at full alpha.
			if(!cg ||
			   (show && !m_FadesIn) ||
			   (!show && !m_FadesOut)
			  )
			{
				if(cg)
					cg.alpha = 1;
				
				gameObject.SetActive(show);

				yield break;
			}
			
			
			float duration = 0.15f;

			float targetAlpha = (show) ? 1 : 0;
			float startAlpha = cg.alpha;

			float t = 0;
			while(cg.alpha != targetAlpha)
			{
				// Mathf.Lerp clamps t, so the loop ends when t reaches 1. Example: 0.15 s at dt
				// 0.016 adds about 0.107 per frame, roughly ten frames.
				t += Time.deltaTime/duration;
				cg.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);					
				yield return null;
			}

			if(!show)
			{
				gameObject.SetActive(false);
			}
		}

		private void CloseOpenDropList()
		{
			// Only closes a dropdown when the selected object itself carries the Dropdown.
			GameObject go = EventSystem.current.currentSelectedGameObject;
			if(go != null)
			{
				Dropdown dropDown = go.GetComponent<Dropdown>();
				if(dropDown != null)
				{
					dropDown.Hide();
				}
			}
		}
		
		private void HandleClickBlockerClicked()
		{
			if(m_ClickOutsideClosesThis)
			{
				g.PanelManager.GoBackInPanelSuccession();
			}
		}
		
		public virtual void SpecButtonActivated(int notificationIdx, int notificationIdx2)
		{
		}

		protected static bool CheckSearchEnableByTyping(FrameInput input)
		{
			// True when some key went down and none of the ignore keys is down. A plain letter
			// returns true; the same letter with Shift held returns false.
			if (input.bAnyKeyDown)
			{
				foreach (var key in _toggleSearchIgnoreKeys)
				{
					if (input[key].bDown)
						return false;
				}
				return true;//don't activate when hitting certain keys
			}
			else
				return false;
		}

        protected bool IsATPressed(ActionTrigger at)
        {
            return g.PanelManager.IsATPressed(at);
        }

		/// <summary>
		/// Checks run in order and the first match wins. Every path returns false, so the work lies
		/// in the side effects.
		/// </summary>
		protected bool ProcessInputCommon(FrameInput input, InputField m_SearchField, bool m_IngoreInput, Scrollbar m_ItemGridScrollbar)
		{
			if (m_IngoreInput)
			{
				return false;
			}

			// m_SearchField is dereferenced without a check, so callers must pass one.
			if (m_SearchField.isFocused)
				return false;

			if (!input.FirstTime)
				return false;

			if (CController._ToggleInventoryEvt(input))
			{
				return false;
			}
			else if (CheckSearchEnableByTyping(input))
			{
				m_SearchField.ActivateInputField();
				// The typed input replaces whatever text the field held.
				m_SearchField.text = input.InputString;
				return false;
			}
			else if (input.EvtDown(ActionTrigger.ABSTRACT_CLOSE))
			{
				g.PanelManager.GoBackInPanelSuccession();
				return false;
			}
			else if (!g.CharPanel.IsActive && CController._EnterChatEvt(input))
			{
				return false;
			}
			else if (CController._ScrollScrollbarEvt(input, m_ItemGridScrollbar))
			{
				g.Tooltip.Hide();
				return false;
			}

			return false;
		}

		/// <summary>
		/// Slider clamps to its range. On a float slider from 0 to 100 each press adds 20.
		/// </summary>
		public void SliderButtonUpPressed(Slider slider)
		{
			if(slider.wholeNumbers)
				slider.value = slider.value + 1; //if it is integer, only increment by one.. looks better than doing a 1/5th of the range=most of the time 20 etc.
			else
				slider.value += (slider.maxValue - slider.minValue)/5; //if settings is float range by nature, use an increment that feels good
		}
		
		public void SliderButtonDownPressed(Slider slider)
		{
			if(slider.wholeNumbers)
				slider.value -= 1; //if it is integer, only decrement by one.. looks better than doing a 1/5th of the range=most of the time 20 etc.
			else
				slider.value -= (slider.maxValue - slider.minValue)/5; //if settings is float range by nature, use an increment that feels good
		}
		
		public void SliderButtonUpPressedItmList(Scrollbar scrollbar)
		{
			// Moves one handle length. Example: size 0.25 jumps a quarter of the range, and
			// Scrollbar clamps the value to 0..1.
			scrollbar.value += scrollbar.size;
		}
		
		public void SliderButtonDownPressedItmList(Scrollbar scrollbar)
		{
			scrollbar.value -= scrollbar.size;
		}

		public float LastTimeClickedChoice
		{
			get { return m_LastTimeClicked; }
			set
			{
				m_LastTimeClicked = value;
			}
		}
		
		public virtual void LoadDefaultValues()
		{}
		
	}
}
