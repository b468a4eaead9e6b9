/*
 * Wires the scenario editor's menu bar, tool bar and view-layer toggles to the editor and panel
 * system. YGUIEditorMenuBar opens the file, ylands, view and settings panels and runs one
 * drop-down menu list at a time, using a click blocker and an input sink to close it.
 * YGUIEditorToolsBar waits until edit mode exists, then subscribes to editor events and mirrors
 * editor state onto its buttons and grid drop-downs. YGUIEditorViewOptions and
 * YGUIEditorViewToggleItem keep the view toggles matched to the editor's layers in both
 * directions.
 */
using ylands.scripts;
using ylands.persistence;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;


namespace ylands.gui
{
    /// <summary>
    /// Menu bar of the editor. Most handlers only prepare a panel and hand it to g.PanelManager,
    /// while the menu-list methods share the static YGUIEditor.MenuListOpen and
    /// MenuListOpenByButton state.
    /// </summary>
    public class YGUIEditorMenuBar : MonoBehaviour, InputSink
    {
        public UnityEngine.UI.Dropdown m_DropdownFile;
        public CGUIPanel m_FilePanel;
        public CGUIPanel m_SelectFilePanel;
        public CGUIPanel m_YlandOptionsPanel;
        /// <summary>
        /// Whatever is assigned here in the inspector is replaced in Start by
        /// g.EditorGUI.YlandCreationPanel.
        /// </summary>
        public CGUIPanel m_CreateYlandPanel;
        public CGUIPanel m_ViewOptionsPanel;
        public Text m_FilePanelRecentText;
        /// <summary>
        /// Both this and m_YlandButtonGO are hidden while g.IsGameEditorMode is set and shown
        /// otherwise.
        /// </summary>
        public GameObject m_PlayButtonGO;
        public GameObject m_YlandButtonGO;





        private void Start()
        {
            m_CreateYlandPanel = g.EditorGUI.YlandCreationPanel;
        }

        // Hide and show the menu depending on current mode
        public void UpdateCurrentState()
        {
            m_PlayButtonGO.SetActive(!g.IsGameEditorMode);
            m_YlandButtonGO.SetActive(!g.IsGameEditorMode);
        }

        private void OnDestroy()
        {
        }

        void OnApplicationFocus(bool hasFocus)
        {
            // Close all editor panels
            if (hasFocus)
            {
                CloseAnyOpenPanel();
            }
        }

        // Close all editor panels that might be open and all to be switched back to OFF by the game when it regains focus
        private void CloseAnyOpenPanel()
        {
            // Only one GoBackInPanelSuccession call is made, and only when the current panel is
            // one of these five; any other panel is left alone.
            if (g.PanelManager.Current == m_FilePanel
                || g.PanelManager.Current == m_SelectFilePanel
                || g.PanelManager.Current == m_YlandOptionsPanel
                || g.PanelManager.Current == m_ViewOptionsPanel
                || g.PanelManager.Current == m_CreateYlandPanel)
            {
                g.PanelManager.GoBackInPanelSuccession();
            }
        }

        /// <summary>
        /// Records the list and its button in static YGUIEditor state, which CloseCurrentMenuList
        /// reads later to undo each step.
        /// </summary>
        public void OpenMenuList(GameObject listGO, YGUIEditorButton openedByButton) {
            YGUIEditor.MenuListOpen = true;
            YGUIEditor.MenuListOpenByButton = openedByButton;
            // The opening button stays non-interactable until CloseCurrentMenuList turns it back
            // on, so it cannot open its list a second time.
            openedByButton.EditorButton.interactable = false;

            listGO.SetActive(true);

            // Each open adds one handler to the blocker and each close removes one, so opens and
            // closes must stay paired.
            YGUIClickBlocker.Instance.OnBlockerClicked += HandleClickBlockerClicked;
            YGUIClickBlocker.Instance.Show(transform, YGUIClickBlocker.EBlockerVisbility.INVISIBLE, 0.25f);

            // The sink pushed here is popped again in CloseCurrentMenuList.
            g.InputFocus.PushSink(this);
        }

        /// <summary>
        /// Does nothing unless YGUIEditor.MenuListOpen is set, so it can be called from Escape or
        /// from the blocker when no list is open.
        /// </summary>
        private void CloseCurrentMenuList() {
            if (YGUIEditor.MenuListOpen) {
                YGUIEditor.MenuListOpenByButton.EditorButton.interactable = true;
                YGUIEditor.MenuListOpenByButton.HideMenuList();

                // Unsubscribing before hiding the blocker means this instance gets no further
                // blocker clicks once the list is closed.
                YGUIClickBlocker.Instance.OnBlockerClicked -= HandleClickBlockerClicked;
                YGUIClickBlocker.Instance.Hide();

                g.InputFocus.PopSink(this);
            }
        }

        private IEnumerator HideMenuDelayed() {
            yield return YieldersUtil.WaitForSeconds(0.3f);
            YGUIEditor.MenuListOpenByButton.HideMenuList();
        }

        // - Ylands button ---
        public void OnYlandClicked() {
            g.PanelManager.ShowPanel(m_YlandOptionsPanel);
        }

        public void OnViewClicked() {
            // The toggles are refreshed before the panel appears, so it shows the layer states as
            // they are now and not as they were the last time it was open.
            m_ViewOptionsPanel.GetComponent<YGUIEditorViewOptions>().UpdateToggleStates();
            g.PanelManager.ShowPanel(m_ViewOptionsPanel);
        }

        // - File Drop Down ---
        public void OnNewClicked()
        {
            // The first callback does nothing and the other two both call EditNewGame, so either
            // of those two choices ends in a fresh empty scenario.
            g.YCanvasGUI.SaveConfirmationPanel.Init(() => {/*nop*/}, () => { EditNewGame(); }, () => { EditNewGame(); }, true);
            g.PanelManager.ShowPanel(g.YCanvasGUI.SaveConfirmationPanel);
        }

        private void EditNewGame()
        {
            // Creates an empty world scenario in the save manager and opens it in edit mode at
            // once, with true passed to Edit.
            var newScenario = ylands.persistence.YSaveManager.Instance.AddEmptyWorldScenario();
            CGameModeManager.Instance.EditMode.Edit(newScenario, true);
        }

        /// <summary>
        /// Opens a dialog to display all to be editable and selected scenarios.
        /// </summary>
        public void OnOpenClicked()
        {
            g.PanelManager.ShowPanel(m_SelectFilePanel);
        }

        /// <summary>
        /// Opens the scenario settings dialog
        /// </summary>
        public void OnSettingsClicked()
        {
            // The active tool is cancelled before the settings panel is filled from the current
            // scenario.
            g.Editor.ToolManager.CancelCurrentTool();

            g.EditorGUI.ScenarioEditPanel.Init(g.GameState.Scenario);
            g.PanelManager.ShowPanel(g.EditorGUI.ScenarioEditPanel);
        }

        public void OnOpenRecentClicked()
        {
            Guid mGuid;
            bool isGuid;
            // The cvar reports whether a last-edited entry exists and, through isGuid, which list
            // it belongs to. If Get returns false, or no entry has a matching guid, nothing
            // happens.
            if (GameEditMode.CvarLastEditedFileGUID.Get(out isGuid, out mGuid))
            {
                // When isGuid is true the guid is looked up among save games by mGuid; otherwise
                // it is looked up among scenario settings by Guid. RecentlyEditedFileName uses the
                // same split.
                if (isGuid)
                {
                    var lastEditedGame = g.Saves.AllSaveGames.Find(x => x.mGuid == mGuid);
                    if (lastEditedGame != null)
                    {
                        CGameModeManager.Instance.EditMode.Edit(lastEditedGame);
                    }
                }
                else
                {
                    var entry = g.Saves.AllScenarioSettings.Find(x => x.Guid == mGuid);
                    if (entry != null)
                    {
                        CGameModeManager.Instance.EditMode.Edit(entry, false);
                    }
                }
            }
        }

        public void OnSaveClicked()
        {
            StartCoroutine(CGameModeManager.Instance.EditMode.ManualSave());
        }

        public void OnExitToSystemClicked()
        {
            g.YCanvasGUI.SaveConfirmationPanel.Init(false);
            g.PanelManager.ShowPanel(g.YCanvasGUI.SaveConfirmationPanel);
        }

        public void OnExitToMainMenuClicked()
        {
            g.YCanvasGUI.SaveConfirmationPanel.Init(true);
            g.PanelManager.ShowPanel(g.YCanvasGUI.SaveConfirmationPanel);
        }


        // - Ylands Drop Down ---
        public void OnGenerateYlandClicked()
        {
            g.Editor.ToolManager.CancelCurrentTool();

            var scenario = g.GameState.Scenario;
            CGUIPanelYlandCreator panel = g.EditorGUI.YlandCreationPanel;
            panel.m_GlobePanel = g.EditorGUI.GlobePanel;
            // The scenario is captured when the button is clicked, so the callback works on that
            // scenario even if the current one changes while the creator panel is open.
            var ylandGeneratedAction = new Action<CGUIPanelYlandCreator>((CGUIPanelYlandCreator panelArg) =>
            {
                var settings = panelArg.GetLastGeneratedSettings(true);
                // The last generated settings are written into the scenario's save data. The
                // creator panel is then closed and the scenario is opened in edit mode again with
                // true.
                CGUIPanelScenarioEdit.AssignNewYland(settings, ylands.persistence.YSaveManager.Instance.GetScenarioSaveData(scenario));
                g.PanelManager.GoBackInPanelSuccession();
                CGameModeManager.Instance.EditMode.Edit(scenario, true);
            });
            // The third argument is null. The cancel callback only steps back out of the creator
            // panel, leaving the scenario unchanged.
            panel.Setup(scenario, ylandGeneratedAction, null, (CGUIPanelYlandCreator _) =>
            {
                g.PanelManager.GoBackInPanelSuccession();
            });
            g.PanelManager.ShowPanel(panel);
        }

        /// <summary>
        /// Looks up the last edited entry in the same way as OnOpenRecentClicked and formats its
        /// name together with its modification time.
        /// </summary>
        public string RecentlyEditedFileName
        {
            get
            {
                Guid mGuid;
                bool isGuid;
                var date = default(DateTime);
                string result = null;

                if (GameEditMode.CvarLastEditedFileGUID.Get(out isGuid, out mGuid))
                {
                    if (isGuid)
                    {
                        var lastEditedGame = g.Saves.AllSaveGames.Find(x => x.mGuid == mGuid);
                        if (lastEditedGame != null)
                        {
                            result = lastEditedGame.mName;
                            date = lastEditedGame.mModifiedDateTime;
                        }
                    }
                    else
                    {
                        var entry = g.Saves.AllScenarioSettings.Find(x => x.Guid == mGuid);
                        if (entry != null)
                        {
                            result = entry.Name;
                            date = entry.mModifiedDateTime;
                        }
                    }
                }

                if (result != null)
                {
                    // The result is the name followed by the time in parentheses, formatted as
                    // hours:minutes, then day, short month and year.
                    return string.Format("{0} ({1})", result, date.ToString("HH:mm, d. MMM yyyy"));
                }
                else
                {
                    // An empty string is returned when no entry is recorded or the guid matches
                    // nothing, so callers can append it without a null check.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Toggles the layer by its numeric id and then hides the view panel, so each pick closes
        /// the panel.
        /// </summary>
        public void OnViewToggle(int layerId) {
            g.Editor.View.ToggleView(layerId);
            g.PanelManager.HidePanel(m_ViewOptionsPanel);
        }

        public void OnRemoveYlandClicked()
        {
            // The yland is removed only when the action is confirmed; the other callback does
            // nothing.
            YGUICanvas.Instance.ConfirmationPanel.Init(LanguageManager.Instance.GetTextValue("scenarioEditListPanel.removeYlandConfirmation"),
                () => CGameModeManager.Instance.EditMode.RemoveYland(),
                () => { });
            g.PanelManager.ShowPanel(YGUICanvas.Instance.ConfirmationPanel);
        }

        public void OnConfigureClicked()
        {
            g.Editor.ToolManager.CancelCurrentTool();
            g.PanelManager.ShowPanel(YGUIIngameMenu.Instance.ConfigPanels.ConfigPanelTop);
        }

        public void OnFilePanelClicked()
        {
            g.PanelManager.ShowPanel(m_FilePanel);
            var fileNameText = RecentlyEditedFileName;
            // The localized prefix and the file name are joined by a space. When
            // RecentlyEditedFileName is empty, the text is just the prefix followed by that space.
            m_FilePanelRecentText.text = ylands.g.LangManager.GetTextValue("editor.fileDropDown.openRecentButton") + " " + fileNameText;
        }

        private void HandleClickBlockerClicked()
        {
            CloseCurrentMenuList();
        }

        // Input events
        bool InputSink.ProcessInput(FrameInput input)
        {
            // Escape is read straight from UnityEngine.Input, not from the FrameInput argument.
            // While this sink is pushed, Escape closes the open menu list.
            if (Input.GetKeyDown(KeyCode.Escape)) {
                CloseCurrentMenuList();
            }

            // The method returns false whether or not Escape was pressed.
            return false;
        }

        bool InputSink.HasCursor {
            get {
                return true;
            }
        }

        void InputSink.OnFocusChange(InputSinkFocusChange change)
        {
        }

    }


    // Editor Tools --------------------------------------------------
    public class YGUIEditorToolsBar : MonoBehaviour
    {
        /// <summary>
        /// Selection-widget mode buttons. SynchronizeButtonStates toggles exactly one of these
        /// four, chosen by the editor's current SelectionWidget.
        /// </summary>
        public YGUIEditorButton m_ButtonModeSelect;
        public YGUIEditorButton m_ButtonModeTranslate;
        public YGUIEditorButton m_ButtonModeRotate;
        public YGUIEditorButton m_ButtonModeScale;

        public YGUIEditorButton m_ButtonVerticalMode;
        public YGUIEditorButton m_ButtonCoordinateSpace;
        public YGUIEditorButton m_ButtonSnapping;
        public YGUIEditorButton m_ButtonObjectSnapping;

        public YGUIEditorButton m_ButtonTranslGrid;
        public YGUIEditorButton m_ButtonRotGrid;
        public YGUIEditorButton m_ButtonScaleGrid;

        public YGUIEditorButton m_ButtonUndo;
        public YGUIEditorButton m_ButtonRedo;
        public YGUIEditorButton m_ButtonTerraform;
        public YGUIEditorButton m_ButtonEyeDropped;
        public YGUIEditorButton m_ButtonLinker;

        public Dropdown m_DropdownTransGrid;
        public Dropdown m_DropdownRotGrid;
        public Dropdown m_DropdownScaleGrid;

        public YGUIEditorButton m_ButtonCameraCollision;


        /// <summary>
        /// Labels shown in the translation grid drop-down. The grid size actually applied is taken
        /// from m_DropTransGridRealValues at the same index.
        /// </summary>
        private float[] m_DropTransGridValues = new float[] { 1f, 2f, 3f, 4f, 5f, 10f };
        /// <summary>
        /// Each entry is 0.375 times the label at the same index; choosing label 10 at index 5, for
        /// example, sets a size of 3.75. Both arrays must keep the same length and order.
        /// </summary>
        private float[] m_DropTransGridRealValues = new float[] { 0.375f, 0.75f, 1.125f, 1.5f, 1.875f, 3.75f };


        /// <summary>
        /// Rotation and scale options are used both as labels and as the applied values, with
        /// drop-down index i mapping to element i.
        /// </summary>
        private float[] m_DropRotGridValues = new float[] { 5f, 15f, 45f, 90f };
        private float[] m_DropScaleGridValues = new float[] { 0.1f, 1f, 10f };


        private void Awake()
        {
            StartCoroutine(AwakeCor());
        }

        /// <summary>
        /// Polls once per frame until CGameModeManager.Instance and its EditMode exist. Only after
        /// that are the editor events subscribed and the buttons and drop-downs set up.
        /// </summary>
        private IEnumerator AwakeCor()
        {
            while(CGameModeManager.Instance == null || CGameModeManager.Instance.EditMode == null)
            {
                yield return YieldersUtil.EndOfFrame;
            }

            // These five subscriptions are undone in OnDestroy.
            CGameModeManager.Instance.EditMode.Editor.OnToolStart += HandleEditorToolActionStart;
            CGameModeManager.Instance.EditMode.Editor.OnToolEnd += HandleEditorToolActionEnd;

            CGameModeManager.Instance.EditMode.Editor.OnHistoryListChanged += RefreshUndoRedoButtons;
            CGameModeManager.Instance.EditMode.Editor.OnRedoOrUndoUsed += RefreshUndoRedoButtons;
            CGameModeManager.Instance.EditMode.Editor.OnForcedGridBuildingModeChanged += OnForcedGridBuildingModeChanged;

            // Buttons are first synchronized from the editor's current state, because no events
            // arrive for settings that were already in place.
            SynchronizeButtonStates();

            FillInDropDownValues();
            RefreshUndoRedoButtons();
        }

        private void OnDestroy()
        {
            // If the object is destroyed while AwakeCor is still waiting, nothing has been
            // subscribed. The check also avoids touching an edit mode that no longer exists.
            if (CGameModeManager.Instance != null && CGameModeManager.Instance.EditMode != null)
            {
                CGameModeManager.Instance.EditMode.Editor.OnToolStart -= HandleEditorToolActionStart;
                CGameModeManager.Instance.EditMode.Editor.OnToolEnd -= HandleEditorToolActionEnd;

                CGameModeManager.Instance.EditMode.Editor.OnHistoryListChanged -= RefreshUndoRedoButtons;
                CGameModeManager.Instance.EditMode.Editor.OnRedoOrUndoUsed -= RefreshUndoRedoButtons;
                CGameModeManager.Instance.EditMode.Editor.OnForcedGridBuildingModeChanged -= OnForcedGridBuildingModeChanged;
            }
        }

        private void OnForcedGridBuildingModeChanged(bool enabled)
        {
            SynchronizeButtonStates();
        }

        /// <summary>
        /// Pushes editor state onto the buttons and runs again whenever forced grid building is
        /// switched on or off.
        /// </summary>
        private void SynchronizeButtonStates()
        {
            // Selection widget
            switch(g.Editor.SelectionWidget)
            {
                case SelectionPivotWidget.None: m_ButtonModeSelect.ToggleButton(true); break;
                case SelectionPivotWidget.Translation: m_ButtonModeTranslate.ToggleButton(true); break;
                case SelectionPivotWidget.Rotation: m_ButtonModeRotate.ToggleButton(true); break;
                case SelectionPivotWidget.Scale: m_ButtonModeScale.ToggleButton(true); break;
            }

            // State index mapping: SurfaceLevel gives 0, any other vertical mode gives 1; World
            // space gives 0, any other system gives 1; snapping gives 1 when enabled.
            m_ButtonVerticalMode.SetState(g.Editor.CurrentVerticalMode == VerticalMode.SurfaceLevel ? 0 : 1);
            m_ButtonCoordinateSpace.SetState(g.Editor.SelectionWidgetCoordinateSystem == CoordinateSystem.World ? 0 : 1);
            m_ButtonSnapping.SetState(g.Editor.SurfaceSnappingEnabled ? 1 : 0);
            m_ButtonObjectSnapping.SetState(g.Editor.ObjectSnappingEnabled ? 1 : 0);

            m_ButtonTranslGrid.ToggleButton(g.Editor.TranslationGrid.Enabled);
            m_ButtonRotGrid.ToggleButton(g.Editor.RotationGrid.Enabled);
            m_ButtonScaleGrid.ToggleButton(g.Editor.ScaleGrid.Enabled);
            // Camera collision is mapped the other way round from snapping: enabled gives state 0
            // and disabled gives state 1.
            m_ButtonCameraCollision.SetState(g.Editor.CameraCollisionEnabled ? 0 : 1);


            // While grid building is forced, the coordinate-space, vertical-mode, translation-grid
            // and rotation-grid buttons are locked. The scale grid button stays usable.
            var gridIsForced = g.Editor.IsGridBuildingForced;
            m_ButtonCoordinateSpace.IsInteractable = !gridIsForced;
            m_ButtonVerticalMode.IsInteractable = !gridIsForced;
            m_ButtonTranslGrid.IsInteractable = !gridIsForced;
            m_ButtonRotGrid.IsInteractable = !gridIsForced;
        }

        private void FillInDropDownValues()
        {
            FillInDropDown(m_DropdownTransGrid, m_DropTransGridValues);
            FillInDropDown(m_DropdownRotGrid, m_DropRotGridValues);
            FillInDropDown(m_DropdownScaleGrid, m_DropScaleGridValues);
        }

        /// <summary>
        /// Rebuilds the options from scratch, one per value in array order. The grid change
        /// handlers rely on that order, because they index the arrays with the drop-down's value.
        /// </summary>
        private void FillInDropDown(Dropdown dd, float[] values)
        {
            dd.options.Clear();
            for (int i = 0; i < values.Length; ++i)
            {
                dd.options.Add(new Dropdown.OptionData());
                // Labels come from float.ToString(), which uses the current culture, so 0.1 may be
                // shown with a comma as the decimal separator.
                dd.options[i].text = values[i].ToString();
            }
        }

        /// <summary>
        /// Runs after each undo or redo and on the editor's history events, so the buttons follow
        /// CanUndo and CanRedo.
        /// </summary>
        public void RefreshUndoRedoButtons()
        {
            m_ButtonUndo.IsInteractable = g.Editor.CanUndo();
            m_ButtonRedo.IsInteractable = g.Editor.CanRedo();
        }

        // - Editor Controls ---------------------------------------
        public void OnToggleTimeFreeze(int buttonState = 0)
        {
            // disabled at the moment
        }

        public void OnEnterGame(int buttonState = 0)
        {
            CGameModeManager.PlayGame();    // little hack: let's force it
        }

        public void OnToggleCharMode(int buttonState = 0)
        {
            CGameModeManager.Instance.EditMode.ToogleMode();
        }

        public void OnUndo(int buttonState = 0)
        {
            g.Editor.Undo();
            RefreshUndoRedoButtons();
        }

        public void OnRedo(int buttonState = 0)
        {
            g.Editor.Redo();
            RefreshUndoRedoButtons();
        }

        public void OnGameSave(int buttonState = 0)
        {
            StartCoroutine(CGameModeManager.Instance.EditMode.ManualSave());
        }


        /// <summary>
        /// Reads through the CGameModeManager singleton on each access. It is only usable once edit
        /// mode exists.
        /// </summary>
        private GenesysEditor Editor
        {
            get
            {
                return CGameModeManager.Instance.EditMode.Editor;
            }
        }

        /// <summary>
        /// The button's state index is cast directly to CoordinateSystem, so the order of the
        /// button's states must match the enum's values.
        /// </summary>
        public void CycleCoordinateSpace(int buttonState = 0)
        {
            Editor.SelectionWidgetCoordinateSystem = (CoordinateSystem)buttonState;
        }

        public void ToggleVerticalMode(int buttonState = 0)
        {
            Editor.ToggleVerticalMode();
        }

        public void ToggleSurfaceSnapping(int buttonState = 0)
        {
            Editor.ToggleSurfaceSnapping();
        }

        public void ToggleObjectSnapping(int buttonState = 0)
        {
            Editor.ToggleObjectSnapping();
        }

        /// <summary>
        /// The parameterless overload passes true, so the editor mode and the toolbar button are
        /// both updated. Passing false changes only the editor's SelectionWidget. The other three
        /// mode methods follow the same pattern.
        /// </summary>
        public void EnableModeTranslate()
        {
            EnableModeTranslate(true);
        }
        public void EnableModeTranslate(bool toggleButton = false)
        {
            CGameModeManager.Instance.EditMode.Editor.SelectionWidget = SelectionPivotWidget.Translation;
            if (toggleButton)
            {
                m_ButtonModeTranslate.ToggleButton(true);
            }
        }

        public void EnableModeRotate()
        {
            EnableModeRotate(true);
        }

        public void EnableModeRotate(bool toggleButton = false)
        {
            CGameModeManager.Instance.EditMode.Editor.SelectionWidget = SelectionPivotWidget.Rotation;
            if(toggleButton)
            {
                m_ButtonModeRotate.ToggleButton(true);
            }
        }

        public void EnableModeScale()
        {
            EnableModeScale(true);
        }
        public void EnableModeScale(bool toggleButton = false)
        {
            CGameModeManager.Instance.EditMode.Editor.SelectionWidget = SelectionPivotWidget.Scale;
            if (toggleButton)
            {
                m_ButtonModeScale.ToggleButton(true);
            }
        }

        public void EnableModeSelect()
        {
            EnableModeSelect(true);
        }
        public void EnableModeSelect(bool toggleButton = false)
        {
            CGameModeManager.Instance.EditMode.Editor.SelectionWidget = SelectionPivotWidget.None;
            if (toggleButton)
            {
                m_ButtonModeSelect.ToggleButton(true);
            }
        }

        public void ToggleTransGrid()
        {
            Editor.ToggleTranslationGrid();
        }

        public void ToggleRotGrid()
        {
            Editor.ToggleRotationGrid();
        }

        public void ToggleScaleGrid()
        {
            Editor.ToggleScaleGrid();
        }

        public void OnTransGridChanged()
        {
            // Reads the drop-down index into the real-value array. Picking any size also turns the
            // grid on and brings the button into line without toggling it twice.
            CGameModeManager.Instance.EditMode.Editor.TranslationGrid.Size = m_DropTransGridRealValues[m_DropdownTransGrid.value];
            Editor.TranslationGrid.Enabled = true;
            if(!m_ButtonTranslGrid.IsToggled)
            {
                m_ButtonTranslGrid.ToggleButton(true);
            }
        }

        public void OnRotGridChanged()
        {
            // The angle is the drop-down value itself, such as 45 for index 2, and choosing an
            // angle also enables the rotation grid.
            CGameModeManager.Instance.EditMode.Editor.RotationGrid.Angle = m_DropRotGridValues[m_DropdownRotGrid.value];
            Editor.RotationGrid.Enabled = true;
            if (!m_ButtonRotGrid.IsToggled)
            {
                m_ButtonRotGrid.ToggleButton(true);
            }
        }

        public void OnScaleGridChanged()
        {
            // Scale index 0 sets a size of 0.1, index 1 sets 1 and index 2 sets 10, and the scale
            // grid is then enabled.
            CGameModeManager.Instance.EditMode.Editor.ScaleGrid.Size = m_DropScaleGridValues[m_DropdownScaleGrid.value];
            Editor.ScaleGrid.Enabled = true;
            if (!m_ButtonScaleGrid.IsToggled)
            {
                m_ButtonScaleGrid.ToggleButton(true);
            }
        }

        public void ShowEditorOnlineHelp(int buttonState = 0)
        {
            Application.OpenURL("https://editor-help.example/community/topic/142-how-to-the-extended-editor/");
        }

        public void ToggleCamerCollision(int buttonState = 0)
        {
            Editor.ToggleCameraCollision();
        }

        public void ToggleTerraformer(int buttonState = 0)
        {
            Editor.StartTerraforming();
        }

        public void ToggleEyeDropper(int buttonState = 0)
        {
            Editor.StartEyeDropTool();
        }

        public void ToggleEnergyLinker(int buttonState = 0)
        {
            g.Editor.StartEnergyLinkerTool();
        }

        private void HandleEditorToolActionStart(scripts.Tool tool)
        {

        }

        /// <summary>
        /// When any editor tool ends, the terraform, eye-dropper and linker buttons are all
        /// untoggled, since each of them starts a tool through Start* methods.
        /// </summary>
        private void HandleEditorToolActionEnd(scripts.Tool tool)
        {
            m_ButtonTerraform.ToggleButton(false);
            m_ButtonEyeDropped.ToggleButton(false);
            m_ButtonLinker.ToggleButton(false);
        }
    }


    // Editor View -------------------------------------------
    public class YGUIEditorViewOptions : MonoBehaviour
    {
        /// <summary>
        /// The position of an item in this array is used as its layer index.
        /// </summary>
        public YGUIEditorViewToggleItem[] _ToggleItems;

        public void UpdateToggleStates()
        {
            for (int i = 0; i < _ToggleItems.Length; ++i)
            {
                // The loop index serves both as the View indexer and as the Layer cast, so items
                // must be ordered by layer value; each item's own m_Layer is not read here.
                _ToggleItems[i].SetActive(g.Editor.View[i]);
                _ToggleItems[i].SetHotKeyText(g.Editor.View.GetToggleHotKey((GenesysView.Layer)i));
            }
        }
    }

    /// <summary>
    /// A single view-layer toggle, linked to the editor layer given by m_Layer.
    /// </summary>
    public class YGUIEditorViewToggleItem : MonoBehaviour
    {
        public GenesysView.Layer m_Layer;
        public Toggle m_Toggle;
        public Text m_HotKeyText;

        internal void SetHotKeyText(string text)
        {
            m_HotKeyText.text = text;
        }

        internal void SetActive(bool active)
        {
            m_Toggle.isOn = active;
        }

        public void OnToggleClicked()
        {
            // The layer is toggled only when its state differs from the toggle. If SetActive has
            // already matched the toggle to the layer, nothing is flipped back.
            if (g.Editor.View[(int)m_Layer] != m_Toggle.isOn)
            {
                g.Editor.View.ToggleView(m_Layer);
            }
        }
    }
}
