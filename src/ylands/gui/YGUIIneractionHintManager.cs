/*
 * Builds and lays out the strip of control hints, each a key, mouse or gamepad glyph beside an
 * action label, for whatever the player can do right now. Player, controls and editor events, and
 * a coroutine that runs every half second, only mark the hint dirty through ForceRefresh;
 * LateUpdate also marks it dirty when the focus or active item action changes, then calls
 * RefreshHint(Focusable). A rebuild releases the previous elements, picks Evaluate* methods by the
 * current mode, and those call AddElement to take pooled elements and append them to numbered
 * rows. ShowHint then positions each non-empty row: rows 0 and 1 are centered primary rows, and
 * rows from 2 upward are left-aligned side rows handed out one hint at a time by
 * GetFreeSideRowIdx.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ylands.gui;
using ylands.scripts;

namespace ylands.gui
{
/// <summary>
/// Used as a singleton: Awake registers this instance through SingletonInit and OnDestroy releases
/// it through SingletonDestroy.
/// </summary>
public class YGUIIneractionHintManager : CSingleton<YGUIIneractionHintManager>
{
    /// <summary>
    /// Horizontal gap in local units between neighbouring elements of a row; ShowHintNotDelayed
    /// also adds it to every row's vertical offset.
    /// </summary>
    private const float SPACE_BETWEEN = 10;
    
    // gfx assets
    public YGuiInteractionHintElement m_Text;
    /// <summary>
    /// Templates that CreateNewElement clones, one per element type. Start also puts m_Text,
    /// m_ButtonFixed, m_ButtonDynamic, m_Image and both gamepad images into the pool, so those
    /// scene objects are reused as live elements too.
    /// </summary>
    public YGuiInteractionHintElement m_ButtonFixed;
    public YGuiInteractionHintElement m_ButtonFixedDouble;
    public YGuiInteractionHintElement m_ButtonDynamic;
    public YGuiInteractionHintElement m_Image;
    public YGuiInteractionHintElement m_GamepadImage;
    public YGuiInteractionHintElement m_GamepadImageWModifier;

    public RectTransform m_HintRectTr;
    /// <summary>
    /// Alpha is set by ShowHint; Awake falls back to the CanvasGroup on this object when none is
    /// assigned.
    /// </summary>
    public CanvasGroup m_CanvasGroup;

    /// <summary>
    /// Mouse-button glyphs picked in AddElement when a binding's display string is "RMB" or "LMB";
    /// the Held variants are used when the hint asks for the control to be held.
    /// </summary>
    public Sprite m_SpriteRMB;
    public Sprite m_SpriteLMB;
    public Sprite m_SpriteRMBHeld;
    public Sprite m_SpriteLMBHeld;
    public Sprite m_SpriteHand;
    
    /// <summary>
    /// Own RectTransform, cached in Awake; AdjustHintsYPos moves it vertically for editor or play
    /// mode.
    /// </summary>
    private RectTransform m_RectTransform;
    
    /// <summary>
    /// Keeps RefreshHintLoop from being started twice when one non-null player replaces another,
    /// and tells OnPlayerChanged whether there is a loop to stop when the player becomes null.
    /// </summary>
    private bool m_RefreshLoopActive = false;
    /// <summary>
    /// Up to ten row indices whose layout is computed again one frame after ShowHint; -1 marks a
    /// free slot. ClearDelayedRefreshArray fills it with -1 at the start of each rebuild and again
    /// after DelayedLineRefresh has run.
    /// </summary>
    private int[] m_LineIdxsToBeRefreshedWDelay = new int[10];
    
    /// <summary>
    /// Horizontal alignment used by ShowHintNotDelayed: rows 0 and 1 get Center, and every higher
    /// row gets Left.
    /// </summary>
    public enum ECentering
    {
        Center,
        Left,
        Right
    }

    public enum EHintRows
    {
        Primary,
        Second,
        Side
    }

    /// <summary>
    /// Outer index is the row index. Rows are added on demand by InitRowList and GetFreeSideRowIdx
    /// and are never removed, only emptied by ClearRowsLists, so an empty row can sit between
    /// filled ones.
    /// </summary>
    private List<List<YGuiInteractionHintElement>> m_VisibleElementListRows = new List<List<YGuiInteractionHintElement>>();

    /// <summary>
    /// Every registered element, including the scene templates added in Start. An entry is reused
    /// by type while its Used flag is false. Loops over the pool test each entry for truthiness so
    /// entries whose objects were destroyed are skipped.
    /// </summary>
    private List<YGuiInteractionHintElement> m_ElementsPool = new List<YGuiInteractionHintElement>();

    private struct StoredElement
    {
        public ActionTrigger action;
        public string actionName;
        public bool controlHeld;

        public StoredElement(ActionTrigger _action, string _actionName, bool _controlHeld)
        {
            this.action = _action;
            this.actionName = _actionName;
            this.controlHeld = _controlHeld;
        }
    }

    /// <summary>
    /// Starts true so the first LateUpdate with a player builds a hint. RefreshHint(Focusable) does
    /// nothing while it is false and clears it before rebuilding, so each mark causes at most one
    /// rebuild.
    /// </summary>
    private bool m_HintDirty = true;
    private List<StoredElement> m_CurrentHintElements = new List<StoredElement>();
    private List<StoredElement> m_TempHintElements = new List<StoredElement>();

    /// <summary>
    /// True while rows are laid out on screen; HideHint returns immediately while it is false.
    /// </summary>
    private bool m_Visible = false;
    /// <summary>
    /// Set from OnActStart until OnActEnd or OnActInterrupted; RefreshHint(Focusable) rebuilds
    /// nothing in between, so the hint hidden by ProgressStart stays hidden for the whole action.
    /// </summary>
    private bool m_InteractionInProgress = false;

    /// <summary>
    /// Focus last seen on an entity with loose time left. LateUpdate keeps marking the hint dirty
    /// while the focused entity matches it, so the countdown refreshes every frame, and
    /// EvaluateItemSolidifyState clears its Entity once no loose time remains.
    /// </summary>
    private Focusable m_LastSelectedSolidifFocusable;
    /// <summary>
    /// Limits each rebuild to one SECONDARY_ACTION hint: AddElement sets it on the first such hint
    /// and refuses later ones, and HideHint resets it.
    /// </summary>
    private bool m_SecondaryActionHintShown = false;
    /// <summary>
    /// Text component of the blank placeholder element that EvaluateItemSolidifyState reserves in
    /// row 1.
    /// </summary>
    private Text m_SolidifyText;
    /// <summary>
    /// Translated label for the loose-time countdown, cached by HandleLanguageChange so it is not
    /// looked up again on every rebuild.
    /// </summary>
    private string m_SolidifyString;

    /// <summary>
    /// The CanvasGroup lookup only runs when the inspector field is empty, so an assigned group on
    /// another object is kept.
    /// </summary>
    public void Awake()
    {
        SingletonInit(this, true, true);
        
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = GetComponent<CanvasGroup>();
        }

        m_RectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Removes the global subscriptions made in Start. The editor tool events are only removed
    /// under the same condition Start added them, with the game mode manager present and scenario
    /// editor mode on.
    /// </summary>
    public void CleanUp()
    {
        g.Focusables.OnFocusChanged -= HandleFocusChanged;
        LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
        CControls.OnControllerTypeChanged -= RefreshHint;
        LocalCallbacks.OnPlacingModeToggle -= HandlePlaceModeToggle;
        LocalCallbacks.OnTerraformStgChanged -= ForceRefresh;
        LocalCallbacks.OnEnergyPortSelectionChanged -= ForceRefresh;
        YGUICanvas.OnCharPanelToggled -= HandleCharpanelToggled;

        if (CGameModeManager.Instance != null && g.IsScenarioEditorMode)
        {
            CGameModeManager.Instance.EditMode.Editor.OnToolStart -= HandleEditorToolActionStart;
            CGameModeManager.Instance.EditMode.Editor.OnToolEnd -= HandleEditorToolActionEnd;
        }

        YGUICanvas.OnGUILanguageChanged -= HandleLanguageChange;
        LocalCallbacks.OnReplicatorModeChange -= ForceRefresh;
    }

    /// <summary>
    /// The player-change handler is removed before the singleton registration is torn down.
    /// </summary>
    public void OnDestroy()
    {
        LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
        SingletonDestroy();
    }

    /// <summary>
    /// Runs as a coroutine. It seeds the pool with the scene templates, then waits for g.Focusables
    /// because the first subscription needs it, wires every global event, hooks up the current
    /// player and caches the translated label last.
    /// </summary>
    private IEnumerator Start()
    {
        m_ElementsPool.Add(m_Text);
        m_ElementsPool.Add(m_ButtonFixed);
        m_ElementsPool.Add(m_ButtonDynamic);
        m_ElementsPool.Add(m_Image);
        m_ElementsPool.Add(m_GamepadImage);
        m_ElementsPool.Add(m_GamepadImageWModifier);

        // Waits one frame at a time; none of the subscriptions below happen until the focus system
        // exists.
        while (g.Focusables == null)
        {
            yield return null;
        }

        g.Focusables.OnFocusChanged += HandleFocusChanged;

        LocalCallbacks.OnPlayerChange += OnPlayerChanged;
        // Treats the player already present as a change from null, so its callbacks get hooked and
        // the refresh loop starts without waiting for a real change event.
        OnPlayerChanged(null, g.Player);

        CControls.OnControllerTypeChanged += RefreshHint;
        LocalCallbacks.OnPlacingModeToggle += HandlePlaceModeToggle;
        LocalCallbacks.OnTerraformStgChanged += ForceRefresh;
        YGUICanvas.OnGUILanguageChanged += HandleLanguageChange;
        LocalCallbacks.OnEnergyPortSelectionChanged += ForceRefresh;
        LocalCallbacks.OnReplicatorModeChange += ForceRefresh;
        YGUICanvas.OnCharPanelToggled += HandleCharpanelToggled;
        // Editor tool events exist only in scenario editor mode, and CleanUp mirrors this check
        // when unsubscribing.
        if (g.IsScenarioEditorMode)
        {
            CGameModeManager.Instance.EditMode.Editor.OnToolStart += HandleEditorToolActionStart;
            CGameModeManager.Instance.EditMode.Editor.OnToolEnd += HandleEditorToolActionEnd;
        }
        HandleLanguageChange();
    }

    /// <summary>
    /// Moves the per-player subscriptions from the old player to the new one and keeps the refresh
    /// loop alive only while a player exists. For example, null to A starts the loop and hooks A; A
    /// to B unhooks A, hooks B and leaves the loop running; B to null unhooks B and stops the loop.
    /// </summary>
    private void OnPlayerChanged(Player oldPlayer, Player newPlayer)
    {
        if (oldPlayer != null)
        {
            oldPlayer.Callbacks.OnActiveHotbarSlotChange -= HandleHotbarSlotActivated;
            oldPlayer.Callbacks.OnActEnd -= ProgressEnd;
            oldPlayer.Callbacks.OnActStart -= ProgressStart;
            oldPlayer.Callbacks.OnActInterrupted -= Interrupt;
            oldPlayer.Callbacks.OnMoveStart -= HandleMoveStart;
            oldPlayer.Callbacks.OnMoveEnd -= RefreshHintOnEvent;
            oldPlayer.Callbacks.OnSwimModeActive -= RefreshHintOnEvent;
            oldPlayer.Callbacks.OnFlyModeActive -= RefreshHintOnEvent;
            oldPlayer.Callbacks.OnWalkModeActive -= RefreshHintOnEvent;
        }

        if (newPlayer != null)
        {
            if (!m_RefreshLoopActive)
            {
                m_RefreshLoopActive = true;
                // Started by name so that the StopCoroutine call with the same name below can stop
                // it.
                StartCoroutine("RefreshHintLoop");
            }

            newPlayer.Callbacks.OnActiveHotbarSlotChange += HandleHotbarSlotActivated;
            newPlayer.Callbacks.OnActEnd += ProgressEnd;
            newPlayer.Callbacks.OnActStart += ProgressStart;
            newPlayer.Callbacks.OnActInterrupted += Interrupt;
            newPlayer.Callbacks.OnMoveStart += HandleMoveStart;
            newPlayer.Callbacks.OnMoveEnd += RefreshHintOnEvent;
            newPlayer.Callbacks.OnSwimModeActive += RefreshHintOnEvent;
            newPlayer.Callbacks.OnFlyModeActive += RefreshHintOnEvent;
            newPlayer.Callbacks.OnWalkModeActive += RefreshHintOnEvent;
        }
        else if (m_RefreshLoopActive)
        {
            StopCoroutine("RefreshHintLoop");
            m_RefreshLoopActive = false;
        }
    }

    /// <summary>
    /// Every 0.5 seconds it only marks the hint dirty, since RefreshHint() just calls ForceRefresh.
    /// The next LateUpdate therefore rebuilds even when no event fired, which keeps hints that
    /// depend on polled state current. It exits once g.IsCleaningUp is set.
    /// </summary>
    private IEnumerator RefreshHintLoop()
    {
        while (true)
        {
            if (g.IsCleaningUp)
            {
                yield break;
            }

            RefreshHint();
            yield return YieldersUtil.WaitForSeconds(0.5f);
        }
    }

    private void HandleLanguageChange()
    {
        // Called from Start and on every GUI language change, so the countdown label follows the
        // current language.
        m_SolidifyString = Trnslt("interactionHint.itemRemovableTime");
    }

    /// <summary>
    /// Lays out every non-empty row, then moves m_TempHintElements into m_CurrentHintElements and
    /// leaves the temporary list empty. It sets a fixed partial alpha on the group and stops any
    /// running ShowFade.
    /// </summary>
    public void ShowHint()
    {
        for (int i = 0; i < m_VisibleElementListRows.Count; i++)
        {
            if (m_VisibleElementListRows[i].Count > 0)
            {
                ShowHintNotDelayed(i);
            }
        }

        m_CurrentHintElements.Clear();
        m_CurrentHintElements.AddRange(m_TempHintElements);
        m_TempHintElements.Clear();
        
        m_Visible = true;
        m_CanvasGroup.alpha = 0.627451f;
        StopCoroutine("ShowFade");
    }

    private IEnumerator ShowFade()
    {
        while (m_CanvasGroup.alpha < 1f)
        {
            m_CanvasGroup.alpha += Time.deltaTime * 3;
            yield return null;
        }
    }

    /// <summary>
    /// Hides the hint before the flag is set; with the flag set, RefreshHint(Focusable) will not
    /// bring the hint back until the action ends or is interrupted.
    /// </summary>
    private void ProgressStart(ActionExecution ae, float arg2)
    {
        HideHint();
        m_InteractionInProgress = true;
    }

    /// <summary>
    /// Clears the in-progress block and marks the hint dirty, so the next LateUpdate rebuilds it
    /// after an interrupted action.
    /// </summary>
    private void Interrupt(ActionExecution e, float arg2)
    {
        m_InteractionInProgress = false;
        ForceRefresh();
    }

    /// <summary>
    /// Same as Interrupt: unblock and mark dirty, so the hint returns one frame after the action
    /// finishes.
    /// </summary>
    private void ProgressEnd(ActionExecution e, float arg2)
    {
        m_InteractionInProgress = false;
        ForceRefresh();
    }

    /// <summary>
    /// Positions one row in two passes. The first pass activates and parents each element and
    /// places it left to right from x = 0, with SPACE_BETWEEN before every element after the first,
    /// adding up the total width. The second pass shifts all elements by a horizontal centering
    /// offset and a vertical row offset. Because the first pass sets every position from scratch,
    /// running it again on the same row gives the same layout, which DelayedLineRefresh relies on.
    /// </summary>
    private void ShowHintNotDelayed(int rowIdx)
    {
        ECentering rowCentering = ECentering.Center;
        // Rows 0 and 1 are centered; side rows (index 2 and up) are left-aligned.
        if (rowIdx > 1)
        {
            rowCentering = ECentering.Left;
        }

        List<YGuiInteractionHintElement> list = m_VisibleElementListRows[rowIdx];

        float totalWidth = 0f;
        int idx = 0;
        float firstItemWidth = 0f;
        float newPosX = 0f;
        
        foreach (YGuiInteractionHintElement el in list)
        {
            el.gameObject.SetActive(true);
            el.transform.SetParent(transform);
            el.transform.localPosition = Vector3.zero;
            
            // Width is read from the element itself, so a flexible button's width depends on its
            // text at the moment of this call.
            float width = el.GetWidth();
            if (idx == 0)
            {
                newPosX = 0f;
                firstItemWidth = width;
            }
            else
            {
                // Example: widths 30, 20 and 100 give x positions 0, 40 and 70, and totalWidth
                // becomes 30 + 10 + 20 + 10 + 100 = 170.
                totalWidth += SPACE_BETWEEN;
                newPosX = totalWidth;
            }

            el.transform.localPosition = new Vector3(newPosX, 0f, 0f);
            
            totalWidth += width;
            idx++;
        }

        // Canvas width comes from the main GUI canvas's sizeDelta, so the left-alignment offset
        // follows the canvas size.
        float canvasWidth = g.YCanvas.GetComponent<RectTransform>().sizeDelta.x;
        
        
        // Left-alignment offset: half the canvas width less 15, and without a player character
        // form also less the blocked width of the editor's left side. For example, a 1920-wide
        // canvas gives 945, so a left row starts 945 units left of this transform. Center rows
        // overwrite this value below.
        float centerOffset = canvasWidth / 2 - 15f;
        if (!CGameModeManager.Instance.HasPlayerCharacterForm())
        {
            centerOffset -= g.EditorGUI.CurrLeftSideBlockedWidth;
        }
        if (rowCentering == ECentering.Center)
        {
            // A single element is shifted left by half its width, so its x ends at -width/2; with
            // width 30 it lands at -15.
            if (idx == 1)
            {
                centerOffset = firstItemWidth / 2;
            }
            else
            {
                // Shift by half the total width less half the first width. Continuing the example:
                // 170/2 - 30/2 = 70, so the elements end at x = -70, -30 and 0.
                centerOffset = totalWidth / 2 - firstItemWidth / 2;
            }    
        }
        else if (rowCentering == ECentering.Right)
        {
            centerOffset = totalWidth - canvasWidth / 2;
        }

        float baseOffset = 0f;
        // Row pitch is 52 units with a gamepad active and 47 otherwise.
        float elementHeight = g.GamepadActive ? 52 : 47;
        // Vertical offsets: row 0 sits at 0, or one row pitch up without a player character form;
        // row 1 is one pitch down; row r of 2 or more is (r - 2) pitches up. With a keyboard, row
        // 1 ends at -47 + 10 = -37 and row 4 at 2 * 47 + 10 = 104.
        if (rowIdx == 0)
        {
            if (!CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                baseOffset = elementHeight;
            }
        }
        else if (rowIdx == 1)
        {
            baseOffset = rowIdx * -elementHeight;
        }
        else
        {
            baseOffset = (rowIdx - 2) * elementHeight;
        }

        baseOffset += SPACE_BETWEEN;

        // Second pass: apply both offsets to the positions set in the first pass.
        foreach (YGuiInteractionHintElement el in list)
        {
            Vector3 pos = el.transform.localPosition;
            pos.x -= centerOffset;
            pos.y += baseOffset;
            el.transform.localPosition = pos;
        }
    }

    private bool DoElementListsDiffer(List<StoredElement> list1, List<StoredElement> list2)
    {
        if (list1.Count != list2.Count)
        {
            return true;
        }

        for (int i = 0; i < list1.Count; i++)
        {
            if (AreElementsDifferent(list1[i], list2[i]))
            {
                return true;
            }
        }

        return false;
    }

    private bool AreElementsDifferent(StoredElement el1, StoredElement el2)
    {
        if (el1.action != el2.action)
        {
            return true;
        }

        if (el1.controlHeld != el2.controlHeld)
        {
            return true;
        }

        if (el1.actionName != el2.actionName)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds a label with no key glyph. Null or empty text adds nothing and returns null. Otherwise
    /// it takes a free pooled text element, makes sure the row exists, appends the element, marks
    /// it used and returns its Text component so the caller can change the content later.
    /// </summary>
    private Text AddElement(string text, int rowIdx = 0)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        YGuiInteractionHintElement bgElText = GetUnusedOrCreateElement(YGuiInteractionHintElement.EELementType.Text);
        InitRowList(rowIdx);
        
        m_VisibleElementListRows[rowIdx].Add(bgElText);
        bgElText.Used = true;

        bgElText.ElementText = text;
        bgElText.ElementTextObj.color = Color.white;

        return bgElText.ElementTextObj;
    }

    /// <summary>
    /// Looks for a gamepad glyph for the action: first the primary binding's key as a gamepad
    /// button, then as a trigger, then the same two checks on the secondary binding. It returns
    /// null when neither binding is a gamepad control.
    /// </summary>
    private Sprite GetGamepadImage(ActionTrigger kAction)
    {
        AbstractKeyCode key;
        Keybind dependant = Keybindings.Get(kAction);
        key = dependant.Primary.Key;
        GamepadInput.GamePad.Button? keyAsButton = key.AsGamepadButton();
        if (keyAsButton != null)
        {
            return YGUIGamepadIcons.Instance.GetSpriteForGamepadControl((GamepadInput.GamePad.Button)keyAsButton);
        }
        GamepadTrigger? keyAsTrigger = key.AsGamepadTrigger();
        if (keyAsTrigger != null)
        {
            return YGUIGamepadIcons.Instance.GetSpriteForGamepadTrigger((GamepadTrigger)keyAsTrigger);
        }

        Keybind dependant2 = Keybindings.Get(kAction);
        key = dependant2.Secondary.Key;
        keyAsButton = key.AsGamepadButton();
        if (keyAsButton != null)
        {
            return YGUIGamepadIcons.Instance.GetSpriteForGamepadControl((GamepadInput.GamePad.Button)keyAsButton);
        }
        keyAsTrigger = key.AsGamepadTrigger();
        if (keyAsTrigger != null)
        {
            return YGUIGamepadIcons.Instance.GetSpriteForGamepadTrigger((GamepadTrigger)keyAsTrigger);
        }
        return null;
    }

    /// <summary>
    /// Builds one hint and appends its parts to a row in the order modifier glyph, key, second key,
    /// label. It returns null in normal use and also when a second SECONDARY_ACTION hint is
    /// refused. With usedOutsideHintManager set it adds nothing to any row and returns all four
    /// elements, some of which may be null, for the caller to place itself.
    /// </summary>
    public List<YGuiInteractionHintElement> AddElement(ActionTrigger kAction, string actionName = "",
        bool controlHeld = false, int rowIdx = 0, Sprite overrideImage = null,
        ActionTrigger kAction2 = ActionTrigger._COUNT,
        bool usedOutsideHintManager = false)
    {
        // Search for override image for gamepad here, to avoid writing all calls everywhere...
        if (CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD)
        {
            // With a gamepad active, any image passed in by the caller is replaced by the bound
            // gamepad glyph; when the action has no gamepad binding this becomes null and the
            // keyboard display paths below are used instead.
            overrideImage = GetGamepadImage(kAction);
        }

        if (kAction == ActionTrigger.SECONDARY_ACTION)
        {
            if (m_SecondaryActionHintShown)
            {
                return null;
            }

            m_SecondaryActionHintShown = true;
        }

        // _COUNT works as the "no second key" value; the second key is only drawn in the
        // text-button path below and is ignored when a glyph image is used.
        bool hasSecondKey = kAction2 != ActionTrigger._COUNT;

        YGuiInteractionHintElement textEl = GetUnusedOrCreateElement(YGuiInteractionHintElement.EELementType.Text);

        // Without a custom label, the enum name is prettified through CTools.BeautifyEnumName;
        // only custom labels are forced to white.
        if (string.IsNullOrEmpty(actionName))
        {
            textEl.ElementText = CTools.BeautifyEnumName(kAction.ToString());
        }
        else
        {
            textEl.ElementText = actionName;
            textEl.ElementTextColor = Color.white;
        }

        YGuiInteractionHintElement keyElement = null;
        YGuiInteractionHintElement keyElement2 = null;
        YGuiInteractionHintElement modifierElement = null;
        // The binding is looked up for kAction even on the image path, because the gamepad branch
        // needs its primary modifier.
        Keybind kData = Keybindings.Get(kAction);

        if (overrideImage != null)
        {
            if (CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD)
            {
                // A separate modifier element is added when the primary binding has a valid
                // modifier; it is placed in front of the key in the row.
                if (kData.Primary.Modifier.IsValid)
                {
                    modifierElement = GetUnusedOrCreateElement(YGuiInteractionHintElement.EELementType.ImageGamepadWModifier);
                }
                keyElement = GetUnusedOrCreateElement(YGuiInteractionHintElement.EELementType.ImageGamepad);
                // Glyph textures 200 pixels wide get the larger element size; all others get the
                // smaller one.
                if (overrideImage.texture.width == 200)
                {
                    keyElement.SetSize(45, 45, 20);
                }
                else
                {
                    keyElement.SetSize(35, 35, 0);
                }
            }
            else
            {
                keyElement = GetUnusedOrCreateElement(YGuiInteractionHintElement.EELementType.Image);
            }

            keyElement.OverrideSprite(overrideImage);
            keyElement.Used = true;
        }
        else if (kData.DisplayString.Equals("RMB") || kData.DisplayString.Equals("LMB"))
        {
            keyElement = GetUnusedOrCreateElement(YGuiInteractionHintElement.EELementType.Image);
            if (kData.DisplayString.Equals("RMB"))
            {
                keyElement.OverrideSprite(controlHeld ? m_SpriteRMBHeld : m_SpriteRMB);
            }
            else
            {
                keyElement.OverrideSprite(controlHeld ? m_SpriteLMBHeld : m_SpriteLMB);
            }

            keyElement.Used = true;
        }
        else
        {
            // A display string of three characters or fewer uses the fixed-width button and a
            // longer one uses the flexible button. For example "E" or "Tab" is fixed and "Space"
            // is flexible.
            keyElement = GetUnusedOrCreateElement(kData.DisplayString.Length <= 3
                ? YGuiInteractionHintElement.EELementType.ButtonFixed
                : YGuiInteractionHintElement.EELementType.ButtonFlexible);

            // Only flexible buttons queue their row in the delayed-refresh set, so
            // DelayedLineRefresh lays the row out again one frame after ShowHint and reads the
            // button's width once more through GetWidth.
            if (keyElement.ElementType == YGuiInteractionHintElement.EELementType.ButtonFixed)
            {
                // ignore
            }
            else if (!usedOutsideHintManager)
            {
                AddLinedIdxForDelayedRefresh(rowIdx);
            }

            keyElement.ElementText = kData.DisplayString;
            keyElement.m_Text.color = Color.black;

            // Marked used here, before a possible second key is fetched; without this a second key
            // of the same button type would get this same element back from the pool.
            keyElement.Used = true;

            if (hasSecondKey)
            {
                Keybind kData2 = Keybindings.Get(kAction2);
                keyElement2 = GetUnusedOrCreateElement(kData2.DisplayString.Length <= 3
                    ? YGuiInteractionHintElement.EELementType.ButtonFixed
                    : YGuiInteractionHintElement.EELementType.ButtonFlexible);
                keyElement2.ElementText = kData2.DisplayString;
                keyElement2.m_Text.color = Color.black;

                keyElement2.Used = true;
            }
        }

        keyElement.NeedsHolding = controlHeld;
        textEl.Used = true;
        keyElement.Used = true;

        // Rows are created up to rowIdx only when the elements go into rows.
        if (!usedOutsideHintManager)
        {
            InitRowList(rowIdx);
        }

        if (modifierElement != null)
        {
            if (!usedOutsideHintManager)
            {
                m_VisibleElementListRows[rowIdx].Add(modifierElement);
            }

            modifierElement.Used = true;
        }

        if (!usedOutsideHintManager)
        {
            m_VisibleElementListRows[rowIdx].Add(keyElement);
        }

        if (keyElement2 != null)
        {
            keyElement2.Used = true;
            keyElement2.NeedsHolding = controlHeld;
            
            if (!usedOutsideHintManager)
            {
                m_VisibleElementListRows[rowIdx].Add(keyElement2);
            }
        }

        if (!usedOutsideHintManager)
        {
            m_VisibleElementListRows[rowIdx].Add(textEl);
        }

        if (usedOutsideHintManager)
        {
            return new List<YGuiInteractionHintElement>() {textEl, keyElement, keyElement2, modifierElement};
        }

        return null;
    }

    /// <summary>
    /// Returns the first pooled element of the requested type that is not Used, skipping destroyed
    /// entries, and otherwise clones a new one. It does not set Used itself, so a caller that takes
    /// two elements of one type must mark the first before asking for the second.
    /// </summary>
    private YGuiInteractionHintElement GetUnusedOrCreateElement(YGuiInteractionHintElement.EELementType etype)
    {
        for (int i = 0; i < m_ElementsPool.Count; i++)
        {
            if (m_ElementsPool[i] && m_ElementsPool[i].ElementType == etype)
            {
                if (!m_ElementsPool[i].Used)
                {
                    return m_ElementsPool[i];
                }
            }
        }

        // create new
        return CreateNewElement(etype);
    }

    /// <summary>
    /// Clones the template for the type under this transform, keeping local layout rather than
    /// world position, inactive and with UsedOutsideHintManager cleared. With dontRegister the
    /// clone stays out of the pool, so GetUnusedOrCreateElement never hands it out and HideHint
    /// never resets it; the caller owns it.
    /// </summary>
    public YGuiInteractionHintElement CreateNewElement(YGuiInteractionHintElement.EELementType etype,
        bool dontRegister = false)
    {
        YGuiInteractionHintElement el = null;

        switch (etype)
        {
            case YGuiInteractionHintElement.EELementType.ButtonFixedDouble:
                el = m_ButtonFixedDouble;
                break;
            case YGuiInteractionHintElement.EELementType.ButtonFixed:
                el = m_ButtonFixed;
                break;
            case YGuiInteractionHintElement.EELementType.ButtonFlexible:
                el = m_ButtonDynamic;
                break;
            case YGuiInteractionHintElement.EELementType.Text:
                el = m_Text;
                break;
            case YGuiInteractionHintElement.EELementType.Image:
                el = m_Image;
                break;
            case YGuiInteractionHintElement.EELementType.ImageGamepad:
                el = m_GamepadImage;
                break;
            case YGuiInteractionHintElement.EELementType.ImageGamepadWModifier:
                el = m_GamepadImageWModifier;
                break;
        }

        YGuiInteractionHintElement newObj = Instantiate(el);
        newObj.transform.SetParent(transform, false);
        newObj.gameObject.SetActive(false);
        newObj.UsedOutsideHintManager = false;
        // The number in the name is the pool size before the clone is added, so registered clones
        // get increasing numbers.
        newObj.gameObject.name = "Hint Element #" + m_ElementsPool.Count;
        if (!dontRegister)
        {
            m_ElementsPool.Add(newObj);
        }

        return newObj;
    }

    /// <summary>
    /// Restarts the 0.1 s timer, so repeated calls keep pushing the hide back until calls stop.
    /// </summary>
    public void HintHideDelayed()
    {
        StopCoroutine("HintHideDelayedCor");
        StartCoroutine("HintHideDelayedCor");
    }

    private IEnumerator HintHideDelayedCor()
    {
        yield return YieldersUtil.WaitForSeconds(0.1f);
        HideHint();
    }

    /// <summary>
    /// Releases every pooled element that is not flagged as used outside this manager, so the next
    /// rebuild can reuse it, then empties all rows and resets the one-secondary-hint limit. It does
    /// nothing while no hint is visible.
    /// </summary>
    public void HideHint()
    {
        if (!m_Visible)
        {
            return;
        }

        StopCoroutine("HintHideDelayedCor");

        for (int i = 0; i < m_ElementsPool.Count; i++)
        {
            if (m_ElementsPool[i] && !m_ElementsPool[i].UsedOutsideHintManager)
            {
                m_ElementsPool[i].Used = false;
            }
        }

        StopCoroutine("ShowFade");

        ClearRowsLists(m_VisibleElementListRows);

        m_SecondaryActionHintShown = false;
        m_Visible = false;
    }

    /// <summary>
    /// Compares the two focus values with the != operator.
    /// </summary>
    private bool FocusesDiffer(Focusable f1, Focusable f2)
    {
        return (f1 != f2);
    }

    /// <summary>
    /// True from the editor's OnToolStart until OnToolEnd; EvaluateEditorToolAction only adds hints
    /// while it is set.
    /// </summary>
    private bool m_EditorToolActionActive = false;
    private YAction m_LastActiveItemAction = null;
    private Focusable m_LastFocus;

    /// <summary>
    /// Compares with the stored action and updates the store in one call, so a second call in the
    /// same frame returns false.
    /// </summary>
    private bool ActiveItemActionDiffersFromLast()
    {
        bool isDifferent = m_LastActiveItemAction != g.Player.ActiveItemAction;
        m_LastActiveItemAction = g.Player.ActiveItemAction;

        return isDifferent;
    }

    private void StoreActiveItemAction()
    {
        m_LastActiveItemAction = null;
        if (g.Player.ActiveItem != null)
        {
            m_LastActiveItemAction = g.Player.ActiveItem.Prototype.Action;
        }
    }

    /// <summary>
    /// While moving on foot the hint is suppressed; moving while flying or swimming does not
    /// suppress it.
    /// </summary>
    private bool CanShowHint()
    {
        // dont show hint if we are running
        if (g.Player.Motion.bMoving)
        {
            if (g.Player.IsFlying || g.Player.IsSwimming)
            {
                // hide it only if the player isnt flying/swimming (they are basically not moving when moving their mouse down)
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Copies the text outside square brackets unchanged and replaces each bracketed keyword,
    /// brackets included, through ReplaceHintKeyword. Example: "Eat [ACTIVE ITEM]" (17 chars)
    /// appends "Eat " at i = 4; at ']' with i = 16 the keyword Substring(4, 13) is "[ACTIVE ITEM]"
    /// and becomes the item name; latestStartIdx becomes 17, so nothing trails and the result is
    /// "Eat " plus the name.
    /// </summary>
    private string ParseActoinHintStr(string str, Entity specialEntity)
    {
        // find all keywords and replace them
        int firstBrace = -1;
        int latestStartIdx = 0;
        string newStr = string.Empty;
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i] == '[')
            {
                firstBrace = i;
                newStr += str.Substring(latestStartIdx, i - latestStartIdx);
            }

            if (str[i] == ']')
            {
                string keyword = str.Substring(firstBrace, i - (firstBrace - 1));
                firstBrace = i;
                newStr += ReplaceHintKeyword(keyword, specialEntity);
                latestStartIdx = i + 1;
            }

            // At the last character, any text after the last closing bracket is appended; when the
            // string ends with ']' the check i >= latestStartIdx fails and nothing more is added.
            if (i == str.Length - 1)
            {
                if (i >= latestStartIdx)
                {
                    newStr += str.Substring(latestStartIdx, (i + 1) - latestStartIdx);
                }
            }
        }

        return newStr;
    }

    /// <summary>
    /// Keywords must match one of the listed spellings exactly, brackets included; [SPECIAL ENTITY]
    /// has only the upper-case form. Unknown keywords and missing items or entities give an empty
    /// string.
    /// </summary>
    private string ReplaceHintKeyword(string keyword, Entity specialEntity)
    {
        switch (keyword)
        {
            case "[ACTIVE ITEM]":
            case "[active item]":
                return g.Player.ActiveItem != null ? g.Player.ActiveItem.Prototype.NameTr : string.Empty;
            case "[FOCUSED ITEM]":
            case "[focused item]":
                Entity planEnt = CPlayerFocus.Instance.Focus.Entity;
                return planEnt != null ? planEnt.NameTr : string.Empty;
            case "[SPECIAL ENTITY]":
                return specialEntity != null ? specialEntity.NameTr : string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// Only sets the flag; the rebuild happens in the next LateUpdate, and only if a player exists
    /// and no action is in progress. Most events reach the hint through here.
    /// </summary>
    public void ForceRefresh()
    {
        m_HintDirty = true;
    }

    public void HandleCharpanelToggled(bool opened)
    {
        ForceRefresh();
    }

    public void RefreshHint()
    {
        ForceRefresh();
    }

    /// <summary>
    /// True while in FLY motion without the FLYING passive skill; the rebuild then skips action
    /// hints and keeps only the movement and reload ones.
    /// </summary>
    private bool CanOnlyMove()
    {
        return (!g.Player.HasPassiveSkill(PlayerAttribute.FLYING) && g.Player.Motion.Type == MotionType.FLY);
    }

    /// <summary>
    /// Raises the whole hint strip to 150 in play mode and lowers it to 25 in the in-game editor.
    /// </summary>
    private void AdjustHintsYPos(bool isInGameEditor)
    {
        Vector3 pos = m_RectTransform.anchoredPosition3D;
        pos.y = isInGameEditor ? 25 : 150;
        m_RectTransform.anchoredPosition3D = pos;
    }

    private void ClearDelayedRefreshArray()
    {
        for (int i = 0; i < m_LineIdxsToBeRefreshedWDelay.Length; i++)
        {
            m_LineIdxsToBeRefreshedWDelay[i] = -1;
        }
    }

    /// <summary>
    /// Adds a row index once: an index already queued is ignored, and otherwise it takes the first
    /// -1 slot. When all ten slots are full the index is dropped without notice.
    /// </summary>
    private void AddLinedIdxForDelayedRefresh(int lineIdx)
    {
        for (int i = 0; i < m_LineIdxsToBeRefreshedWDelay.Length; i++)
        {
            if (m_LineIdxsToBeRefreshedWDelay[i] == lineIdx)
            {
                return;
            }
        }

        for (int i = 0; i < m_LineIdxsToBeRefreshedWDelay.Length; i++)
        {
            if (m_LineIdxsToBeRefreshedWDelay[i] == -1)
            {
                m_LineIdxsToBeRefreshedWDelay[i] = lineIdx;
                return;
            }
        }
    }

    private bool NeedLinesBeRefreshAfterDelay()
    {
        for (int i = 0; i < m_LineIdxsToBeRefreshedWDelay.Length; i++)
        {
            if (m_LineIdxsToBeRefreshedWDelay[i] != -1)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Waits one frame after ShowHint, lays out each queued row again with ShowHintNotDelayed, then
    /// empties the queue.
    /// </summary>
    private IEnumerator DelayedLineRefresh()
    {
        yield return null; // give time to refresh
        for (int i = 0; i < m_LineIdxsToBeRefreshedWDelay.Length; i++)
        {
            if (m_LineIdxsToBeRefreshedWDelay[i] != -1)
            {
                RefreshLine(m_LineIdxsToBeRefreshedWDelay[i]);
            }
        }

        ClearDelayedRefreshArray();
    }

    private void RefreshLine(int lineIdx)
    {
        ShowHintNotDelayed(lineIdx);
    }

    /// <summary>
    /// The single place where the hint is rebuilt. It returns early with no player, during an
    /// action, or when nothing marked it dirty. Otherwise it releases the old hint, adds the
    /// primary hints for the current mode, adds the side hints for movement, tools and weapons, and
    /// finally shows the rows if any element was added.
    /// </summary>
    private void RefreshHint(Focusable focus)
    {
        if (g.Player == null) { return; }
        if (m_InteractionInProgress) { return; }
        if (!m_HintDirty) { return; }

        m_HintDirty = false;

        // Queued rows are cleared before any AddElement call of this rebuild can queue new ones.
        ClearDelayedRefreshArray();

        bool charPanelOpen = OverlayPanelActive();
        bool terraPreviewOn = false;

        // Rows are emptied here as well as in HideHint, because HideHint skips its work when
        // m_Visible is already false.
        ClearRowsLists(m_VisibleElementListRows);

        StopCoroutine("HintHideDelayedCor");

        HideHint();

        // "In-game editor" here means the game mode gives the player no character form.
        bool isInGameEditor = !CGameModeManager.Instance.HasPlayerCharacterForm();


        // With the GUI canvas hidden the rebuild stops after releasing the old hint, so nothing is
        // shown until the next dirty mark.
        if (!(g.YCanvasGUI.IsVisible))
        {
            return;
        }

        AdjustHintsYPos(isInGameEditor);
        bool canInitiateAction = g.Player.CanInitiateAction;

        // Object selection replaces every mode-specific primary hint with select and cancel.
        if (YGUIGameLogicObjPanelsManager.ObjectSelectionActive)
        {
            EvaluateEditorItemSelectAction();
        }
        else
        {
            if (!CanOnlyMove())
            {
                // In the editor the placing, wire and machine branches are exclusive, and the tool
                // hints are added after whichever of them ran.
                if (isInGameEditor)
                {
                    if (g.Placer.IsActive && canInitiateAction)
                    {
                        EvaluatePlacingInteractions(focus);
                    }
                    else if (CPutWireMode.Instance.IsActive)
                    {
                        EvaluateWirePlacingInteractions(focus);
                    }
                    else if (MachineOperatingMode.Instance.IsActive)
                    {
                        EvaluateMachineOperationInteractions();
                    }

                    EvaluateEditorToolAction();
                }
                else
                {
                    if (g.CharPanel.IsActive)
                    {
                        EvaluateCharPanelInteractions();
                    }
                    else if (!charPanelOpen)
                    {
                        // The first matching mode wins: placing, wiring, machine operation,
                        // terraforming, replicating, then the active item's own action.
                        if (g.Placer.IsActive && canInitiateAction)
                        {
                            EvaluatePlacingInteractions(focus);
                        }
                        else if (CPutWireMode.Instance.IsActive && canInitiateAction)
                        {
                            EvaluateWirePlacingInteractions(focus);
                        }
                        else if (MachineOperatingMode.Instance.IsActive)
                        {
                            EvaluateMachineOperationInteractions();
                        }
                        else if (InTerraMorphingMode() && canInitiateAction)
                        {
                            terraPreviewOn = true;
                            EvaluateTerraformInteraction();
                        }
                        else if (InReplicatingMode() && canInitiateAction)
                        {
                            EvaluateReplicateInteraction();
                        }
                        else if (canInitiateAction)
                        {
                            EvaluateActiveItemInteraction(focus);
                        }
                    }
                }
            }
        }

        // Side-row hints for play mode only, not shown while an overlay panel is open.
        if (!charPanelOpen)
        {
            if (!isInGameEditor)
            {
                if (canInitiateAction)
                {
                    bool playerMoving = g.Player.Motion.bMoving;
                    // The terraformer and replicator hints appear only while standing still and
                    // able to act.
                    if (!playerMoving && !CanOnlyMove())
                    {
                        EvaluateTerraformer();
                        EvaluateReplicator();
                    }

                    if (!CanOnlyMove())
                    {
                        EvaluateItemSolidifyState(focus);
                    }
                }

                EvaluateSpecMovementModes();
                EvaluateGamepadSpecific();

                if (g.Player.ActiveRangedWeapon != null)
                {
                    if (g.Player.HasEnoughAmmoInInventory(g.Player.ActiveRangedWeapon.Entity))
                    {
                        if (g.Player.CanAct)
                        {
                            // The reload hint is added only with a ranged weapon held, ammo for it
                            // in the inventory and the player able to act.
                            AddElement(ActionTrigger.RELOAD, Trnslt("interactionHint.shooting.reload"), rowIdx: GetFreeSideRowIdx());
                        }
                    }
                }
            }
        }  
        
        // The terraformer panel stays up only when the terraform branch ran in this rebuild;
        // otherwise an open panel is hidden.
        if (!terraPreviewOn && g.YCanvasGUI.TerraformerHint.IsActive)
        {
            g.YCanvasGUI.TerraformerHint.Hide();
        }

        if (!charPanelOpen)
        {
            if (canInitiateAction)
            {
                EvaluatePlacerHint();
            }
        }

        // With no elements in any row, nothing is laid out and the hint counts as not visible.
        if (AreRowsListsEmpty(m_VisibleElementListRows))
        {
            m_Visible = false;
        }
        else
        {
            m_Visible = true;
            ShowHint();

            // Flexible buttons queued by AddElement get their rows laid out again one frame later.
            if (NeedLinesBeRefreshAfterDelay())
            {
                StartCoroutine(DelayedLineRefresh());
            }
        }
    }

    /// <summary>
    /// True when any of the character panel, in-game menu, main menu or interaction panel is
    /// active; these block most hints.
    /// </summary>
    private bool OverlayPanelActive()
    {
        if (g.YCanvasGUI.CharPanel.IsActive) { return true; }
        if (CSingleton<YGUIIngameMenu>.Instance.IsActive) { return true; }
        if (g.Menu.IsActive) { return true; }
        if (g.InteractionPanelGUI.IsActive) { return true; }

        return false;
    }

    /// <summary>
    /// Returns the first empty row at index 2 or higher, creating rows as needed; rows 0 and 1 are
    /// created but never returned. For example, with row 2 holding one element and row 3 empty, it
    /// returns 3. Calling it again before adding to that row returns the same index, so each side
    /// hint gets its own row only because AddElement fills it before the next call.
    /// </summary>
    private int GetFreeSideRowIdx()
    {
        int rowIdx = 0;

        while (true)
        {
            if (rowIdx >= m_VisibleElementListRows.Count)
            {
                m_VisibleElementListRows.Add(new List<YGuiInteractionHintElement>());
            }

            if (rowIdx > 1)
            {
                if (m_VisibleElementListRows[rowIdx].Count == 0)
                {
                    return rowIdx;
                }
            }

            rowIdx++;
        }
    }

    private void ClearRowsLists(List<List<YGuiInteractionHintElement>> lists)
    {
        foreach (List<YGuiInteractionHintElement> list in lists)
        {
            list.Clear();
        }
    }

    private bool AreRowsListsEmpty(List<List<YGuiInteractionHintElement>> lists)
    {
        foreach (List<YGuiInteractionHintElement> list in lists)
        {
            if (list.Count > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Grows the row list until index idx exists; for example idx 3 with one row present adds three
    /// empty rows.
    /// </summary>
    private void InitRowList(int idx)
    {
        while (m_VisibleElementListRows.Count < idx + 1)
        {
            m_VisibleElementListRows.Add(new List<YGuiInteractionHintElement>());
        }
    }

    /// <summary>
    /// Inventory and catalog modes show inspect, expand or fold, favorite and quick-slot hints, and
    /// any other mode shows select and craft. With a gamepad the inventory and catalog branch
    /// returns before anything is added, including the drag-and-drop tip.
    /// </summary>
    private void EvaluateCharPanelInteractions()
    {
        if (g.CharPanel.CurrentMode == YGUICharPanel.EMode.INVENTORY ||
            g.CharPanel.CurrentMode == YGUICharPanel.EMode.CATALOG)
        {
            if (CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD)
            {
                return;
            }
            
            bool itemIsExpandable = false;
            bool itemIsButtonOfExpanded = false;
            if (g.CharPanel.CurrentMode == YGUICharPanel.EMode.CATALOG)
            {
                // Null when the hovered slot is not a catalog slot, which leaves both flags false
                // and the default inspect hint.
                YGUISlotContentCatalog catSlot = YGUISlotContent.ContentHoveredOver as YGUISlotContentCatalog;
                if (catSlot)
                {
                    itemIsExpandable = catSlot.IsExpandable;
                    if (!itemIsExpandable)
                    {
                        // Fold-button state is only read for entries that are not expandable
                        // themselves.
                        itemIsButtonOfExpanded = catSlot.ActsAsFoldButton;
                    }
                }

                ICatalogEntry entry = g.CharPanel.GetEntryToFavorite();
                if (entry != null)
                {
                    AddElement(ActionTrigger.FAVORITE_FOCUSED_ENTRY, Trnslt("gui.favoriteToggleHint"));
                }
            }


            if (itemIsButtonOfExpanded)
            {
                AddElement(ActionTrigger.PRIMARY_ACTION, Trnslt("interactionHint.hideItemVariants"));
            }
            else if (itemIsExpandable)
            {
                AddElement(ActionTrigger.PRIMARY_ACTION, Trnslt("interactionHint.showItemVariants"));
            }
            else
            {
                AddElement(ActionTrigger.PRIMARY_ACTION, Trnslt("interactionHint.inspectItem"));
            }

            AddElement(ActionTrigger.SECONDARY_ACTION, Trnslt("interactionHint.placeItemToDynamicSlot"));
        }
        else
        {
            if (!g.GamepadActive)
            {
                AddElement(ActionTrigger.PRIMARY_ACTION, Trnslt("interactionHint.selectItem"));
                AddElement(ActionTrigger.SECONDARY_ACTION, Trnslt("interactionHint.craftItem"));
            }
        }

        // The dimmed drag-and-drop tip goes to row 1 until the console variable records a first
        // drag and drop.
        if (!CvarEverDidDragNDrop.Value)
        {
            AddElement("<color=#FFFFFF66>" + Trnslt("gui.dragAndDropHint") + "</color>", 1);
        }
    }

    private void EvaluateEditorItemSelectAction()
    {
        AddElement(ActionTrigger.PRIMARY_ACTION, Trnslt("interactionHint.selectEditorEntity"));
        AddElement(ActionTrigger.SECONDARY_ACTION, Trnslt("editor.action.cancelCurrent"));
    }

    /// <summary>
    /// For a focused entity that still has loose time, it converts the remaining time to real
    /// seconds, reserves a blank row-1 element and passes the seconds and label to
    /// YGUIFloatItemText. When the entity last remembered here has no loose time left, it raises
    /// the state-change callback and forgets the entity.
    /// </summary>
    private void EvaluateItemSolidifyState(Focusable focus)
    {
        Entity ent = focus.Entity;
        if (ent != null)
        {
            TimePeriod? studType = LooseStateModule.GetRemainingLooseTime(ent);
            if (studType != null)
            {
                // Real seconds in one twenty-fourth of a game day. With a 1440 s game day this is
                // 60, so a remaining Duration of 2 in a non-real-seconds unit becomes 120 real
                // seconds.
                float irl = CGameTimeManager.Instance.GameDayDurationRealSeconds / 24f;
                int incgame = 0;
                if (studType.Value.Unit == TimeUnit.RealSeconds)
                {
                    incgame = (int) studType.Value.Duration;
                }
                else
                {
                    incgame = (int) (studType.Value.Duration * irl);
                }

                if (CanShowHint())
                {
                    // Two spaces pass AddElement's empty check, so the element reserves space in
                    // the row while the text itself is drawn by YGUIFloatItemText.
                    m_SolidifyText = AddElement("  ", 1);
                    CSingleton<YGUIFloatItemText>.Instance.SetSolidifyText(incgame, m_SolidifyString);
                }

                // Only a positive remaining time is remembered, which keeps LateUpdate marking the
                // hint dirty every frame for this entity.
                if (incgame > 0)
                {
                    m_LastSelectedSolidifFocusable = focus;
                }
            }
            else if (m_LastSelectedSolidifFocusable.Entity == ent)
            {
                // item just solidified
                OnFocusedEntSolidified();
                m_LastSelectedSolidifFocusable.Entity = null;
            }
        }
    }

    private void OnFocusedEntSolidified()
    {
        LocalCallbacks.OnFocusedItemStateMinorStateChange();
    }

    private void SetText(Entity entity, float duration)
    {
        m_SolidifyText.color = new Color(0.75f, 0.75f, 0.75f);
        int min = (int) (duration / 60);
        int sec = (int) (duration % 60);
        m_SolidifyText.text = m_SolidifyString + " " + min.ToString() + ":" + sec.ToString("D2");
    }

    private void EvaluateMachineOperationInteractions()
    {
        MachineOperatingMode machineOper = MachineOperatingMode.Instance;
        LanguageManager lman = LanguageManager.Instance;
        // Hints appear only while the mode is active and the player is actually operating a
        // machine; the primary hint asks for holding when the machine says so.
        if (machineOper.IsActive && g.Player.IsOperatingMachine)
        {
            if (machineOper.MachineHasPrimaryAction())
            {
                AddElement(ActionTrigger.PRIMARY_ACTION,
                    lman.GetTextValue(machineOper.GetMachinePrimaryActionHint()),
                    machineOper.PrimaryActionHold());
            }

            if (machineOper.IsReadyToLeave())
            {
                AddElement(ActionTrigger.SECONDARY_ACTION,
                    lman.GetTextValue(machineOper.GetMachineSecondaryActionHint()));
            }
        }
    }

    /// <summary>
    /// Hints follow the two-click wiring flow: with no click yet the primary action starts a
    /// stream, and after one click either the stream error is shown as a plain label or, for a
    /// valid target, the primary action ends the stream. With no aliased connect port no primary
    /// hint is added.
    /// </summary>
    private void EvaluateWirePlacingInteractions(Focusable focus)
    {
        if (!CanShowHint())
        {
            return;
        }

        CPutWireMode wireMode = CPutWireMode.Instance;
        LanguageManager lman = LanguageManager.Instance;
        EnergyNetworkPort aliasedPort = wireMode.AliasedConnectPort;

        if (aliasedPort != null)
        {
            // display hints accoring to wire mode and wire potential connect port
            if (wireMode.CurrentState == CPutWireMode.State.NoClick)
            {
                AddElement(ActionTrigger.PRIMARY_ACTION,
                    lman.GetTextValue("general.message.energy.startStream"));
            }
            else if (wireMode.CurrentState == CPutWireMode.State.OneClick)
            {
                switch (wireMode.CurrentStreamError)
                {
                    case CPutWireMode.EnergyStreamState.BlockedTarget:
                        AddElement(lman.GetTextValue("general.message.energy.streamBlocked"));
                        break;
                    case CPutWireMode.EnergyStreamState.TooFarTarget:
                        AddElement(lman.GetTextValue("general.message.energy.nodeTooFar"));
                        break;
                    case CPutWireMode.EnergyStreamState.HighAngleTarget:
                        AddElement(lman.GetTextValue("general.message.energy.streamAngleTooSteep"));
                        break;
                    case CPutWireMode.EnergyStreamState.LoopInNetwork:
                        AddElement(lman.GetTextValue("general.message.energy.noLoopsPossible"));
                        break;
                    case CPutWireMode.EnergyStreamState.DifferentStorages:
                        AddElement(lman.GetTextValue(
                            "general.message.energy.bothPortsMustBeOnTheSameSurface"));
                        break;
                    case CPutWireMode.EnergyStreamState.ValidTarget:
                        AddElement(ActionTrigger.PRIMARY_ACTION,
                            lman.GetTextValue("general.message.energy.endStream"));
                        break;
                }
            }
        }

        if (wireMode.CanSeverConnection && wireMode.CurrentState == CPutWireMode.State.NoClick ||
            wireMode.CurrentState == CPutWireMode.State.OneClick)
        {
            AddElement(ActionTrigger.SECONDARY_ACTION,
                lman.GetTextValue("general.message.energy.removeStream"));
        }
    }

    /// <summary>
    /// Mouse rotation or translation modes show only the change-axis hint and return. Otherwise it
    /// adds the place hint with the object name, the rotate and reposition hints, and a prev/next
    /// variation hint shown as two keys.
    /// </summary>
    private void EvaluatePlacingInteractions(Focusable focus)
    {
        CPlacingPreviewMode cppm = CPlacingPreviewMode.Instance;
        // Holds the negation of HasPlayerCharacterForm, so the rotate and reposition hints below
        // are added only when HasPlayerCharacterForm returns true.
        bool playerIsInCharForm = !CGameModeManager.Instance.HasPlayerCharacterForm();

        if (cppm.MouseTranslationOffsetModeEnabled || cppm.MouseRotationModeEnabled)
        {
            AddElement(ActionTrigger.SECONDARY_ACTION, Trnslt("interactionHint.changeRotationAxis"),
                rowIdx: GetFreeSideRowIdx());
            return;
        }

        AddElement(ActionTrigger.PRIMARY_ACTION,
            Trnslt("interactionHint.placeItem") + " " + cppm.LocalizedPlacedObjectName);

        if (cppm.MouseRotationModeEnabled || cppm.MouseTranslationOffsetModeEnabled)
        {
            AddElement(ActionTrigger.BUILDING_ROTATE_CHANGE_AXIS,
                Trnslt("interactionHint.changeRotationAxis"), rowIdx: GetFreeSideRowIdx());
        }
        else
        {
            if (!playerIsInCharForm)
            {
                AddElement(ActionTrigger.BUILDING_MOUSE_ROTATION,
                    Trnslt("interactionHint.rotateItem"), rowIdx: GetFreeSideRowIdx());
                AddElement(ActionTrigger.BUILDING_MOUSE_TRANSLATE,
                    Trnslt("interactionHint.repositionItem"), rowIdx: GetFreeSideRowIdx());
            }
        }

        if (cppm.CanCycleVariations)
        {
            AddElement(ActionTrigger.BUILDING_CYCLE_VARIATION_PREV,
                Trnslt("interactionHint.changePlacingVariation"), rowIdx: GetFreeSideRowIdx(),
                kAction2: ActionTrigger.BUILDING_CYCLE_VARIATION_NEXT);
        }
    }

    /// <summary>
    /// Adds nothing when a focused object has its own primary action, so that action's hint is not
    /// contradicted. Actions that are not instant are marked as held.
    /// </summary>
    private void EvaluateActiveItemInteraction(Focusable focus)
    {
        if (g.Player.ActiveItem == null || !g.Player.CanInitiateAction)
        {
            return;
        }

        if (!focus.IsEmpty && focus.HasCustomPrimaryAction)
        {
            return;
        }

        if (g.Player.ActiveItemAction != null)
        {
            if (g.Player.ActiveItemAction.ShouldOfferAsAction(g.Player, ActionTarget.Unspecified))
            {
                AddElement(ActionTrigger.PRIMARY_ACTION,
                    ParseActoinHintStr(g.Player.ActiveItemAction.FormatedActionHintTr,
                        g.Player.ActiveItemAction.GetSpecialEntity(focus.Entity)),
                    controlHeld: !g.Player.ActiveItemAction.IsInstant);
            }
        }
    }

    /// <summary>
    /// While an editor tool action runs, it offers cancel when the tool allows it and shows or
    /// hides the terraformer panel for that tool.
    /// </summary>
    private void EvaluateEditorToolAction()
    {
        if (m_EditorToolActionActive)
        {
            if (m_EditorCurrentTool.CanCancel())
            {
                AddElement(ActionTrigger.SECONDARY_ACTION, g.LangManager.GetTextValue("editor.action.cancelCurrent"));
            }

            EvaluateTerraformer(m_EditorCurrentTool);
        }
    }

    /// <summary>
    /// No terraform hint while placing or when the active item has no terraformer; the hint is
    /// always marked as held.
    /// </summary>
    private void EvaluateTerraformInteraction()
    {
        bool isPlacerActive = g.Placer.IsActive;

        if (isPlacerActive)
        {
            return;
        }

        YUltraTerraformer ultraTerraformer = g.Player.ActiveItem.GetUltraTerraformer();
        
        if (ultraTerraformer == null)
        {
            return;
        }
        
        string modeHintTr = GetTerraformInteractionHint(ultraTerraformer.MorphMode, ultraTerraformer.MorphVoxelType);
        AddElement(ActionTrigger.PRIMARY_ACTION, modeHintTr, true);
    }

    /// <summary>
    /// An INVALID voxel id means no specific voxel, giving the generic wording. A specific voxel
    /// appends its name, with " ONLY" after it for remove and flatten. The whole string is
    /// upper-cased, so removing a voxel named Sand yields the translated prefix plus " SAND ONLY".
    /// An unlisted mode gives an empty string.
    /// </summary>
    private static string GetTerraformInteractionHint(UltraTerraformingContext.Mode mode, AssetID voxel)
    {
        string str = string.Empty;
        string voxelName = string.Empty;
        bool isRootVoxel = false;
        if (voxel == AssetID.INVALID)
        {
            isRootVoxel = true;
        }
        else
        {
            voxelName = g.DB.GetVoxel(voxel).NameTr;
        }

        switch (mode)
        {
            case UltraTerraformingContext.Mode.AddVolume:
                if (isRootVoxel)
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.enlargeExisting");
                }
                else
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.addVoxel") + " " +
                          voxelName;
                }

                break;
            case UltraTerraformingContext.Mode.RemoveVolume:
                if (isRootVoxel)
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.removeAnyTerrain");
                }
                else
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.removeVoxel") +
                          " " + voxelName + " ONLY";
                }

                break;
            case UltraTerraformingContext.Mode.Flat:
                if (isRootVoxel)
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.flattenExisting");
                }
                else
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.flattenVoxel") +
                          " " + voxelName + " ONLY";
                }

                break;
            case UltraTerraformingContext.Mode.Paint:
                if (isRootVoxel)
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.paintExisting");
                }
                else
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.paintVoxel") +
                          " " + voxelName;
                }

                break;
            case UltraTerraformingContext.Mode.Smooth:
                if (isRootVoxel)
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.smooth");
                }
                else
                {
                    str = g.LangManager.GetTextValue("interactionHint.terraformer.smoothVoxel") +
                          " " + voxelName;
                }

                break;
        }

        str = str.ToUpper();
        return str;
    }

    /// <summary>
    /// Follows the selection steps: define the area, drag to mark the base, then set the height and
    /// confirm copy, move or erase. From the second step on it also offers undoing one step.
    /// </summary>
    private void EvaluateReplicateInteraction()
    {
        CCopyPasteMode controller = CCopyPasteMode.Instance;

        switch (controller.CurrentState)
        {
            case CCopyPasteMode.State.NoClick:
                AddElement(ActionTrigger.PRIMARY_ACTION,
                    Trnslt("interactionHint.replicator.defineSelectionArea"), true);
                break;
            case CCopyPasteMode.State.OneClick:
                AddElement(ActionTrigger.PRIMARY_ACTION, Trnslt("interactionHint.replicator.dragToMarkBase"), true);
                AddElement(ActionTrigger.SECONDARY_ACTION,
                    Trnslt("interactionHint.replicator.revertToPreviousStep"));
                break;
            case CCopyPasteMode.State.TwoClicks:
                AddElement(Trnslt("interactionHint.replicator.setSelectionHeight"));
                switch (controller.CurrentMode)
                {
                    case CCopyPasteMode.Mode.Copy:
                        AddElement(ActionTrigger.PRIMARY_ACTION,
                            Trnslt("interactionHint.replicator.copyContent"));
                        break;
                    case CCopyPasteMode.Mode.Cut:
                        AddElement(ActionTrigger.PRIMARY_ACTION,
                            Trnslt("interactionHint.replicator.moveContent"));
                        break;
                    case CCopyPasteMode.Mode.Delete:
                        AddElement(ActionTrigger.PRIMARY_ACTION,
                            Trnslt("interactionHint.replicator.eraseContent"));
                        break;
                }

                AddElement(ActionTrigger.SECONDARY_ACTION,
                    Trnslt("interactionHint.replicator.revertToPreviousStep"));
                break;
        }
    }

    private void EvaluateFocusedSceneObjInteractions(Focusable focus)
    {
        if (!g.Player.HasPassiveSkill(PlayerAttribute.FLYING) && g.Player.Motion.Type == MotionType.FLY)
        {
            return;
        }

        if (focus.HasEntityUse)
        {
            AddElement(
                ActionTrigger.SECONDARY_ACTION,
                ParseActoinHintStr(focus.EntityUse.FormatedActionHintTr,
                    focus.EntityUse.GetSpecialEntity(focus.Entity)),
                controlHeld: !focus.EntityUse.IsInstant);
        }
        else if (focus.CanLoot)
        {
            if (g.Placer.IsBlockingAct)
            {
                // dont show pick hint in case the interaction would be disregarded anyway.
            }
            else
            {
                LootModule lootMod = focus.Entity.GetModule<LootModule>();
                if (lootMod != null)
                {
                    AddElement(ActionTrigger.SECONDARY_ACTION,
                        Trnslt("interactionHint.pick") + " " + lootMod.Loot.NameTr);
                }
                else
                {
                    AddElement(ActionTrigger.SECONDARY_ACTION,
                        Trnslt("interactionHint.pick") + " " + focus.Entity.NameTr);
                }
            }
        }
    }

    /// <summary>
    /// With a gamepad active and no panel open, it offers opening the character panel in a side
    /// row.
    /// </summary>
    private void EvaluateGamepadSpecific()
    {
        if (g.GamepadActive)
        {
            if (g.PanelManager != null)
            {
                if (g.PanelManager.Current == null)
                {
                    AddElement(ActionTrigger.TOGGLE_INVENTORY, Trnslt("interactionHint.openCharPanel"),
                        rowIdx: GetFreeSideRowIdx());
                }
            }
        }
    }

    /// <summary>
    /// Only the first matching case adds hints, in this order: mount, vehicle, swimming, flying
    /// skill. Mounted hints cover dismount (not while swimming or rearing), holding tight while
    /// shaken off, and speed and autorun, with the speed keys left out on gamepad.
    /// </summary>
    private void EvaluateSpecMovementModes()
    {
        MountModule mountModule = g.Player.GetMount();
        Vehicle vehicle = g.Player.UsedVehicle;

        if (mountModule != null)
        {
            if (mountModule.Motion.Type != MountMotionType.SWIM &&
                mountModule.Motion.Type != MountMotionType.REARING &&
                mountModule.Rider.CanDismount())
            {
                AddElement(ActionTrigger.DISMOUNT, Trnslt("interactionHint.movement.mounted.dismount"),
                    rowIdx: GetFreeSideRowIdx());
            }

            if (mountModule.ShakingOff)
            {
                AddElement(ActionTrigger.JUMP, Trnslt("interactionHint.movement.mounted.holdTight"), true,
                    rowIdx: GetFreeSideRowIdx());
            }

            if (!CControls.Instance.ActiveController.Autorun)
            {
                if (!g.GamepadActive)
                {
                    AddElement(ActionTrigger.MOUNT_MOVE_FASTER, Trnslt("interactionHint.movement.mounted.faster"),
                        rowIdx: GetFreeSideRowIdx());
                    AddElement(ActionTrigger.MOUNT_MOVE_SLOWER, Trnslt("interactionHint.movement.mounted.slower"),
                        rowIdx: GetFreeSideRowIdx());
                }

                AddElement(ActionTrigger.TOGGLE_AUTORUN, Trnslt("interactionHint.movement.mounted.startAutorun"),
                    rowIdx: GetFreeSideRowIdx());
            }
            else
            {
                if (!g.GamepadActive)
                {
                    AddElement(
                        ActionTrigger.MOUNT_MOVE_FASTER, Trnslt("interactionHint.movement.mounted.autorun.faster"),
                        rowIdx: GetFreeSideRowIdx());
                    AddElement(
                        ActionTrigger.MOUNT_MOVE_SLOWER, Trnslt("interactionHint.movement.mounted.autorun.slower"),
                        rowIdx: GetFreeSideRowIdx());
                }

                AddElement(ActionTrigger.TOGGLE_AUTORUN, Trnslt("interactionHint.movement.mounted.stopAutorun"),
                    rowIdx: GetFreeSideRowIdx());
            }
        }
        else if (vehicle != null)
        {
            // Only boats get hints: ships show sail control, rafts show held back and forward, and
            // both show stop controlling.
            if (vehicle is Boat)
            {
                Boat boat = vehicle as Boat;
                if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.SHIP)
                {
                    AddElement(ActionTrigger.MOVE_BACK,
                        Trnslt("interactionHint.movement.vehicle.lowerSails"), rowIdx: GetFreeSideRowIdx());
                    AddElement(ActionTrigger.MOVE_FORWARD,
                        Trnslt("interactionHint.movement.vehicle.fullSails"), rowIdx: GetFreeSideRowIdx());
                }
                else if (boat.Prototype.BoatType == BoatPrototype.Boat_Type.RAFT)
                {
                    AddElement(ActionTrigger.MOVE_BACK,
                        Trnslt("interactionHint.movement.vehicle.back"), true, rowIdx: GetFreeSideRowIdx());
                    AddElement(ActionTrigger.MOVE_FORWARD,
                        Trnslt("interactionHint.movement.vehicle.forward"), true, rowIdx: GetFreeSideRowIdx());
                }

                AddElement(ActionTrigger.SECONDARY_ACTION,
                    Trnslt("interactionHint.movement.vehicle.stopControlling"), rowIdx: GetFreeSideRowIdx());
            }
        }
        else if (g.Player.IsSwimming)
        {
            AddElement(ActionTrigger.FLYMODE_ELEVATION_DECREASE, Trnslt("interactionHint.movement.swimDown"),
                rowIdx: GetFreeSideRowIdx());

            // Swim-up is offered only while diving.
            if (g.Player.IsDiving)
            {
                AddElement(ActionTrigger.FLYMODE_ELEVATION_INCREASE, Trnslt("interactionHint.movement.swimUp"),
                    rowIdx: GetFreeSideRowIdx());
            }
        }
        else if (g.Player.HasPassiveSkill(PlayerAttribute.FLYING) && g.Player.CanMove)
        {
            if (g.Player.IsFlying)
            {
                AddElement(ActionTrigger.FLYMODE_ELEVATION_INCREASE,
                    Trnslt("interactionHint.movement.flyUpOrDisableWDbltTap"),
                    rowIdx: GetFreeSideRowIdx());
                AddElement(ActionTrigger.FLYMODE_ELEVATION_DECREASE,
                    Trnslt("interactionHint.movement.flyDown"), rowIdx: GetFreeSideRowIdx());
            }
            else
            {
                AddElement(ActionTrigger.FLYMODE_ELEVATION_INCREASE,
                    Trnslt("interactionHint.movement.flyUpStart"), rowIdx: GetFreeSideRowIdx());
            }
        }
    }

    private void EvaluatePlacerHint()
    {
    }

    /// <summary>
    /// Editor overload: a terraforming tool forwards its terraformer, and any other tool hides an
    /// open terraformer panel.
    /// </summary>
    private void EvaluateTerraformer(Tool tool)
    {
        TerraformingTool terraTool = tool as TerraformingTool;
        if (terraTool != null)
        {
            EvaluateTerraformer(terraTool.UltraTerraformer);
        }
        else if (g.YCanvasGUI.TerraformerHint.IsActive)
        {
            g.YCanvasGUI.TerraformerHint.Hide();
        }
    }
    
    /// <summary>
    /// An active hotbar slot that holds no item hides the terraformer panel.
    /// </summary>
    private void EvaluateTerraformer()
    {
        HotbarSlotData activeSlot = g.Player.GetActiveHotbarSlot();
        if (activeSlot.Type != HotbarSlotContentType.ITEM)
        {
            if (g.YCanvasGUI.TerraformerHint.IsActive)
            {
                g.YCanvasGUI.TerraformerHint.Hide();
            }

            return;
        }

        YUltraTerraformer morphTool = activeSlot.Item.GetUltraTerraformer();
        // The explicit cast selects the IUltraTerraformer overload.
        EvaluateTerraformer((IUltraTerraformer)morphTool);
    }

    /// <summary>
    /// Shows the panel for a terraformer unless placing is active; with no terraformer or while
    /// placing, an open panel is hidden.
    /// </summary>
    private void EvaluateTerraformer(IUltraTerraformer morpher)
    {
        bool terraHintActive = g.YCanvasGUI.TerraformerHint.IsActive;
        bool isPlacingMode = g.Placer.IsActive;

        if (isPlacingMode || morpher == null)
        {
            if (terraHintActive)
            {
                g.YCanvasGUI.TerraformerHint.Hide();
            }

            return;
        }

        g.YCanvasGUI.TerraformerHint.Show();
    }

    /// <summary>
    /// Adds nothing unless the copy-paste mode exists and is active. It then adds two side rows:
    /// the mode line and then the header. The header takes the next higher row and so appears above
    /// the mode line; with rows 2 and 3 free and a keyboard, they sit at y = 10 and y = 57.
    /// </summary>
    private void EvaluateReplicator()
    {
        CCopyPasteMode controller = CCopyPasteMode.Instance;
        if (controller == null || !controller.IsActive)
        {
            return;
        }

        string modeStr = string.Empty;

        switch (controller.CurrentMode)
        {
            case CCopyPasteMode.Mode.Copy:
                modeStr = Trnslt("interactionHint.replicator.modeCopy");
                break;
            case CCopyPasteMode.Mode.Cut:
                modeStr = Trnslt("interactionHint.replicator.modeMove");
                break;
            case CCopyPasteMode.Mode.Delete:
                modeStr = Trnslt("interactionHint.replicator.modeDelete");
                break;
        }

        AddElement(ActionTrigger.ITEM_ACTION_MODE_CHANGE,
            Trnslt("interactionHint.replicator.activeMode") + " <color=orange>" + modeStr + "</color>",
            rowIdx: GetFreeSideRowIdx());
        AddElement("<color=orange>" + Trnslt("interactionHint.replicator.header") + "</color>", GetFreeSideRowIdx());
    }

    private string Trnslt(string text)
    {
        return g.LangManager.GetTextValue(text);
    }

    /// <summary>
    /// Marks the hint dirty when the focus changes, when the active item action changes, or while
    /// the focused entity is the one with a running loose-time countdown, then lets RefreshHint
    /// decide whether to rebuild.
    /// </summary>
    private void LateUpdate()
    {
        if (CPlayerFocus.Instance == null || g.Player == null)
        {
            return;
        }

        Focusable focus = CPlayerFocus.Instance.Focus;

        // The || short-circuits, so ActiveItemActionDiffersFromLast may not run when the focus
        // differs.
        if (FocusesDiffer(focus, m_LastFocus) || ActiveItemActionDiffersFromLast() ||
            (m_LastSelectedSolidifFocusable.Entity == focus.Entity && focus.Entity != null))
        {
            m_HintDirty = true;
        }

        // Stored again here because the comparison above may have been skipped by the
        // short-circuit.
        m_LastActiveItemAction = g.Player.ActiveItemAction;
        m_LastFocus = focus;
        RefreshHint(focus);
    }

    /// <summary>
    /// Remembers the tool so EvaluateEditorToolAction can ask whether it can be cancelled and
    /// whether it terraforms.
    /// </summary>
    private void HandleEditorToolActionStart(Tool tool)
    {
        m_EditorToolActionActive = true;
        m_EditorCurrentTool = tool;
        ForceRefresh();
    }

    private void HandleEditorToolActionEnd(Tool tool)
    {
        m_EditorToolActionActive = false;
        ForceRefresh();
    }

    private void HandleFocusChanged(Focusable focus)
    {
    }

    private void HandleHotbarSlotActivated()
    {
        ForceRefresh();
    }

    private void HandlePlaceModeToggle(bool isActive)
    {
    }

    private Tool m_EditorCurrentTool;

    /// <summary>
    /// Hides at once without marking dirty; the hint returns on the next dirty mark, such as
    /// OnMoveEnd or the half-second loop.
    /// </summary>
    private void HandleMoveStart()
    {
        HideHint();
    }

    /// <summary>
    /// Adapter for the bool-typed movement mode events; the bool is ignored.
    /// </summary>
    private void RefreshHintOnEvent(bool active)
    {
        RefreshHintOnEvent();
    }

    private void RefreshHintOnEvent()
    {
        ForceRefresh();
    }

    /// <summary>
    /// Terraform mode means the active item's attack override action has a YUltraTerraformAction
    /// prototype.
    /// </summary>
    private bool InTerraMorphingMode()
    {
        if (g.Player.ActiveItem != null && g.Player.ActiveItem.Prototype.AttackOverrideAction.Prototype is YUltraTerraformAction)
        {
            return true;
        }

        return false;
    }

    private bool InReplicatingMode()
    {
        return CCopyPasteMode.Instance.IsActive;
    }
}
}
