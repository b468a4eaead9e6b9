/*
 * Drives the in-world placing preview. Once it is enabled with a PlacerBusinessLogic, it registers
 * as an input sink when the player has a character form, hands the logic to a PlaceLogic and,
 * every frame, lets PlaceLogic update and show the preview, keeping the resulting validity and
 * error. The blueprint and game-logic Enable overloads fill in a shared logic instance and then go
 * through the general Enable; if the player cannot initiate actions yet, that Enable retries from
 * a coroutine while a one-second timer is pending. Disable reverses the input, hand-item, gizmo
 * and toggle state, and can pass a blueprint item on to the copy-paster. Place, craft-placement
 * and takeback responses from world updates feed back into the preview, and timers, gizmo axis
 * modes and snapping flags are exposed for other code to query and drive.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ylands.gui;
using ylands.scripts;

namespace ylands
{


    // handles placing of any objects
    public class CPlacingPreviewMode : CSystemComponentBase<CPlacingPreviewMode>, InputSink
    {

        /// <summary>
        /// True from a completed Enable until Disable; OnFocusChange also sets it when input focus
        /// is regained. Update, ReadyToPlace, IsActive and IsBlockingAct all read it.
        /// </summary>
        [SerializeField] private bool m_PlacingEnabled = false;
        /// <summary>
        /// Created once in Initialize with this component as owner and reused for every Enable; all
        /// preview geometry, snapping and error detection is delegated to it.
        /// </summary>
        private PlaceLogic m_CurrentPlaceLogic;

        /// <summary>
        /// Axis selector shared by the rotation gizmo and the translation gizmo;
        /// IncrementRotationAxis cycles X to Y to Z and back to X.
        /// </summary>
        public enum MouseMode
        {
            None,
            MouseX,
            MouseY,
            MouseZ,
        }

        /// <summary>
        /// Despite its name this also picks the translation axis (see TranslateOffset and
        /// UpdateTransGizmoAxe). It starts as None and every general Enable resets it to MouseY.
        /// </summary>
        private MouseMode m_MouseRotationMode = MouseMode.None;

        private bool m_MouseTraslationOffsetModeEnabled = false;
        private bool m_MouseRotationModeEnabled = false;

        /// <summary>
        /// Overwritten on each Update from PlaceLogic's result, or set to Custom when the business
        /// logic reports a custom error.
        /// </summary>
        public PlaceLogic.PlacingError m_LastError = PlaceLogic.PlacingError.NoError;

        private bool m_CurrentPosValid;
        /// <summary>
        /// ProcessInput returns the negation of this flag as its result.
        /// </summary>
        public bool m_perciseMode;

        /// <summary>
        /// Starts as a no-op lambda, so FireControlCommands can invoke it without a null check.
        /// </summary>
        public Action<IEditorObject> OnObjectPlacedInEditor = a => { };
        /// <summary>
        /// Started at 0.5 s by StartPlacingCooldown or at 0.2 s by ResetPlacingCooldown.
        /// </summary>
        UnstoppablePassiveTimer m_CooldownTimer;
        /// <summary>
        /// Started at 0.15 s on every input focus change; IsPlacingBlockedByTime reports it.
        /// </summary>
        private UnstoppablePassiveTimer m_BlockPlacingTimer;
        /// <summary>
        /// Pending while a deferred Enable waits for the player; while it is pending, Enable
        /// ignores new calls.
        /// </summary>
        private UnstoppablePassiveTimer m_TryToEnablePlacingTimer;

        private PlacerBusinessLogic m_Logic;
        /// <summary>
        /// Recomputed on each UpdateItemInHandsVisible call; false only for blueprint logic.
        /// </summary>
        private bool _hideActiveItemDueToPlacingMode = false;

        // ----------------------------------------------------------------------------
        public MouseMode MouseTranslationRotationMode
        {
            get { return this.m_MouseRotationMode; }
        }

        // ----------------------------------------------------------------------------
        public bool IsBuildingInGrid
        {
            get
            {
                // m_Logic stays null until the first Enable stores a logic.
                if (this.m_Logic == null)
                {
                    return false;
                }

                return this.m_Logic.BuildInGrid;
            }
        }

        public bool IsInCraftPlacingMode => this.GetBusinessLogic() is CraftInPlaceBusinessLogic;

        // ----------------------------------------------------------------------------
        protected override void Initialize()
        {
            // Starts with Unity updates off; OnPlayerChange and Enable switch them back on.
            this.enabled = false;

            LocalCallbacks.OnPlayerChange += this.OnPlayerChange;

            // A takeback response ends the repeat-last-place state in PlaceLogic.
            WorldUpdateSubscription.Subscribe<CmdTakeback.Response>(_ => { this.TurnOffRepeatLastPlaceState(); });

            this.m_CooldownTimer = new UnstoppablePassiveTimer();
            this.m_BlockPlacingTimer = new UnstoppablePassiveTimer();
            this.m_TryToEnablePlacingTimer = new UnstoppablePassiveTimer();

            this.m_CurrentPlaceLogic = new PlaceLogic(this);

            WorldUpdateSubscription.Subscribe<CmdPlace.Response>((CmdPlace.Response x) =>
            {
                // ObjectPlaced forwards only while placing is active, so responses that arrive
                // after Disable are ignored.
                this.ObjectPlaced(x.Command.WorldPosition, x.Command.Orientation);
            });

            WorldUpdateSubscription.Subscribe<CmdPlaceCraft.Response>(x =>
            {
                // Craft placement started from the hotbar keeps running. Otherwise placing ends
                // once evaluating the recipe against the player's inventory gives an empty result.
                if (x.Result == CmdCraft.RC.OK)
                {
                    // items were exhausted
                    if (this.m_Logic is CraftInPlaceBusinessLogic logic && !logic._fromHotbar &&
                        Crafting.EvaluateRecipe(x.Command.Recipe, g.Player.Inventory, null).Count == 0)
                    {
                        this.Disable();
                    }
                }
            });
        }

        protected override void Teardown()
        {
            LocalCallbacks.OnPlayerChange -= this.OnPlayerChange;
        }

        private void OnPlayerChange(Player oldPlayer, Player player)
        {
            // Any non-null player turns Unity updates on; Update still returns early until placing
            // is enabled.
            this.enabled = player != null;
        }

        public PlacerBusinessLogic GetBusinessLogic()
        {
            return this.m_Logic;
        }

        private void TurnOffRepeatLastPlaceState()
        {
            this.m_CurrentPlaceLogic.TurnOffRepeatLastPlaceState();
        }

        /// <summary>
        /// Polls at the end of each frame while the retry timer is pending. If the timer stops
        /// being pending before the player can initiate an action, the loop ends and placing stays
        /// off.
        /// </summary>
        private IEnumerator PostponeEnable()
        {
            while (this.m_TryToEnablePlacingTimer.IsPending())
            {
                if (g.Player.CanInitiateAction)
                {
                    // The timer must be stopped before calling Enable, because Enable returns
                    // early while it is pending.
                    this.m_TryToEnablePlacingTimer.Stop();
                    this.Enable(m_Logic);
                    yield break;
                }

                yield return YieldersUtil.EndOfFrame;
            }
        }

        /// <summary>
        /// General entry point that the blueprint and game-logic overloads also end in. It assigns
        /// Placer on the logic, resets the axis to Y, enables PlaceLogic, raises the toggle event
        /// and hides the hand item.
        /// </summary>
        public void Enable(PlacerBusinessLogic logic)
        {
            // Repeated calls while placing is on or a retry is waiting have no effect.
            if (this.m_PlacingEnabled || m_TryToEnablePlacingTimer.IsPending())
            {
                return;
            }

            // Keeps the logic so PostponeEnable can pass it to this method again once the player
            // can act, within one second.
            if (g.Player.CanInitiateAction == false)
            {
                this.m_Logic = logic;
                this.m_TryToEnablePlacingTimer.Start(1);
                g.Player.Script.StartCoroutine(PostponeEnable());
                this.Disable();
                return;
            }

            // An open GUI panel cancels the request outright; no retry is scheduled in this case.
            if (ylands.gui.g.PanelManager.Current != null)
            {
                return;
            }

            this.m_MouseRotationMode = MouseMode.MouseY;

            this.m_Logic = logic;
            logic.Placer = this;

            // Without a character form (editor placing) no input sink is pushed, and
            // FireControlCommands places directly in the editor.
            if (CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                g.InputFocus.PushSink(this);
            }

            this.m_CurrentPlaceLogic.Enable(logic);
            this.m_PlacingEnabled = true;
            LocalCallbacks.OnPlacingModeToggle.Invoke(true);
            YGUIIneractionHintManager.Instance.ForceRefresh();
            this.enabled = true;

            ylands.gui.g.YCanvasGUI.TutorialHintPanel.ShowHint("PlacingItem", g.Player.ActiveItem?.Prototype);

            // Passing false hides the active item in hands, except for blueprint logic (see
            // UpdateItemInHandsVisible).
            this.UpdateItemInHandsVisible(false);
        }

        public bool CanCycleVariations
        {
            get { return m_Logic.HasVariations; }
        }

        /// <summary>
        /// The current logic returns the logic for the next variant, which replaces m_Logic and is
        /// re-enabled in PlaceLogic. The hotbar flag marks the change as coming from variant
        /// cycling.
        /// </summary>
        public void CycleNextVariation()
        {
            UiSpecialInteractionModes.HotbarChangedByCyclingVariants = true;
            m_Logic = m_Logic.CycleNextVariation();
            m_CurrentPlaceLogic.Enable(m_Logic);
            YGUIIneractionHintManager.Instance.ForceRefresh();
            m_Logic.OnCycleVariationEnd();
        }

        /// <summary>
        /// Mirror of CycleNextVariation that steps to the previous variant.
        /// </summary>
        public void CyclePrevVariation()
        {
            UiSpecialInteractionModes.HotbarChangedByCyclingVariants = true;
            m_Logic = m_Logic.CyclePrevVariation();
            m_CurrentPlaceLogic.Enable(m_Logic);
            YGUIIneractionHintManager.Instance.ForceRefresh();
            m_Logic.OnCycleVariationEnd();
        }

        public String LocalizedPlacedObjectName
        {
            get { return m_Logic.GetLocalizedName(); }
        }

        /// <summary>
        /// With a character form the logic issues its own commands. Otherwise the object is placed
        /// in the editor at once and OnObjectPlacedInEditor receives the result.
        /// </summary>
        public void FireControlCommands()
        {
            if (CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                this.m_Logic.FireControlCommands();
            }
            else
            {
                var placedObject = this.m_Logic.PlaceInEditor();
                OnObjectPlacedInEditor(placedObject);
            }
        }

        public void DebugLogColliders()
        {
            m_CurrentPlaceLogic.DebugLogColliders();
        }

        public bool CanPlaceGrid
        {
            get
            {
                // Grid placing needs a valid position, grid mode, no levitation unless the logic
                // or the game mode allows hanging, and no too-far error.
                return this.CurrentPosValid &&
                       this.BuildInGrid &&
                       (this.IsItemInTheAir == false ||
                        this.m_CurrentPlaceLogic.CanHangInTheAir ||
                        CGameModeManager.Instance.IsHangingInTheAirAlwaysPossible()) &&
                       this.LastError != PlaceLogic.PlacingError.ItsToFar;
            }
        }

        public bool ShouldFall
        {
            get
            {
                // Any valid position falls unless the logic requires water-only terrain.
                return this.CurrentPosValid &&
                       this.m_CurrentPlaceLogic.RequiredTerrain != PlacerBusinessLogic.TerrainRequired.ONLY_WATER;
            }
        }

        public bool ConfirmPlaceOrGetDropRotation(out Quaternion dropRotation)
        {
            return this.m_CurrentPlaceLogic.ConfirmPlaceOrGetDropRotation(out dropRotation);
        }

        // ----------------------------------------------------------------------------
        public void Enable(StructureBlueprint blueprint)
        {
            if (g.Player.CanAct == false)
            {
                this.Disable();
                return;
            }

            if (this.m_PlacingEnabled)
            {
                return;
            }

            if (blueprint == null)
            {
                return;
            }

            BlueprintBusinessLogic logic = BlueprintBusinessLogic.INSTANCE;
            logic.Placer = this;
            logic.BuildInGrid = true;
            logic.BuildingMaterial = false;
            logic.CanHangInTheAir = false;
            logic.m_Blueprint = blueprint;
            logic.IsBlueprint = true;

            this.Enable(logic);
        }

        /// <summary>
        /// Same pattern as the blueprint overload, using the shared GameLogicBusinessLogic instance
        /// with grid building off.
        /// </summary>
        public void Enable(GameLogicPrototype gameLogic)
        {
            if (g.Player.CanAct == false)
            {
                this.Disable();
                return;
            }

            if (this.m_PlacingEnabled)
            {
                return;
            }

            if (gameLogic == null)
            {
                return;
            }

            GameLogicBusinessLogic logic = GameLogicBusinessLogic.INSTANCE;
            logic.Placer = this;
            logic.BuildInGrid = false;
            logic.BuildingMaterial = false;
            logic.CanHangInTheAir = false;
            logic.GameLogic = gameLogic;

            this.Enable(logic);
        }

        /// <summary>
        /// Returns null unless the current logic is blueprint logic.
        /// </summary>
        public StructureBlueprint GetBlueprint()
        {
            if (this.m_Logic is BlueprintBusinessLogic logic)
            {
                return logic.m_Blueprint;
            }

            return null;
        }

        /// <summary>
        /// forceDisable runs the full teardown even when placing is already off. cyclingVariants
        /// stops the blueprint hand-off to the copy-paster at the end.
        /// </summary>
        public void Disable(bool cyclingVariants = false, bool forceDisable = false)
        {
            if (!this.m_PlacingEnabled && !forceDisable)
            {
                return;
            }

            // Always makes the hand item visible again, whichever logic was active.
            this.UpdateItemInHandsVisible(true);

            this.TurnOffRepeatLastPlaceState();

            // These property setters also hide their gizmos and refresh hints when a mode was on.
            this.MouseRotationModeEnabled = false;
            this.MouseTranslationOffsetModeEnabled = false;

            g.InputFocus.PopSink(this);

            // Restores the player model to fully opaque (1.0).
            ExtPlayerScript.SetTransparency(g.Player.Script, 1.0f);

            this.m_CurrentPlaceLogic.Disable();

            this.m_PlacingEnabled = false;
            this.enabled = false;

            LocalCallbacks.OnPlacingModeToggle.Invoke(false);
            YGUIIneractionHintManager.Instance.ForceRefresh();

            // When the active item is a blueprint, the copy-paster takes over as soon as placing
            // ends, unless the end came from cycling variants.
            if (cyclingVariants == false && g.Player.ActiveItem != null &&
                ItemUtils.IsClass(g.Player.ActiveItem, KnownTags.Blueprint))
            {
                g.CopyPaster.Enable(g.Player.ActiveItem, true);
            }
        }

        // ----------------------------------------------------------------------------
        public bool IsAutomaticOffsetModeActive()
        {
            return this.m_CurrentPlaceLogic.IsAutomaticOffsetModeActive();
        }

        // ----------------------------------------------------------------------------
        public bool IsBuildingMaterial
        {
            get { return this.m_CurrentPlaceLogic.IsBuildingMaterial; }
        }

        // ----------------------------------------------------------------------------
        public bool BuildInGrid
        {
            get { return this.m_CurrentPlaceLogic.BuildInGrid; }
        }

        public string LocalizedCustomErrorDescription { get; private set; }

        // ----------------------------------------------------------------------------
        void Update()
        {
            if (g.IsCleaningUp || g.Player == null || !m_PlacingEnabled)
            {
                return;
            }

            if (g.Player.CanAct == false)
            {
                this.Disable();
                return;
            }

            // While a character is busy the frame is skipped, so the validity and error from the
            // last processed frame stay in effect.
            if (CGameModeManager.Instance.HasPlayerCharacterForm() && g.Player.CanInitiateAction == false)
            {
                return;
            }

            if (m_Logic.ShouldCancelPlacingMode())
            {
                this.Disable();
                return;
            }

            // look stays false, meaning invalid, unless PlaceLogic sets it through the ref
            // parameter.
            bool look = false;
            PlaceLogic.PlacingError placingError = PlaceLogic.PlacingError.NoError;

            if (m_PlacingEnabled)
            {
                this.m_CurrentPlaceLogic.Update(ref look, ref placingError);
            }

            this.m_CurrentPosValid = look;
            this.m_LastError = placingError;

            // A non-null custom description overrides PlaceLogic's result: the error becomes
            // Custom and the position is marked invalid.
            this.LocalizedCustomErrorDescription = m_Logic.CheckForCustomPlaceError();
            if (this.LocalizedCustomErrorDescription != null)
            {
                this.m_LastError = PlaceLogic.PlacingError.Custom;
                this.m_CurrentPosValid = false;
            }

            m_CurrentPlaceLogic.Show();
        }

        // ----------------------------------------------------------------------------
        public void BlockPlacingForTime(float time)
        {
            this.m_BlockPlacingTimer.Start(time);
        }

        // ----------------------------------------------------------------------------
        public bool IsPlacingBlockedByTime()
        {
            // True only between Start and expiry; a timer that was never started does not block.
            return this.m_BlockPlacingTimer.IsRunning() == true && this.m_BlockPlacingTimer.HasExpired() == false;
        }

        // ----------------------------------------------------------------------------
        public void StartPlacingCooldown()
        {
            this.m_CooldownTimer.Start(0.5f);
        }

        // ----------------------------------------------------------------------------
        public void ResetPlacingCooldown()
        {
            // Restarts the same cooldown timer with the shorter duration, e.g. 0.2 s instead of
            // the 0.5 s from StartPlacingCooldown.
            this.m_CooldownTimer.Start(0.2f);
        }

        // ----------------------------------------------------------------------------
        public bool HasPlacingCooldownExpired()
        {
            return this.m_CooldownTimer.HasExpired();
        }

        // ----------------------------------------------------------------------------
        public bool IsCooldownRunning()
        {
            return this.m_CooldownTimer.IsRunning();
        }

        // ----------------------------------------------------------------------------
        public void StopPlacingCooldown()
        {
            this.m_CooldownTimer.Stop();
        }

        // ----------------------------------------------------------------------------
        public void ShowError(PlaceLogic.PlacingError placingError)
        {
            if (placingError == PlaceLogic.PlacingError.NoError)
            {
                return;
            }

            string languageId = string.Empty;

            switch (placingError)
            {
                case PlaceLogic.PlacingError.ItsTooHigh:
                    languageId = "general.messages.locationTooHigh";
                    break;
                case PlaceLogic.PlacingError.ItsInTheAir:
                    languageId = "general.messages.levitatingObject";
                    break;
                case PlaceLogic.PlacingError.ItsToFar:
                    languageId = "general.messages.locationTooFar";
                    break;
                case PlaceLogic.PlacingError.TerrainMustBeFlat:
                    languageId = "general.messages.terrainNeedsToBeFlat";
                    break;
                case PlaceLogic.PlacingError.ThereIsNoSpace:
                    languageId = "general.messages.notEnoughSpaceToPlace";
                    break;
                case PlaceLogic.PlacingError.OnlyGroundIsValid:
                    languageId = "general.messages.placableOnGroundOnly";
                    break;
                case PlaceLogic.PlacingError.NotYetReady:
                    languageId = "general.messages.cantDoThatyet";
                    break;
                case PlaceLogic.PlacingError.OutOfVehicleBuildingSpace:
                    languageId = "general.messages.outOfVehicleBuildingSpace";
                    break;
                case PlaceLogic.PlacingError.ControlledByPlayer:
                    languageId = "general.messages.placingControlledByPlayer";
                    break;
                case PlaceLogic.PlacingError.BoatIsNotAnchored:
                    languageId = "general.messages.placingBoatIsNotAnchored";
                    break;
                // Custom shows the description saved in the last Update directly and skips the
                // language lookup.
                case PlaceLogic.PlacingError.Custom:
                    ylands.gui.g.ShowWarning(LocalizedCustomErrorDescription);
                    return;
            }

            ylands.gui.g.ShowWarning(g.LangManager.GetTextValue(languageId));
        }

        private void OnDrawGizmos()
        {
            this.m_CurrentPlaceLogic.OnDrawGizmos();
        }

        // ----------------------------------------------------------------------------
        public void TranslateOffset(float delta, MouseMode mode)
        {
            this.m_CurrentPlaceLogic.TranslateOffset(delta, mode);
        }

        // ----------------------------------------------------------------------------
        public void TranslateOffset(float delta)
        {
            // A None axis falls back to Y and keeps that value for later calls.
            if (m_MouseRotationMode == MouseMode.None)
            {
                m_MouseRotationMode = MouseMode.MouseY;
            }

            this.m_CurrentPlaceLogic.TranslateOffset(delta, m_MouseRotationMode);
        }

        // ----------------------------------------------------------------------------
        public void IncrementRotationAxis()
        {
            switch (m_MouseRotationMode)
            {
                case MouseMode.None:
                    m_MouseRotationMode = MouseMode.MouseY;
                    break;
                case MouseMode.MouseX:
                    m_MouseRotationMode = MouseMode.MouseY;
                    break;
                case MouseMode.MouseY:
                    m_MouseRotationMode = MouseMode.MouseZ;
                    break;
                case MouseMode.MouseZ:
                    m_MouseRotationMode = MouseMode.MouseX;
                    break;
            }

            if (m_MouseRotationModeEnabled)
            {
                this.m_CurrentPlaceLogic.OnRotatationAxisChange();
                this.UpdateRotGizmoAxe();
            }
            else if (m_MouseTraslationOffsetModeEnabled)
            {
                this.m_CurrentPlaceLogic.OnRotatationAxisChange();
                this.UpdateTransGizmoAxe();
            }
        }

        // ----------------------------------------------------------------------------
        public void InitPlacingWithRotation(Vector3 eulerAngles)
        {
            this.m_CurrentPlaceLogic.InitPlacingWithRotation(eulerAngles);
        }

        // ----------------------------------------------------------------------------
        public void RotatePreview(Quaternion rotation)
        {
            this.m_CurrentPlaceLogic.RotatePreview(rotation);
        }

        // ----------------------------------------------------------------------------
        public void RotatePreview(float delta)
        {
            this.m_CurrentPlaceLogic.RotatePreview(delta, m_MouseRotationMode);
        }

        // ----------------------------------------------------------------------------
        public void RotatePreview(float delta, MouseMode mouseMode)
        {
            this.m_CurrentPlaceLogic.RotatePreview(delta, mouseMode);
        }

        // ----------------------------------------------------------------------------
        public bool MouseTranslationOffsetModeEnabled
        {
            get { return this.m_MouseTraslationOffsetModeEnabled; }
            set
            {
                // Setting the same value does nothing; a change shows or hides the translation
                // gizmo and refreshes hints.
                if (value != this.m_MouseTraslationOffsetModeEnabled)
                {
                    this.ToggleTransGizmo(value);

                    this.m_MouseTraslationOffsetModeEnabled = value;

                    YGUIIneractionHintManager.Instance.ForceRefresh();
                }
            }
        }

        // ----------------------------------------------------------------------------
        public bool MouseRotationModeEnabled
        {
            get { return this.m_MouseRotationModeEnabled; }
            set
            {
                if (value != this.m_MouseRotationModeEnabled)
                {
                    // Unlike translation, the rotation mode is also passed on to PlaceLogic so it
                    // can switch mouse handling.
                    this.m_MouseRotationModeEnabled = value;

                    this.ToggleRotGizmo(this.m_MouseRotationModeEnabled);
                    this.m_CurrentPlaceLogic.EnableMouseRotation(value);

                    YGUIIneractionHintManager.Instance.ForceRefresh();
                }
            }
        }

        // ----------------------------------------------------------------------------
        public PlaceLogic.PlacingError LastError
        {
            get { return this.m_LastError; }
            set { this.m_LastError = value; }
        }

        // ----------------------------------------------------------------------------
        public bool CurrentPosValid
        {
            get { return this.m_CurrentPosValid; }
            set { this.m_CurrentPosValid = value; }
        }

        // ----------------------------------------------------------------------------
        public void ObjectPlaced(Vector3 position, Quaternion orientation)
        {
            if (this.IsActive)
            {
                m_CurrentPlaceLogic.ObjectPlaced(position, orientation);
            }
        }

        // ----------------------------------------------------------------------------
        public void MouseMoved(float delta)
        {
            m_CurrentPlaceLogic.MouseMoved(delta);
        }

        // ----------------------------------------------------------------------------
        public bool ShouldBeUsed(ItemPrototype proto, bool usedFromHotBar = true)
        {
            if (usedFromHotBar == false)
            {
                return true;
            }

            if (proto.Action is YSpawnAction)
            {
                YSpawnActionPayload payload = (YSpawnActionPayload) proto.ActionUse.Payload;
                return payload.ForcePlacingMode;
            }

            return false;
        }

        private void ToggleRotGizmo(bool show)
        {
            if (show)
            {
                this.UpdateRotGizmoAxe();

                // The gizmo is attached to PlaceLogic's gizmo sphere so it follows the preview.
                CGUIRotAxisGizmo.Instance.Show(m_CurrentPlaceLogic.GizmoSphere.transform);
            }
            else
            {
                CGUIRotAxisGizmo.Instance.Hide();
            }
        }

        private void UpdateRotGizmoAxe()
        {
            // None leaves the gizmo on its current axis.
            switch (m_MouseRotationMode)
            {
                case MouseMode.MouseX:
                    CGUIRotAxisGizmo.Instance.ChangeAxis(CGUIRotAxisGizmo.ERotationAxis.X);
                    break;
                case MouseMode.MouseY:
                    CGUIRotAxisGizmo.Instance.ChangeAxis(CGUIRotAxisGizmo.ERotationAxis.Y);
                    break;
                case MouseMode.MouseZ:
                    CGUIRotAxisGizmo.Instance.ChangeAxis(CGUIRotAxisGizmo.ERotationAxis.Z);
                    break;
            }
        }

        private void ToggleTransGizmo(bool show)
        {
            if (show)
            {
                this.UpdateTransGizmoAxe();

                CGUITransAxisGizmo.Instance.Show(m_CurrentPlaceLogic.GizmoSphere.transform);
            }
            else
            {
                CGUITransAxisGizmo.Instance.Hide();
            }
        }

        private void UpdateTransGizmoAxe()
        {
            switch (m_MouseRotationMode)
            {
                case MouseMode.MouseX:
                    CGUITransAxisGizmo.Instance.ChangeAxis(CGUITransAxisGizmo.ERotationAxis.X);
                    break;
                case MouseMode.MouseY:
                    CGUITransAxisGizmo.Instance.ChangeAxis(CGUITransAxisGizmo.ERotationAxis.Y);
                    break;
                case MouseMode.MouseZ:
                    CGUITransAxisGizmo.Instance.ChangeAxis(CGUITransAxisGizmo.ERotationAxis.Z);
                    break;
            }
        }

        // ----------------------------------------------------------------------------
        public bool ReadyToPlace
        {
            // Both conditions are needed: placing on and the last processed frame found the
            // position valid.
            get { return m_PlacingEnabled && PreviewIsValid; }
        }

        // ----------------------------------------------------------------------------
        public bool IsItemInTheAir
        {
            get { return m_CurrentPlaceLogic.IsItemInTheAir; }
        }

        // ----------------------------------------------------------------------------
        public bool ShowSnappingCube
        {
            get { return m_CurrentPlaceLogic.ShowSnappingCube; }
            set { m_CurrentPlaceLogic.ShowSnappingCube = value; }
        }

        // ----------------------------------------------------------------------------
        public bool IntelligentSnapping
        {
            get { return m_CurrentPlaceLogic.m_IntelligentSnapping; }
            set { m_CurrentPlaceLogic.m_IntelligentSnapping = value; }
        }

        // ----------------------------------------------------------------------------
        public bool ShowSnappingHelperCubes
        {
            get { return m_CurrentPlaceLogic.ShowSnappingHelperCubes; }
            set { m_CurrentPlaceLogic.ShowSnappingHelperCubes = value; }
        }

        // ----------------------------------------------------------------------------
        public bool ShowSnappingPlane
        {
            get { return m_CurrentPlaceLogic.ShowSnappingPlane; }
            set { m_CurrentPlaceLogic.ShowSnappingPlane = value; }
        }

        // ----------------------------------------------------------------------------
        public bool ShowRaycastHitPoint
        {
            get { return m_CurrentPlaceLogic.ShowRaycastHitPoint; }
            set { m_CurrentPlaceLogic.ShowRaycastHitPoint = value; }
        }

        // ----------------------------------------------------------------------------
        public Vector3 PreviewPosition
        {
            get { return this.m_CurrentPlaceLogic.PreviewPosition; }
        }

        public Entity Anchor
        {
            get
            {
                return this.m_CurrentPlaceLogic.Anchor;
            }
        }

        /// <summary>
        /// Picks the art category under the preview. A terrain hit, no hit, or a hit without an
        /// entity all fall back to the terrain category at the preview position; an entity hit uses
        /// that entity's art.
        /// </summary>
        public ArtCategory GetTargetArtCategory()
        {
            CEntityScript entityScript = null;
            GameObject hitGO = this.m_CurrentPlaceLogic.GetCollidingObject();

            if (hitGO)
            {
                if (hitGO.layer == g.Constant.LayerTerrain)
                {
                    return TerrainUtil.GetArtCategoryAt(g.World.Engine, PreviewPosition);
                }

                entityScript = hitGO.GetComponent<CEntityScript>();

                if (entityScript != null && entityScript.Entity != null)
                {
                    return EntityUtility.GetEntityArt(entityScript.Entity);
                }
            }

            return TerrainUtil.GetArtCategoryAt(g.World.Engine, PreviewPosition);
        }

        // ----------------------------------------------------------------------------
        public Quaternion PreviewRotation
        {
            get { return this.m_CurrentPlaceLogic.PreviewRotation; }
        }

        public bool PreviewIsValid
        {
            get
            {
                return m_CurrentPosValid;
            }
        }

        public bool IsActive
        {
            get { return this.m_PlacingEnabled; }
        }

        bool InputSink.HasCursor
        {
            get { return CGameModeManager.Instance.IsCursorForced(); }
        }

        /// <summary>
        /// Blueprint logic never hides the item. Showing (enable true) always goes through, so
        /// Disable restores visibility after any logic. Example: with a blueprint, Enable passes
        /// false and nothing changes; with other logic the visual slot and first-person rendering
        /// are turned off.
        /// </summary>
        private void UpdateItemInHandsVisible(bool enable)
        {
            _hideActiveItemDueToPlacingMode = true;

            if (m_Logic is BlueprintBusinessLogic)
            {
                _hideActiveItemDueToPlacingMode = false;
            }

            if (_hideActiveItemDueToPlacingMode || enable)
            {
                g.Player.Script.EnableVisualSlot(VisualSlot._BEGIN, enable);
                CCameraManager.Instance.FirstPersonCam.SetActiveItemRendering(VisualSlot._BEGIN, enable);
            }
        }

        /// <summary>
        /// Gaining focus turns placing back on. Every focus change, gained or lost, starts the 0.15
        /// s block reported by IsPlacingBlockedByTime.
        /// </summary>
        void InputSink.OnFocusChange(InputSinkFocusChange isfc)
        {
            if (isfc == InputSinkFocusChange.GAINED)
            {
                this.m_PlacingEnabled = true;
            }

            this.BlockPlacingForTime(0.15f);
        }

        /// <summary>
        /// The business logic gets the first chance to handle input; if it does, the controller's
        /// placing handling is skipped.
        /// </summary>
        bool InputSink.ProcessInput(FrameInput input)
        {
            if (this.GetBusinessLogic().OverrideProcessInput(input))
            {
                return true;
            }

            CControls.Instance.ActiveController.PlacingMode(input);

            return !this.m_perciseMode;
        }

        internal void OnTakeBack()
        {
            this.m_CurrentPlaceLogic.OnTakeBack();
        }

        /// <summary>
        /// Placing counts as blocking other actions only while a mouse rotation or translation
        /// gizmo mode is on.
        /// </summary>
        public bool IsBlockingAct =>
            this.m_PlacingEnabled && (m_MouseRotationModeEnabled || m_MouseTraslationOffsetModeEnabled);
    }
}
