/*
 * Turns a Unity Button into a panel button with several input paths: pointer events, keyboard
 * Enter, a gamepad button checked every frame, and an optional gamepad B listener when it is set
 * to press on cancel. A press can open a linked input field and reselect the button once editing
 * ends, or lock up/down navigation to a list. Locking records the button in two static fields,
 * which OnDisable and OnDestroy clear if they still point at it. Gamepad presses go through
 * Press(true), which invokes onClick while a flag makes the default click listener skip, so Press
 * runs once. It also shows tooltips and drag-over highlighting through a YGUIMenuItemSelector,
 * which it adds when absent.
 */
namespace ylands.gui {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using ylands;
	using ylands.persistence;
	using UnityEngine.EventSystems;
	using GamepadInput;

	public class YGUIPanelButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, IDropHandler {

		public enum ESelectionObjType {
			LIGHT = 0,
			DARK = 1,
			DISABLED = 2,
			GREEN = 3
		}

		/// <summary>
		/// Static, so each role is held by at most one button across all instances; both are set
		/// while a button locks navigation to its list and are cleared only by the button that
		/// holds them.
		/// </summary>
		public static YGUIPanelButton s_CancelOverrideButton;
		public static YGUIPanelButton s_ButtonLockingSelection;

		/// <summary>
		/// Real time of the last SimulateClick, with zero meaning none yet; within 0.1 s of it
		/// SimulateClick returns early and gamepad checking ignores presses.
		/// </summary>
		public static float LastTimeButtonPressed { get; set; }

		public Color m_HoverColor = Color.red;

		public static bool s_IgnoreCancelKey;

		[SerializeField]
		private Image m_OnSelectObjectInside;

        public bool m_HasGamepadButton;
        public GamePad.Button m_GamepadButton;
        public bool m_ShowGamepadButtIconInsideButton;
        public bool m_HideGamepadButton;
        public bool m_PressOnCancel;

        [Tooltip("If set then no graphic is rendered, but component is still active")]
        public bool m_Invisible;
        [Tooltip("A textfield that will be activated when the button is pressed")]
        public InputField m_InputFieldToActivate;
        [Tooltip("The list control (if any) also belonging to the textfield")]
        public bool m_LockFocusToListOnActivate;
        public Selectable m_ListSelObjDown;
        public Selectable m_ListSelObjUp;

		public ESelectionObjType m_SelectionObjType;

		public CGUIPanel m_PanelToNotifyOnSelect;
		public int m_NotificationIdx;

		public UiDropHandler DropHandler;

		public static GameObject TextFieldActivatorButton { get; set; }

		public bool m_PlayDefaultClick = true;

		public string m_ButtonTooltipDB;
		public float m_TooltipOffset;
		public GameObject m_AfterSubmitFocusThis;

		#pragma warning disable 0414
		/// <summary>
		/// True while up/down navigation is locked to the list targets; Press reads it to decide
		/// whether the next press unlocks.
		/// </summary>
		private bool m_NavLockedTolist;

		public bool m_ColorSetExternally;

		/// <summary>
		/// Copy of the explicit navigation links captured in Awake, restored when the list lock
		/// ends.
		/// </summary>
		private Navigation m_DefaultNavigation;

		private Image m_GamepadButtonImage;

		public Color m_DefaultColor;
		private Button m_Button;
		private string m_ButtonTooltip = String.Empty;
		private string m_CurrLangCode = String.Empty;
		private bool m_DeselectOnDragOverEnds;
		private YGUIMenuItemSelector m_Selector;
		/// <summary>
		/// Handle of the running ShowSelectionObjDelayed coroutine, kept so pointer exit or drop
		/// can stop it.
		/// </summary>
		private Coroutine m_DelayedSelectionCor;
		/// <summary>
		/// Set only while Press invokes onClick itself.
		/// </summary>
		private bool m_InSimulatedPress;

#pragma warning restore 0414

		void Awake() {

			m_Button = GetComponent<Button>();

			if(m_Button == null) {
				Debug.LogWarning("No button component found at " + this.gameObject);
			}

			m_DefaultColor = m_Button.colors.normalColor;

			if(m_Button.onClick != null) {
				m_Button.onClick.AddListener(() => {
					OnButtonClickedDefault();
				});
			}

			AttachMenuSelectorScript();

            if (m_Invisible) {
                SetInvisible();
            }

			// Must run before any list lock changes the navigation, since ResetDefNavigation
			// restores exactly this copy.
			StoreDefNavigation();

			RefreshSelObj();
		}

		/// <summary>
		/// Reuses an existing YGUIMenuItemSelector or adds one, so m_Selector is non-null after
		/// Awake.
		/// </summary>
		private void AttachMenuSelectorScript() {

			m_Selector = GetComponent<YGUIMenuItemSelector>();

			if(m_Selector == null) {
				m_Selector = gameObject.AddComponent<YGUIMenuItemSelector>();
			}
		}

		void Start() {
			EnsureToolTipUpdated();
		}

		void OnEnable() {

            // Runs on every enable, but AttachGamepadEscListener returns early if a listener
            // already exists.
            if (m_PressOnCancel) {
                AttachGamepadEscListener();
            }

			m_DelayedSelectionCor = null;

			// Restarts the gamepad checking that StopAllCoroutines in OnDisable ended.
			RestartGamepadButtonCheck();
		}

		/// <summary>
		/// Attachs the script that listens for the esc keypress is needed
		/// </summary>
		void AttachGamepadEscListener() {

			// At most one listener per object: an existing one is kept unchanged.
			YGUIButtonPressListener listener = gameObject.GetComponent<YGUIButtonPressListener>();

			if(listener != null) {
				return;
			}

			listener = gameObject.AddComponent<YGUIButtonPressListener>();

			listener.IsActive = true;
			// Configures the listener to react to gamepad B and send the event name SimulateClick
			// to this object, matching this component's SimulateClick method.
			listener.m_GamepadButton = GamePad.Button.B;
			listener.m_EventListener = gameObject;
			listener.m_SimulateEventGOClick = true;
			listener.m_EventName = "SimulateClick";
		}

		void OnDisable() {

			// Stopping all coroutines ends the endless gamepad checking loop and any pending
			// delayed release; the reset calls then drop static references that point at this
			// button.
			StopAllCoroutines();
			ResetCancelOverrideCheck();
			ResetStatLock();
			ResetCancelOverrideCheck();
		}

		void OnDestroy() {

			ResetCancelOverrideCheck();
			ResetStatLock();
		}

		private void EnsureToolTipUpdated() {

			// The text for m_ButtonTooltipDB is fetched only when none is cached or the loaded
			// language differs from the cached code, so a language switch refreshes the tooltip on
			// the next hover; an empty key leaves the cache untouched.
			if(!String.IsNullOrEmpty(m_ButtonTooltipDB)) {
				if(String.IsNullOrEmpty(m_ButtonTooltip) || !m_CurrLangCode.Equals(LanguageManager.Instance.LoadedLanguage)) {
					m_ButtonTooltip = LanguageManager.Instance.GetTextValue(m_ButtonTooltipDB);
					m_CurrLangCode = LanguageManager.Instance.LoadedLanguage;
				}
			}

		}

		/// <summary>
		/// Text fields take some time until they actually loose focus when pressing intert on the keyboard
		/// </summary>
		private IEnumerator WaitForInputFieldFocusDone() {

			// The field's focus is checked only from the next frame on.
			yield return null;

			// While the input field has focus
			while(m_InputFieldToActivate.isFocused || (YGUIOnScreenKeyboard.Instance != null && YGUIOnScreenKeyboard.Instance.IsActive)) {
				yield return null;
			}

			// Wait a frame and re-select the button
			EventSystem.current.SetSelectedGameObject(null);

			// Hack: Prevent unwanted sound effect
			CSFXManager.Instance.IgnoreNextSelectionSound = true;

			EventSystem.current.SetSelectedGameObject(this.gameObject, null);

			// Revert hack
			CSFXManager.Instance.IgnoreNextSelectionSound = false;
		}

		private void ActivateLinkedInputField() {

			// Static record of which button opened the field.
			TextFieldActivatorButton = this.gameObject;

			// Activate inputu field
			m_InputFieldToActivate.ActivateInputField();

			// Clears earlier waiting coroutines so only one waits for focus, then restarts the
			// gamepad checking that StopAllCoroutines also ended.
			StopAllCoroutines();
			RestartGamepadButtonCheck();
			StartCoroutine(WaitForInputFieldFocusDone());
		}

		/// <summary>
		/// Same reselect sequence as the end of WaitForInputFieldFocusDone, for callers that report
		/// directly that editing has finished.
		/// </summary>
		public void OnTextFieldEditDone() {

			// Reselect this button so that keyboard controls continue to work
			EventSystem.current.SetSelectedGameObject(null);

			// Hack: Prevent unwanted sound effect
			CSFXManager.Instance.IgnoreNextSelectionSound = true;

			EventSystem.current.SetSelectedGameObject(this.gameObject, null);

			// Revert hack
			CSFXManager.Instance.IgnoreNextSelectionSound = false;

		}

		#region Local Navigation

		private void StoreDefNavigation() {

			m_DefaultNavigation = new Navigation();
			// Copies only the four links; the stored mode is always Explicit.
			m_DefaultNavigation.mode = Navigation.Mode.Explicit;
			m_DefaultNavigation.selectOnUp 		= m_Button.navigation.selectOnUp;
			m_DefaultNavigation.selectOnDown 	= m_Button.navigation.selectOnDown;
			m_DefaultNavigation.selectOnLeft 	= m_Button.navigation.selectOnLeft;
			m_DefaultNavigation.selectOnRight 	= m_Button.navigation.selectOnRight;
		}

		private void ResetDefNavigation() {
			m_Button.navigation = m_DefaultNavigation;
		}

		public void LockNavigationToList(bool enable) {

			// Asking for the current state does nothing.
			if(enable == m_NavLockedTolist) {
				return;
			}

			m_NavLockedTolist = enable;

			// Restarting is needed because StopAllCoroutines also ends the gamepad checking loop.
			StopAllCoroutines();
			RestartGamepadButtonCheck();

			if(enable) {

				s_CancelOverrideButton = this;

				// Up and down point at the two list selectables while left and right are cleared,
				// so navigation can only move into the list.
				Navigation nav = new Navigation();
				nav.mode = Navigation.Mode.Explicit;
				nav.selectOnUp 		= m_ListSelObjUp;
				nav.selectOnDown 	= m_ListSelObjDown;
				nav.selectOnLeft 	= null;
				nav.selectOnRight 	= null;

				m_Button.navigation = nav;

				s_ButtonLockingSelection = this;

			} else {
				s_ButtonLockingSelection = null;

                if (s_CancelOverrideButton == this) {
                    // The override is released a frame later, so it still points at this button
                    // for the rest of the current frame.
                    StartCoroutine(ReleaseCancelOverrideDelayed());
                }

                // Reports unlock state 0 to the panel, if one is set.
                if (m_PanelToNotifyOnSelect != null) {
                    m_PanelToNotifyOnSelect.SpecButtonActivated(m_NotificationIdx,0);
                }

				ResetDefNavigation();
			}

		}

		#endregion

		#region Events

		public void OnSubmit(BaseEventData eventData) {

			// Only a held Return or keypad Enter activates the field here; submits from other
			// inputs do nothing in this method.
			if(m_InputFieldToActivate != null &&
				(Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
			) {

				m_InputFieldToActivate.ActivateInputField();

				// Focus this button again after activation
				StartCoroutine(ReselectInputFieldButtonKeyboardControl());
			}
		}

		/// <summary>
		/// Unlike WaitForInputFieldFocusDone, this ignores the on-screen keyboard and does not
		/// suppress the selection sound.
		/// </summary>
		private IEnumerator ReselectInputFieldButtonKeyboardControl() {

			yield return null;

			// While the input field has focus
			while(m_InputFieldToActivate.isFocused) {
				yield return null;
			}

			EventSystem.current.SetSelectedGameObject(this.gameObject, null);
		}

		private void Press(bool simulatedPress = false) {

            if (!g.IsInStarterScene ) { 
                g.Controller.bSkipNextFrameInput = true;
            }

            // One action in priority order: unlock if locked, else open the linked field, else
            // lock to the list if configured.
            if (m_NavLockedTolist) {
				LockNavigationToList(false);
			} else if(m_InputFieldToActivate) {
				ActivateLinkedInputField();
			} else if(m_LockFocusToListOnActivate) {
				LockNavigationToList(true);
			}

			// Runs after the toggle, so the panel gets the new state: locking reports 1, and
			// unlocking reports 0 after LockNavigationToList already reported 0.
			if(m_PanelToNotifyOnSelect != null) {
				int navLockedToListI = m_NavLockedTolist ? 1 : 0;
				m_PanelToNotifyOnSelect.SpecButtonActivated(m_NotificationIdx,navLockedToListI);
			}

			g.Tooltip.Hide();

			// Simulate even handler
			if(simulatedPress) {
				// Invokes onClick; OnButtonClickedDefault skips this invoke so Press runs once.
				m_InSimulatedPress = true;
				try {
					GetComponent<Button>().onClick.Invoke();
				} finally {
					m_InSimulatedPress = false;
				}
			}
		}

		public void OnButtonClickedDefault() {
			// With no gamepad active, onClick never reaches Press; OnPointerClick still handles
			// the pointer side.
			if (!g.GamepadActive || m_InSimulatedPress)
				return;

			Press();
		}

		// event handler!
		public void OnSelect(BaseEventData eventData) {

		}

		/// <summary>
		/// Handles pointer over
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData) {

			EnsureToolTipUpdated();

			// A tooltip shows only with non-empty cached text and an interactable button;
			// otherwise any visible tooltip is hidden.
			if(!String.IsNullOrEmpty(m_ButtonTooltip) && m_Button.interactable) {
				g.Tooltip.ShowID(m_ButtonTooltip, this.transform.position, 0f, false, m_TooltipOffset, false);
			} else if(g.Tooltip) {
				g.Tooltip.Hide();
			}

			// When dragging something over a slot, highlight the button, and dehighlight when someone else is hover over the button
			if(YGUISlotContent.ContentDragged != null) {
				m_DeselectOnDragOverEnds = true;

				// The handler is called with true while hovering, and only a true result
				// highlights the button; m_DeselectOnDragOverEnds is set even when it returns
				// false.
				if(DropHandler != null && DropHandler.Invoke(this, YGUISlotContent.ContentDragged, true)) {
					m_Selector.ShowSelectionObj();

					if(ButtonNeedsDelayedSelectionHack()) {
						m_DelayedSelectionCor = StartCoroutine(ShowSelectionObjDelayed());
					}
				}
			}
		}

		private bool ButtonNeedsDelayedSelectionHack() {

			// Matches the object name exactly against three fixed names.
			return(gameObject.name.Equals("Button Inventory") || gameObject.name.Equals("Button Cube") || gameObject.name.Equals("Button Crafting"));
		}

		/// <summary>
		/// Hides the selection object, shows it again after 0.15 s of scaled time, then clears its
		/// own handle.
		/// </summary>
		private IEnumerator ShowSelectionObjDelayed() {
			m_Selector.HideSelectionObj();
			yield return new WaitForSeconds(0.15f);
			m_Selector.ShowSelectionObj();

			m_DelayedSelectionCor = null;
		}

		private void KillSelectionObjDelayedCoro() {

			// With no coroutine running this only clears the handle.
			if(m_DelayedSelectionCor != null) {
				StopCoroutine(m_DelayedSelectionCor);
			}
			m_DelayedSelectionCor = null;
		}

		/// <summary>
		/// Handles pointer leaving
		/// </summary>
		public void OnPointerExit(PointerEventData eventData) {

			if(g.Tooltip) {
				g.Tooltip.Hide();
			}

			// Stopping the delayed coroutine first keeps it from showing the selection again after
			// the pointer has left.
			KillSelectionObjDelayedCoro();

			// Reset when dragging something over a slot
			if(YGUISlotContent.ContentDragged != null && m_DeselectOnDragOverEnds) {
				m_Selector.HideSelectionObj();
			}
			m_DeselectOnDragOverEnds = false;
		}

		/// <summary>
		/// Handles on click events - plays the click, activates the linked input field and hides the tooltip
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) {

			// m_PlayDefaultClick gates only the click sound call; the input field and tooltip
			// steps run regardless.
			if(m_PlayDefaultClick) {
				YGUICanvas.OnGUIElementClicked();
			}

			if(m_InputFieldToActivate) {
				ActivateLinkedInputField();
			}

			if(g.Tooltip) {
				g.Tooltip.Hide();
			}
		}

		public bool SubmitsOnEscPress {
			get {
				// True only when the object is active in the hierarchy, set to press on cancel,
				// and interactable.
				return gameObject.activeInHierarchy && m_PressOnCancel && m_Button.interactable;
			}
		}

		public static bool IgnoreCancelKey {
			get {
				return s_IgnoreCancelKey;
			}
			set {
				s_IgnoreCancelKey = value;
			}
		}

		public static void UnlockAnySelection(bool deselect = true) {
			// Unlocks whichever button currently holds the list lock, if any.
			if(s_ButtonLockingSelection) {
				s_ButtonLockingSelection.LockNavigationToList(false);
			}
		}

		/// <summary>
		/// Verifies if the currently selected game object in the EventSystem is a dropdown list item.
		/// </summary>
		private bool DropDownListNotActive() {

			// Returns false only when the selected object has a Dropdown whose child named
			// Dropdown List is active; no selection, no Dropdown or a hidden list all give true.
			if(EventSystem.current.currentSelectedGameObject != null) {
				Dropdown dd = EventSystem.current.currentSelectedGameObject.GetComponent<Dropdown>();

				if(dd != null) {
					Transform ddListTr = dd.transform.FindChild("Dropdown List");

					if(ddListTr != null && ddListTr.gameObject.activeInHierarchy) {
					    return false;
					}
				}
			}

			return true;
		}

		public virtual void OnDrop(PointerEventData eventData) {

			if(YGUISlotContent.ContentDragged != null) {
				if(this.DropHandler != null) {
					// Called with false here, where hovering used true; the return value is not
					// read.
					this.DropHandler(this, YGUISlotContent.ContentDragged, false);
				}

				if(m_DeselectOnDragOverEnds) {
					m_Selector.HideSelectionObj();
				}
			}
			// The highlight flag and delayed coroutine are cleared whether or not something was
			// being dragged.
			m_DeselectOnDragOverEnds = false;
			KillSelectionObjDelayedCoro();
		}


		#endregion

		#region AddOns

		/// <summary>
		/// Sets the alpha of the graphics component to 0
		/// </summary>
		private void SetInvisible() {
			GetComponent<Image>().enabled = false;
		}

		#endregion

		public void SimulateClick() {

			// A second call within 0.1 s of real time is dropped: with the last press at 10.00, a
			// call at 10.05 returns and one at 10.12 proceeds.
			if(LastTimeButtonPressed > 0f && (Time.realtimeSinceStartup - LastTimeButtonPressed < 0.1f)) {
				return;
			}
			LastTimeButtonPressed = Time.realtimeSinceStartup;

			// Here the skip flag depends on CControls existing, while Press checks the starter
			// scene.
			if(CControls.Instance != null) {
                g.Controller.bSkipNextFrameInput = true;
            }

			EventSystem.current.SetSelectedGameObject(gameObject);
            var pointer = new PointerEventData(EventSystem.current);
            // Selects this object, then sends a pointer click through the EventSystem, which runs
            // OnPointerClick and any other click handlers on the object.
            ExecuteEvents.Execute(gameObject, pointer, ExecuteEvents.pointerClickHandler);
            YGUICanvas.OnGUIElementClicked();
        }

		#region Selection Object

		private void RefreshSelObj() {
		}

        private IEnumerator ReleaseCancelOverrideDelayed() {

            yield return null;

            // Clears the static only if no other button took the role during the frame it waited.
            if (s_CancelOverrideButton == this) {
                s_CancelOverrideButton = null;
            }
        }

        private void ResetStatLock() {
            // Both reset helpers clear a static only while it still points at this button, so
            // another button's lock is left alone.
            if (s_ButtonLockingSelection == this) {
                s_ButtonLockingSelection = null;
            }
        }

        private void ResetCancelOverrideCheck() {
            if (s_CancelOverrideButton == this) {
                s_CancelOverrideButton = null;
            }
        }

		IEnumerator PlaySelectionAnim() {
			yield return null;
		}

		#endregion

		private void RestartGamepadButtonCheck() {
			// Checking runs only for an active, enabled button that has a gamepad button and shows
			// its icon inside; otherwise no gamepad press reaches Press this way.
			if(isActiveAndEnabled && m_HasGamepadButton && m_ShowGamepadButtIconInsideButton) {
				StartCoroutine(GamepadButtonCheck());
			}
		}

		/// <summary>
		/// Creates the icon once, then checks each frame until stopped; a press of the configured
		/// button on any pad calls Press(true) unless SimulateClick fired within the last 0.1 s.
		/// </summary>
		IEnumerator GamepadButtonCheck() {

			if(m_GamepadButtonImage == null) {
				m_GamepadButtonImage = CreateGamepadButtonImage();
			}

			while(true) {
				yield return null;

				if(!(LastTimeButtonPressed > 0f && (Time.realtimeSinceStartup - LastTimeButtonPressed < 0.1f))) {
					if(GamepadInput.GamePad.GetButtonDown(m_GamepadButton, GamepadInput.GamePad.Index.Any)) {
						Press(true);
					}
				}
			}
		}

		private Image CreateGamepadButtonImage() {

			// Builds the icon from the GamepadButton prefab as a child of this button and sizes it
			// from the button height.
			GameObject gamepadButtonGao = Instantiate(Base.Assets.AssetManager.Instance.Load<GameObject>("Prefabs/GUI/GamepadButton"));
			Image gamepadButtonImage = gamepadButtonGao.GetComponent<Image>();

			gamepadButtonGao.transform.SetParent(transform);
			gamepadButtonGao.transform.localScale = Vector3.one;
			gamepadButtonGao.transform.localPosition = Vector3.zero;

			// Render behind all other children so that the text appears above the icon
			gamepadButtonGao.transform.SetAsFirstSibling();

			RectTransform gpRectTr = gamepadButtonGao.GetComponent<RectTransform>();
			RectTransform buttonRectTr = transform.GetComponent<RectTransform>();

			YGUIGamepadButtonImage gpBtnImg = gamepadButtonGao.GetComponent<YGUIGamepadButtonImage>();
			// Type and hide flag are applied once when the icon is created, since the image is
			// cached afterwards.
			gpBtnImg.SetType(m_GamepadButton, m_HideGamepadButton);

            // Width-to-height ratio of the icon texture, used to keep its proportions.
            float ratio        = ((Texture)gamepadButtonImage.sprite.texture).width / (float)((Texture)gamepadButtonImage.sprite.texture).height;
			const float TWEAK_SCALE = 0.75f;
			// Example: a button height of 40 gives an icon height of 30; a 64x128 texture has
			// ratio 0.5, giving a width of 15.
			gpRectTr.sizeDelta 	   = new Vector2(buttonRectTr.sizeDelta.y * ratio * TWEAK_SCALE, buttonRectTr.sizeDelta.y * TWEAK_SCALE); // take sizeDelta y, because buttons are rotated in the editor
			gpRectTr.anchoredPosition3D = Vector3.zero;

			// Add shadow so that it is visible on bright background
			Outline outline = gamepadButtonGao.GetComponent<Outline>();
			if(outline == null) {
				outline = gamepadButtonGao.AddComponent<Outline>();
			}

			// A 20% black outline offset 2 units right and 2 down.
			outline.effectColor = new Color(0f, 0f, 0f, 0.2f);
			outline.effectDistance = new Vector2(2f, -2f);

			return gamepadButtonImage;
		}

		private bool NoParentPanelOrPanelActive() {

			Transform parent = transform;

			while(parent != null) {
				CGUIPanel parentPanelI = parent.GetComponent<CGUIPanel>();

				if(parentPanelI != null) {

					if(parentPanelI == CGUIPanel.s_ActivePanel) {
						return true;
					} else {
						return true;
					}
				}
				parent = parent.parent;
			}

			return true;
		}

		public bool ColorSetExternally {
			get {
				return m_ColorSetExternally;
			}
			set {
				m_ColorSetExternally = value;
			}
		}

		public YGUIMenuItemSelector Selector {
			get {
				return m_Selector;
			}
		}

		public string TooltipId {
			get {
				return m_ButtonTooltip;
			}
		}

		public float TooltipOffset {
			get {
				return m_TooltipOffset;
			}
		}

		public Button UnityButton {
			get {
				return this.m_Button;
			}
		}
	}

}
