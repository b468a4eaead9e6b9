/*
 * Shows a floating label over whatever the player focuses: the entity's name and stack count, an
 * optional status line (taming or energy) and hint slots with mouse or gamepad button icons. Show
 * is the central entry point, reached through Hide, Refresh, control changes and panel toggles; it
 * decides whether the entity is worth tracking, fades the canvas group in or out and fills the
 * hint slots. The local player's action callbacks swap the hints for a progress bar, determinate
 * or looping, and HideProgress afterwards re-shows the entity focused when the bar appeared.
 * LateUpdate projects the tracked entity, or its LabelPivot child, into canvas-local coordinates
 * each frame and, in the Zelda camera, dims the label toward the left of the screen. Fades,
 * progress loops and delayed shows all run as coroutines on this one component, and most starters
 * call StopAllCoroutines first, so starting one cancels the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;

using GamepadInput;


namespace ylands.gui
{
    public class YGUIFloatItemText : CSingleton<YGUIFloatItemText>
    {
        /// <summary>
        /// Bounds for m_CurrentMaxAlpha; the lower bound is reached only in the Zelda camera when
        /// the label sits far enough left of screen centre.
        /// </summary>
        private const float MAX_GENERAL_ALPHA = 1f;
        private const float MIN_GENERAL_ALPHA = 0.5f;

        /// <summary>
        /// Ceiling the fade-in coroutine climbs to; LateUpdate resets it to the maximum on every
        /// visible frame and then may lower it.
        /// </summary>
        private float m_CurrentMaxAlpha = MAX_GENERAL_ALPHA;

        public Text m_Text;

        public CanvasGroup m_CanvasGroup;

       
        /// <summary>
        /// Parallel arrays indexed by hint slot; HideInteractions and GetUnusedInteractionIdx loop
        /// over m_InteractionImage.Length and index the other two arrays with the same i, so each
        /// needs at least that many entries.
        /// </summary>
        public Text[] m_InteractionText;
        public Image[] m_InteractionImage;
        public Text[] m_InteractionHoldIndicator;

        /// <summary>
        /// Keyboard/mouse icons: LMB for the custom primary action of the held item, RMB for
        /// picking up and entity use.
        /// </summary>
        public Sprite m_RMBSprite;
        public Sprite m_LMBSprite;

        public GameObject m_Hints;

        public GameObject m_ProgressBar;
        public Image m_ProgressForeground;
        public Text m_ProgressText;

        /// <summary>
        /// Canvas-local position captured in Awake; ProgressStart snaps back to it when a progress
        /// bar appears.
        /// </summary>
        Vector3 m_DefaultLocPosition = new Vector3();

        public GameObject m_AdditionalInfoLine;
        public Text m_AdditionalInfoLineText;

        public GameObject m_SolidifyHint;
        public Text m_SolidifyText;
        private string m_SolidifyString;
  

        /// <summary>
        /// True while a timed action runs with no target entity; Show then only disables the name
        /// and returns.
        /// </summary>
        bool m_HeldItemInteractionActive = false;
        /// <summary>
        /// True while a fade coroutine owns the canvas alpha; the Zelda-camera easing in LateUpdate
        /// leaves alpha alone while it is set.
        /// </summary>
        bool m_AlphaFadeActive = false;

        /// <summary>
        /// Set by IndeterminateProgressLoop, cleared when a determinate bar starts; ProgressEnd
        /// reads it to choose whether to hide the bar.
        /// </summary>
        bool _bIndeterminate;

        YAction m_CurrentAction;

        /// <summary>
        /// Entity the label follows; null means no label. m_LastWorldPos keeps the last projected
        /// point so the label holds its place once the entity's GameObject is gone.
        /// </summary>
        Entity m_TrackedEntity;
        Vector3 m_LastWorldPos;
        Focusable m_LastFocused;
        /// <summary>
        /// Focus remembered when an overlaying panel hid the label, re-shown once the panel closes.
        /// </summary>
        Focusable m_LastFocusedBeforeOverlayingPanel;

        /// <summary>
        /// Focus at the moment the bar appeared; HideProgress re-shows it and then clears its
        /// entity.
        /// </summary>
        Focusable m_FocusedOnProgress;
        /// <summary>
        /// While true, Hide does nothing and LateUpdate forces full alpha.
        /// </summary>
        bool m_ProgressActive = false;

        /// <summary>
        /// Optional "LabelPivot" child of the focused entity; when found it overrides the entity
        /// position as the label anchor.
        /// </summary>
        Transform m_LabelPivotTr;

        bool m_SolidifyTutHintShown = false;

        /// <summary>
        /// Entity the pivot lookup was last done for, so FindDeepChild runs only when the focused
        /// entity changes.
        /// </summary>
        Entity m_LastLabelPosCheckForEnt;

        /// <summary>
        /// Whether the label is showing an entity; HandleOverlayingPanelActive uses it to choose
        /// between hiding and restoring.
        /// </summary>
        bool m_IsActive = false;


        public bool TruncateToPixel;
		
		public Focusable LastFocused { get { return m_LastFocused; } }

        void Awake()
        {
            // Only the instance SingletonInit accepts resets the widget; the default position is
            // read here, before LateUpdate moves the transform.
            if (SingletonInit(this))
            {
                HideInteractions();
                m_Hints.SetActive(false);

                m_Text.text = string.Empty;
                m_AdditionalInfoLine.SetActive(false);
                m_DefaultLocPosition = transform.localPosition;
            }
        }


        void Start()
        {
            // Every panel toggle goes to the same handler, which hides the label when a panel
            // opens and restores it when the panel closes.
            YGUICanvas.OnCharPanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnIngamePanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnInteractionPanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnItemPreviewPanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnSettingPanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnPotionMakingPanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnDyeingPanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnTrialPanelToggled += HandleOverlayingPanelActive;
            YGUICanvas.OnGameLogicPanelToggled += HandleOverlayingPanelActive;


            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
            CControls.OnControllerTypeChanged += HandleControlChange;

            // Hooks the player that already exists, since OnPlayerChange fires only on later
            // changes.
            OnPlayerChanged(null, g.Player);
        }

        /// <summary>
        /// Moves the action callbacks from the old player to the new one so the bar follows only
        /// the current local player; either argument may be null.
        /// </summary>
        void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (oldPlayer != null)
            {
                oldPlayer.Callbacks.OnActEnd -= ProgressEnd;
                oldPlayer.Callbacks.OnActStart -= ProgressStart;
                oldPlayer.Callbacks.OnActInterrupted -= Interrupt;
            }
            if (newPlayer != null)
            {
                newPlayer.Callbacks.OnActEnd += ProgressEnd;
                newPlayer.Callbacks.OnActStart += ProgressStart;
                newPlayer.Callbacks.OnActInterrupted += Interrupt;
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in Start; passing null as the new player detaches the
        /// current player's action callbacks.
        /// </summary>
        void OnDestroy()
        {
            YGUICanvas.OnCharPanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnInteractionPanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnIngamePanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnItemPreviewPanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnSettingPanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnPotionMakingPanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnGameLogicPanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnDyeingPanelToggled -= HandleOverlayingPanelActive;
            YGUICanvas.OnTrialPanelToggled -= HandleOverlayingPanelActive;

            CControls.OnControllerTypeChanged -= HandleControlChange;

            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            OnPlayerChanged(g.Player, null);
        }

        /// <summary>
        /// Deactivates text, icon and hold marker of every slot; Show calls it before refilling so
        /// hints of the previous entity do not remain.
        /// </summary>
        private void HideInteractions()
        {
            for (int i = 0; i < m_InteractionImage.Length; i++)
            {
                m_InteractionText[i].gameObject.SetActive(false);
                m_InteractionImage[i].gameObject.SetActive(false);
                m_InteractionHoldIndicator[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the first slot whose icon is inactive, or -1 when every slot is used;
        /// activeInHierarchy is also false while any parent is inactive.
        /// </summary>
        private int GetUnusedInteractionIdx()
        {
            for (int i = 0; i < m_InteractionImage.Length; i++)
            {
                if (!m_InteractionImage[i].gameObject.activeInHierarchy) return i;
            }
            return -1;
        }


        // Progress stuff
        public void ShowProgress()
        {
            // Remembers the focus for HideProgress, cancels fades and earlier loops, and forces
            // full alpha so the bar is visible at once; m_CurrentAction must already be set
            // because its hint becomes the bar text.
            m_FocusedOnProgress = m_LastFocused;

            m_AlphaFadeActive = false;
            StopAllCoroutines();
            m_CanvasGroup.alpha = 1;
            m_ProgressText.text = SanitizeHint(m_CurrentAction.FormatedActionHintTr);

            m_ProgressBar.SetActive(true);
            m_AdditionalInfoLine.SetActive(false);
            m_Hints.SetActive(false);
        }

        /// <summary>
        /// Removes placeholder tokens from a localized hint, e.g. "Eat [ACTIVE ITEM]" becomes "Eat
        /// " with its trailing space kept.
        /// </summary>
        private string SanitizeHint(string hint)
        {
            hint = hint.Replace("[ACTIVE ITEM]", string.Empty);
            hint = hint.Replace("[FOCUSED ITEM]", string.Empty);
            hint = hint.Replace("[SPECIAL ENTITY]", string.Empty);
            return hint;
        }

        public void HideProgress()
        {
            // Cleared before the Show call below, because Show returns early while the flag is
            // set.
            m_HeldItemInteractionActive = false;
            m_AlphaFadeActive = false;
            StopAllCoroutines();

            m_ProgressBar.SetActive(false);
            // The flag was just cleared, so this line activates the hints.
            m_Hints.SetActive(!m_HeldItemInteractionActive);

            // Only a focus that had an entity is restored; clearing its entity afterwards makes a
            // second HideProgress show nothing.
            if (m_FocusedOnProgress.Entity != null)
            {
                Show(m_FocusedOnProgress);
            }
            m_FocusedOnProgress.Entity = null;
        }

        /// <summary>
        /// Instant actions get no bar. A target without an entity marks a held-item interaction.
        /// Short auto-repeating actions (base duration 0.5 s or less) get the looping bar only on
        /// iteration 0, so later repeats leave it running; e.g. a 0.3 s repeat starts the loop once
        /// and iterations 1, 2 and onward change nothing. Every other action gets a determinate bar
        /// that polls ae.GetProgress and hides itself.
        /// </summary>
        void ProgressStart(ActionExecution ae, float a)
        {
            YAction action = ae.Action.Prototype;
            if (action.IsInstant)
            {
                return;
            }

            transform.localPosition = m_DefaultLocPosition;
            m_ProgressActive = true;

            if (ae.Target.Entity == null)
            {
                m_HeldItemInteractionActive = true;
            }
            else
            {
                m_HeldItemInteractionActive = false;
            }
            
            m_CurrentAction = action;

            if (action.AutoRepeat && action.DurationBase <= 0.5f)
            {
                if (ae.CurrentIteration == 0)
                {
                    StopAllCoroutines();
                    m_AlphaFadeActive = false;
                    ShowProgress();
                    StartCoroutine(IndeterminateProgressLoop());
                }
            }
            else
            {
                m_AlphaFadeActive = false;
                StopAllCoroutines();
                _bIndeterminate = false;
                ShowProgress();
                StartCoroutine(ProgressLoop(ae.GetProgress, true));
            }
        }

        /// <summary>
        /// Clears the held flag before HideProgress so the Show it may call is not cut short.
        /// </summary>
        void Interrupt(ActionExecution e, float a)
        {
            m_HeldItemInteractionActive = false;
            m_AlphaFadeActive = false;
            StopAllCoroutines();
            HideProgress();
        }


        void ProgressEnd(ActionExecution e, float a)
        {
            m_ProgressActive = false;
            // Only a determinate bar is hidden here. _bIndeterminate is set when an indeterminate
            // loop starts and cleared when a determinate one starts, so an indeterminate bar is
            // hidden through Interrupt.
            if (!_bIndeterminate) Interrupt(e, a);

            // Re-shows the last focus so its hints reflect the state after the action.
            Refresh();
        }


        /// <summary>
        /// Fills the bar from 0 to 1 over about one second of frame time, then flips the fill
        /// origin so the next sweep grows from the other side; it never ends by itself and stops
        /// only through StopAllCoroutines.
        /// </summary>
        IEnumerator IndeterminateProgressLoop()
        {
            _bIndeterminate = true;
            float cur = 0f;
            m_ProgressForeground.fillOrigin = (int)Image.OriginHorizontal.Left;

            while (true)
            {
                while (cur < 1)
                {
                    cur += Time.deltaTime;
                    m_ProgressForeground.fillAmount = cur;
                    yield return null;
                }

                if (m_ProgressForeground.fillOrigin == (int)Image.OriginHorizontal.Left)
                {
                    m_ProgressForeground.fillOrigin = (int)Image.OriginHorizontal.Right;
                }
                else
                {
                    m_ProgressForeground.fillOrigin = (int)Image.OriginHorizontal.Left;
                }

                cur = 0f;
            }
        }

        /// <summary>
        /// Polls the progress each frame and leaves the loop only once the value is strictly above
        /// 1, then keeps the full bar for two seconds before hiding it when autohide is set.
        /// </summary>
        IEnumerator ProgressLoop(Func<float> GetProgress, bool autohide)
        {
            m_ProgressForeground.fillOrigin = (int)Image.OriginHorizontal.Left;
            while (true)
            {
                float progress = GetProgress();

                SetProgress(progress);
                if (progress > 1f)
                {
                    break;
                }

                yield return null;
            }

            yield return YieldersUtil.WaitForSeconds(2); // So players can see 

            if (autohide)
            {
                HideProgress();
            }
        }


        /// <summary>
        /// Image.fillAmount clamps to 0..1, so values above 1 that end ProgressLoop draw as a full
        /// bar.
        /// </summary>
        void SetProgress(float progress)
        {
            m_ProgressForeground.fillAmount = progress;
        }

        /// <summary>
        /// Fills the next free slot with the primary-action icon (gamepad sprite or LMB) and the
        /// hint of the focusable's custom primary action; the hold marker shows when that action
        /// does not execute on click.
        /// </summary>
        void ShowInteractionWithActiveItem(Focusable focusable)
        {
            int idx = GetUnusedInteractionIdx();

            bool isGamepad = (CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD);
            Sprite sprMouseButton = isGamepad ? GetGamepadSprite(ActionTrigger.PRIMARY_ACTION) : m_LMBSprite;
            m_InteractionImage[idx].sprite = sprMouseButton;

            m_InteractionText[idx].gameObject.SetActive(true);
            m_InteractionImage[idx].gameObject.SetActive(true);
            m_InteractionText[idx].text = SanitizeHint(focusable.CustomPrimaryAction.Action.FormatedActionHintTr);

            bool holdAction = !focusable.CustomPrimaryAction.Action.ExecuteOnClick;
            m_InteractionHoldIndicator[idx].gameObject.SetActive(holdAction);
        }

        /// <summary>
        /// Uses up to two slots, both with the secondary-action icon: "pick" when the focusable can
        /// be looted and the placer is not blocking, and entity use when it is a hold action or
        /// nothing is lootable. E.g. a lootable entity with a click use shows only "pick"; with a
        /// hold use it shows both. Each is skipped when no slot is free.
        /// </summary>
        void ShowBaseInteraction(Focusable focusable)
        {
            string str = string.Empty;
            int usedIdx = -1;
            bool isGamepad = (CControls.Instance.ActiveControllerType == ControllerType.GAMEPAD);
            Sprite sprMouseButton = isGamepad ? GetGamepadSprite(ActionTrigger.SECONDARY_ACTION) : m_RMBSprite;

            if (focusable.CanLoot && !g.Placer.IsBlockingAct)
            {

                usedIdx = GetUnusedInteractionIdx();
                if (usedIdx >= 0)
                {
                    str = g.LangManager.GetTextValue("interactionHint.pick");
                    m_InteractionImage[usedIdx].sprite = sprMouseButton;
                    _ShowbaseInteraction(focusable, usedIdx, str);
                }
            }

            if (focusable.HasEntityUse)
            {
                if (!focusable.EntityUse.ExecuteOnClick || !focusable.CanLoot)
                {
                    usedIdx = GetUnusedInteractionIdx();
                    if (usedIdx >= 0)
                    {
                        bool hold = !focusable.EntityUse.ExecuteOnClick;
                        str = SanitizeHint(focusable.EntityUse.FormatedActionHintTr);
                        m_InteractionImage[usedIdx].sprite = sprMouseButton;
                        _ShowbaseInteraction(focusable, usedIdx, str, hold);
                    }
                }
            }
        }


        /// <summary>
        /// Resolves the icon from the trigger's primary binding: gamepad button first, then gamepad
        /// trigger, null when the key is neither.
        /// </summary>
        private Sprite GetGamepadSprite(ActionTrigger at)
        {
            Keybind kb = Keybindings.Get(at);
            AbstractKeyCode code = kb.Primary.Key;
            var gamepadButton = code.AsGamepadButton();
            if (gamepadButton != null)
            {
                return YGUIGamepadIcons.Instance.GetSpriteForGamepadControl((GamePad.Button)gamepadButton);
            }
            var gamepadTrigger = code.AsGamepadTrigger();
            if (gamepadTrigger != null)
            {
                return YGUIGamepadIcons.Instance.GetSpriteForGamepadTrigger((GamepadTrigger)gamepadTrigger);
            }
            return null;
        }

        /// <summary>
        /// Text and icon appear only for a non-empty string; the hold marker is set independently
        /// of it.
        /// </summary>
        void _ShowbaseInteraction(Focusable focusable, int idx, string str, bool showHold = false)
        {
            m_InteractionText[idx].text = str;
            m_InteractionText[idx].gameObject.SetActive(!string.IsNullOrEmpty(str));
            m_InteractionImage[idx].gameObject.SetActive(!string.IsNullOrEmpty(str));
            m_InteractionHoldIndicator[idx].gameObject.SetActive(showHold);
        }


        /// <summary>
        /// A loot module's count takes precedence over an Item count; only counts above 1 are
        /// appended, with no space, e.g. 5 gives "Name(5)".
        /// </summary>
        void ShowName(Focusable focusable)
        {
            m_Text.text = CTextTools.PerformTextMagic(focusable.Entity.NameTr);

            int count = 0;
            LootModule lm = focusable.Entity.GetModule<LootModule>();
            if (lm != null)
                count = lm.Count;
            else
            {
                Item yitem = focusable.Entity.GetModule<Item>();
                if (yitem != null)
                    count = yitem.Count;
            }

            if (count > 1)
                m_Text.text += "(" + count + ")";
        }


        void ShowPossibleAdditionalInfo(Focusable focusable)
        {
            // Hidden first so the line of a previous entity does not linger; at most one line is
            // shown, taming status for mountables and energy status only while wire-placing mode
            // is active.
            m_AdditionalInfoLine.SetActive(false);
            
            if (MountExts.IsMountable(focusable.Entity))
            {
                m_AdditionalInfoLine.SetActive(true);
                m_AdditionalInfoLineText.text = TamingStatusText(focusable.Entity);
                return;
            }

            EnergyNetworkNode energyNode = focusable.Entity.GetModule<EnergyNetworkNode>();
            if (energyNode != null)
            {
                CPutWireMode pwm = CPutWireMode.Instance;
                if (pwm.IsActive)
                {
                    m_AdditionalInfoLine.SetActive(true);
                    m_AdditionalInfoLineText.text = EnergyStatusText(focusable.Entity);
                }
                return;
            }     
        }

        #region Player interactions

        /// <summary>
        /// Re-runs Show only when the last focus had an entity, so a cleared focus stays hidden.
        /// </summary>
        public void Refresh()
        {
            if (m_LastFocused.Entity != null)
            {
                Show(m_LastFocused);
            }
        }

        /// <summary>
        /// Unless a held-item interaction is active, rebuilds the whole label for the focusable:
        /// pivot lookup, tracking decision, fades, name, extra line and hint slots. m_LastFocused
        /// is updated whether or not anything ends up shown.
        /// </summary>
        public void Show(Focusable focusable)
        {
            if (m_HeldItemInteractionActive)
            {
                m_Text.enabled = false;
                return;
            }

            YGuiUtility.UpscaleGUIForLargerResolutions(transform);

            Entity cur = focusable.Entity;
            // On a new entity the previously focused horse gets its AI back and the pivot is
            // looked up; a focus without an entity leaves both unchanged.
            if (focusable.Entity != null && m_LastLabelPosCheckForEnt != focusable.Entity)
            {
                ManageFocusableHorse(m_LastFocused, false);
                SetLabelShowPoint(focusable.Entity);
            }

            m_LastFocused = focusable;

            HideInteractions();

            m_Hints.SetActive(true);
            m_ProgressBar.SetActive(false);

            Entity lastTrackedEnt = m_TrackedEntity;
            m_TrackedEntity = focusable.Entity;

            // Players, animals and energy nodes stay tracked even when they offer no interaction.
            bool showAnyways = cur != null && (cur is Player || cur is Animal || cur.GetModule<EnergyNetworkNode>() != null );

            if (!focusable.CanLoot && !focusable.HasEntityUse && !focusable.HasCustomPrimaryAction && !showAnyways)
            {
                // An entity with remaining loose time also stays tracked, which
                // RefreshSolidifyHintIfNeeded relies on to show the solidify hint.
                if (m_TrackedEntity == null || LooseStateModule.GetRemainingLooseTime(m_TrackedEntity) == null)
                {
                    m_TrackedEntity = null;
                }
            }

            if (m_TrackedEntity == null)
            {
                m_IsActive = false;
                m_Text.enabled = false;
                
                // Fades out only when something was tracked before, so repeated empty Show calls
                // do not restart the fade.
                if (lastTrackedEnt != null)
                    FadeOut();
            }
            else
            {
                m_IsActive = true;
                m_Text.enabled = true;

                // Fades in only when the entity changes; refreshing the same entity keeps the
                // current alpha.
                if (lastTrackedEnt != focusable.Entity)
                    FadeIn();

                // While flying without the flying skill the label stays visible but is not
                // refilled: the slots stay cleared and the name keeps its previous text.
                if (!g.Player.HasPassiveSkill(PlayerAttribute.FLYING) && g.Player.Motion.Type == MotionType.FLY)
                    return;
                

                ShowName(focusable);
                ShowPossibleAdditionalInfo(focusable);

                // Filled before the base interactions so the custom primary action takes the
                // lowest free slot; suppressed while the placing preview is active.
                if (!focusable.IsEmpty && focusable.HasCustomPrimaryAction && !CPlacingPreviewMode.Instance.IsActive)
                {
                    ShowInteractionWithActiveItem(focusable);
                }

                ShowBaseInteraction(focusable);

                // Runs after ShowPossibleAdditionalInfo because the hint row offset depends on
                // whether the extra line is active.
                RefreshHintLinePosition();

                ManageFocusableHorse(focusable, true);
            }
        }

        /// <summary>
        /// Only affects mountable Animals that are tamed and owned by the local player; Show
        /// disables their AI while focused and re-enables it when focus moves to another entity.
        /// </summary>
        void ManageFocusableHorse(Focusable focusable, bool disableAI)
        {
            if(focusable.Entity != null && focusable.Entity.IsMountable())
            {
                Animal a = focusable.Entity as Animal;
                if (a != null)
                {
                    if (a.IsTamed())
                    {
                        if (a.GetOwner() == g.Player)
                        {
                            a.DisableAI = disableAI;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any running coroutine, including progress loops, before fading.
        /// </summary>
        void FadeIn()
        {
            StopAllCoroutines();
            m_AlphaFadeActive = true;
            StartCoroutine(FadeInCor());
        }

        void FadeOut()
        {
            StopAllCoroutines();
            m_AlphaFadeActive = true;
            StartCoroutine(FadeOutCor());
        }

        /// <summary>
        /// Starts from 0 and rises at 1 per second while the player moves, 6 otherwise (about 1 s
        /// or 0.17 s to reach 1); the ceiling is re-read each frame, so LateUpdate lowering it ends
        /// the fade sooner.
        /// </summary>
        IEnumerator FadeInCor()
        {
            m_CanvasGroup.alpha = 0;
            while (m_CanvasGroup.alpha < m_CurrentMaxAlpha)
            {
                float fadeInSpeed = g.Player.IsMoving() ? 1 : 6;
                m_CanvasGroup.alpha += Time.deltaTime * fadeInSpeed;
                yield return null;
            }

            m_AlphaFadeActive = false;
        }

        /// <summary>
        /// Drops at 8 per second, about 0.125 s from full alpha.
        /// </summary>
        IEnumerator FadeOutCor()
        {
            while (m_CanvasGroup.alpha > 0)
            {
                m_CanvasGroup.alpha -= Time.deltaTime * 8;
                yield return null;
            }
            
            m_AlphaFadeActive = false;
        }

        public void Hide()
        {
            // Ignored while an action's progress is active so opening a panel cannot hide the bar.
            if (m_ProgressActive)
            {
                return;
            }

            m_IsActive = false;
            // Showing a new Focusable goes through Show's own path for an empty focus.
            Show(new Focusable());
        }
        #endregion


        /// <summary>
        /// Polled each Update: the hint appears while the tracked entity has remaining loose time
        /// and is toggled only when its state changes; the tutorial hint is requested once per
        /// instance.
        /// </summary>
        void RefreshSolidifyHintIfNeeded()
        {
            bool needsSolidifyHint = false;
            if (m_TrackedEntity != null)
            {
                if (LooseStateModule.GetRemainingLooseTime(m_TrackedEntity) != null)
                {
                    needsSolidifyHint = true;
                }
            }

            if (needsSolidifyHint && m_SolidifyHint.activeInHierarchy == false)
            {
                ShowSolidifyHint();
                if (!m_SolidifyTutHintShown)
                {
                    m_SolidifyTutHintShown = true;
                    g.YCanvasGUI.TutorialHintPanel.ShowHint("SolidifiableObjectPlaced");
                }
            }

            else if (!needsSolidifyHint && m_SolidifyHint.activeInHierarchy)
            {
                HideSolidifyHint();
            }

        }

        public void ShowSolidifyHint()
        {
            m_SolidifyHint.SetActive(true);
        }
        public void HideSolidifyHint()
        {
            m_SolidifyHint.SetActive(false);
        }
        /// <summary>
        /// Formats seconds as m:ss, e.g. 125.7 gives mins 2 and secs 5, so "2:05".
        /// </summary>
        public void SetSolidifyText(float duration, string str)
        {
            int mins = (int)(duration / 60f);
            int secs = (int)(duration % 60f);
            m_SolidifyText.text = mins.ToString() + ":" + secs.ToString("D2");
        }

        void Update()
        {
            RefreshSolidifyHintIfNeeded();
        }


        void LateUpdate()
        {
            // Skipped while the name is disabled, no camera is active or the label is fully
            // transparent.
            if (!m_Text.enabled ||
                g.CameraMgr == null ||
                g.CameraMgr.activeCamera == null ||
                m_CanvasGroup.alpha <= 0f
                )
            {
                return;
            }

            CCamera cam = g.CameraMgr.activeCamera;

            if (m_HeldItemInteractionActive)
            {
                if (m_Text.enabled) m_Text.enabled = false;
                transform.localPosition = new Vector3(0f, -Screen.height / 4f, 0f);
                return;
            }

            // Anchor priority: pivot child, then entity GameObject, then the last projected point.
            Vector3 lookAtPoint = m_LastWorldPos;

            if (m_TrackedEntity != null && m_TrackedEntity.GO != null)
            {
                lookAtPoint = m_TrackedEntity.GO.transform.position;
            }

            if (m_LabelPivotTr != null)
            {
                lookAtPoint = m_LabelPivotTr.position;
            }

            var world2screen = cam.cameraComp.WorldToScreenPoint(lookAtPoint); 

            m_LastWorldPos = lookAtPoint;

            // Undoes the render-resolution scale on the pixel position, then turns it into an
            // offset from screen centre; e.g. at scale 1 on 1920x1080, point (960,540) becomes
            // local (0,0).
            world2screen *= 1f / CvarGfxScreenResolutionScale.Value;
            world2screen.x -= Screen.width / 2f;
            world2screen.y -= Screen.height / 2f;

            transform.localPosition = world2screen;


            // In the Zelda camera the ceiling is 1 at or right of centre and 0.5 at or beyond
            // width/15 to the left, linear between; e.g. width 1920 gives -128, and x = -64 gives
            // 0.75. Alpha then eases toward it at 2 per second unless a fade runs.
            m_CurrentMaxAlpha = MAX_GENERAL_ALPHA;
            if (g.CameraMgr.activeCameraType == CCameraManager.ECameraType.Zelda)
            {
                float maxTransitionAlpha = MAX_GENERAL_ALPHA;
                float minTransitionAlpha = MIN_GENERAL_ALPHA;

                float maxTransitionLocalPosX = 0;
                float minTransitionLocalPosX = -Screen.width / 15f;

                float localPositionX = transform.localPosition.x;

                if(localPositionX >= maxTransitionLocalPosX)
                {
                    m_CurrentMaxAlpha = maxTransitionAlpha;
                }
                else if(localPositionX <= minTransitionLocalPosX)
                {
                    m_CurrentMaxAlpha = minTransitionAlpha;
                }
                else
                {
                    float alphaPercent = Mathf.InverseLerp(minTransitionLocalPosX, maxTransitionLocalPosX, localPositionX);
                    m_CurrentMaxAlpha = Mathf.Lerp(minTransitionAlpha, maxTransitionAlpha, alphaPercent);
                }


                if(m_AlphaFadeActive == false)
                {
                    m_CanvasGroup.alpha = Mathf.MoveTowards(m_CanvasGroup.alpha, m_CurrentMaxAlpha, Time.deltaTime * 2);
                }
            }

            if (m_ProgressActive)
            {
                // Applied last so a running action's bar is always fully opaque, overriding the
                // Zelda dimming.
                m_CanvasGroup.alpha = 1;
            }
        }

        /// <summary>
        /// Puts the hint row 30 units down, plus the extra line's height when it is active; e.g. a
        /// 20-unit line gives -50.
        /// </summary>
        void RefreshHintLinePosition()
        {
            float baseLine = -30;
            if (m_AdditionalInfoLine.activeInHierarchy)
            {
                baseLine -= m_AdditionalInfoLine.GetComponent<RectTransform>().sizeDelta.y;

            }
            Vector3 pos = m_Hints.transform.localPosition;
            pos.y = baseLine;
            m_Hints.transform.localPosition = pos;
        }


        /// <summary>
        /// Maps the HP fraction to a localization key: below 0.16 dying, below 0.7 wounded, below
        /// 0.9 slightly wounded, else ok; e.g. 0.5 gives wounded.
        /// </summary>
        string AnimalHealthState(float hp)
        {
            if (hp < 0.16f)
                return "pet.HPState.dying";
            else if (hp < 0.7f)
                return "pet.HPState.wounded";
            else if (hp < 0.9f)
                return "pet.HPState.slightlywounded";
            else
                return "pet.HPState.ok";
        }

        /// <summary>
        /// Builds a coloured taming line. An animal owned by another known player returns red
        /// "tamed (owner)" at once. Otherwise domestication, a 0..1 fraction, is compared with
        /// WildTill and MinimalLevelToTame divided by 100. Ownership by the local player then
        /// overrides with tamed or loyal plus health.
        /// </summary>
        string TamingStatusText(Entity entity)
        {
            Animal a = (entity as Animal);
            float dom = a.GetDomesticationPercentage(g.Player.Uid);

            string str = string.Empty;
            string c = "<color=white>";
            string healthState = string.Empty;
            
            bool isTamedByOthers = a.IsTamed() && (a.GetOwner() != g.Player); 
            
            if (isTamedByOthers)
            {
                Player owner = a.GetOwner();
                if (owner != null)
                {
                    return "<color=red>" + g.LangManager.GetTextValue("pet.tamingState.tamed") + " (" + owner.NameTr + ")</color>";
                }
                else
                {
                    str = "pet.tamingState.friendly";
                    c = "<color=yellow>";
                }
            }

            // E.g. WildTill 20 and MinimalLevelToTame 60 with domestication 0.4: 0.4 > 0.2 and 0.4
            // ≤ 0.6, so yellow friendly; above 0.6 the earlier values stand, white and empty
            // unless an ownerless tamed animal set friendly.
            if (dom <= a.Prototype.Behaviour.Domestication.WildTill / 100f)
            {
                str = "pet.tamingState.wild";
                c = "<color=red>";
            }
            else if (dom <= a.Prototype.Behaviour.Domestication.MinimalLevelToTame / 100f)
            {
                str = "pet.tamingState.friendly";
                c = "<color=yellow>";
            }

            if ( a.IsTamed() && (a.GetOwner() == g.Player) )
            {
                str = "pet.tamingState.tamed";
                c = "<color=green>";
                if (a.IsLoyal)
                {
                    str = "pet.tamingState.loyal";
                    c = "<color=white>";
                }

                healthState = " : " + g.LangManager.GetTextValue(AnimalHealthState((float)a.HP / a.MaxHP));
            }

            return c + g.LangManager.GetTextValue(str) + healthState + " </color>";
        }


        /// <summary>
        /// Generators show remaining over generated in yellow, e.g. generated 10 and used 4 gives
        /// "6/10"; consumers short of their need show used over needed in red; otherwise used over
        /// used in green. The remaining value is taken from the untruncated floats.
        /// </summary>
        string EnergyStatusText(Entity entity)
        {
            string info = string.Empty;
            EnergyNetworkNode enm = entity.GetModule<EnergyNetworkNode>();

            if (entity == null || enm == null)
                return string.Empty;
            
            LanguageManager lm = LanguageManager.Instance;

            int eg = (int)enm.EnergyGenerated;
            int eu = (int)enm.EnergyUsed;
            int en = (int)enm.EnergyNeeded;


            if (eg > 0)
            {
                int remainingEnergy = (int)(enm.EnergyGenerated - enm.EnergyUsed);
                info = "<color=yellow>" + lm.GetTextValue("general.energyHint.energyGenerated") + ": " + remainingEnergy.ToString() + "/" + eg.ToString() + "</color>";
            }
            else if (en > eu)
            {
                info = "<color=red>" + lm.GetTextValue("general.energyHint.energyNeeded") + ": " + eu.ToString() + "/" + en.ToString() + "</color>";
            }
            else
            {
                info = "<color=green>" + lm.GetTextValue("general.energyHint.energyNeeded") + ": " + eu.ToString() + "/" + eu.ToString() + "</color>";
            }
            return info;
        }

        /// <summary>
        /// Records the entity even when it is null, so Show does not repeat the lookup for the same
        /// entity.
        /// </summary>
        void SetLabelShowPoint(Entity ent)
        {
            m_LabelPivotTr = null;
            if (ent != null)
            {
                m_LabelPivotTr = ent.Transform.FindDeepChild("LabelPivot");
            }
            m_LastLabelPosCheckForEnt = ent;
        }

        /// <summary>
        /// Re-shows the focus so hint icons switch between mouse and gamepad sprites.
        /// </summary>
        void HandleControlChange()
        {
            Refresh();
        }

        /// <summary>
        /// A panel opening while the label is active remembers the focus and hides it; a panel
        /// closing while the label is inactive restores the remembered focus next frame, but only
        /// if the player currently focuses an entity.
        /// </summary>
        private void HandleOverlayingPanelActive(bool ovrlPanelActive)
        {
            if (ovrlPanelActive && m_IsActive)
            {
                m_LastFocusedBeforeOverlayingPanel = m_LastFocused;
                Hide();
            }
            else if (!ovrlPanelActive && !m_IsActive)
            {
                Entity currentlyFocusedEntity = CPlayerFocus.Instance.Focus.Entity;
                if (currentlyFocusedEntity != null)
                {
                    StartCoroutine(ShowDelayed(m_LastFocusedBeforeOverlayingPanel));
                }
            }
        }

        IEnumerator ShowDelayed(Focusable focused)
        {
            yield return null; // delay set on next frame to allow level static overview reset first.
            Show(focused);
        }


    }
}
