/*
 * Runs the editor GUI singleton on the canvas. In Awake it destroys itself when g.Editor is null;
 * otherwise it creates the scenario-edit and yland-creation panels from prefabs and subscribes to
 * tool start and end, which show and hide the terraformer GUI, and to controller changes, which
 * warn when a gamepad is active. The rest forwards toolbar shortcuts to m_ToolBar and exposes
 * panels and cursor textures to other code. OnDestroy removes the subscriptions only when
 * SingletonDestroy reports success.
 */
using UnityEngine;
using ylands;
using ylands.scripts;
using Base.Assets;

namespace ylands.gui
{
    /// <summary>
    /// Main editor windowd attached to the canvas.
    /// </summary>
    public class YGUIEditor : CSingleton<YGUIEditor>
    {
        public const float DBL_CLICK_DELAY = 0.3f;

        public static bool MenuListOpen = false;
        public static YGUIEditorButton MenuListOpenByButton = null;

        public YGUIEditorToolsBar m_ToolBar;

        public YGUIEditorCatalogPanel m_CatalogPanel;
        public YGUIEditorSceneEntsPanel m_LvlEntListPanel;
        public YGUIEditorMenuBar m_MenuBar;

        public YGUIEditorFocusInfoBox m_InfoBox;
        public YGUIEditorContainerPanel m_ContainerPanel;
        public YGUIEditorLoadoutPanel m_LoadoutPanel;

        public GameObject m_PlayButton;

        /// <summary>
        /// These two are not inspector fields; Awake fills them by instantiating prefabs.
        /// </summary>
        CGUIPanelScenarioEdit m_ScenarioEditPanel;
        CGUIPanelYlandCreator m_YlandCreationPanel;
        public CGUIPanelGlobe m_GlobePanel;

        public YGUITerraformerEditor m_TerraformerEditorGUI;


        public Texture2D m_RotateCursor;
        public Texture2D m_TransCursor;
        public Texture2D m_TransYCursor;
        public Texture2D m_EditorCursor;
        public Texture2D m_EditorCursorMinus;
        public Texture2D m_EditorCursorPlus;
        public Texture2D m_EditorCursorEyedrop;

        #region buttons shortcuts
        /// <summary>
        /// Each shortcut below forwards to m_ToolBar with a fixed argument: true for the mode
        /// setters and 0 for the toggles that take one.
        /// </summary>
        public void EnableModeTranslate() {
            m_ToolBar.EnableModeTranslate(true);
        }

        public void EnableModeRotate() {
            m_ToolBar.EnableModeRotate(true);
        }

        public void EnableModeScale() {
            m_ToolBar.EnableModeScale(true);
        }

        public void EnableModeSelect() {
            m_ToolBar.EnableModeSelect(true);
        }

        public void ToggleVerticalMode() {
            m_ToolBar.ToggleVerticalMode(0);
        }

        public void ToggleSurfaceSnapping() {
            m_ToolBar.ToggleSurfaceSnapping(0);
        }

        public void ToggleObjectSnapping() {
            m_ToolBar.ToggleObjectSnapping(0);
        }

        public void ToggleWidgetCoordinateSystem() {
            m_ToolBar.CycleCoordinateSpace(0);
        }

        public void ToggleTranslationGrid() {
            m_ToolBar.ToggleTransGrid();
        }

        public void ToggleRotationGrid() {
            m_ToolBar.ToggleRotGrid();
        }

        public void ToggleScaleGrid() {
            m_ToolBar.ToggleScaleGrid();
        }
        #endregion

        #region PROPERTIES

        public YGUIEditorMenuBar MenuBar {
            get {
                return m_MenuBar;
            }
        }

        public YGUIEditorCatalogPanel CatalogPanel {
            get {
                return m_CatalogPanel;
            }
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Starting with an empty delegate lets these be invoked without a null check, even with no
        /// subscribers.
        /// </summary>
        public static System.Action<EditorCatalogEntry> OnCatalogEntrySelected = delegate { };
        public static System.Action<EditorCatalogEntry> OnCatalogEntryDeselected = delegate { };


        #endregion 

        #region Unity EVENTS

        void Awake() {
            // Returns before SingletonInit, so without an editor no panels are created and no
            // events are subscribed.
            if(g.Editor == null) {
                DestroyImmediate(gameObject);
                return;
            }

            // Panel creation and subscriptions happen only when SingletonInit returns true, which
            // matches the guarded removal in OnDestroy.
            if(base.SingletonInit(this,true,true)) {
                CreateYlandCreationPanel();
                CreateScenarioEditPanel();

                g.Editor.OnToolStart += HandleToolStart;
                g.Editor.OnToolEnd +=  HandleToolEnd;
                CControls.OnControllerTypeChanged+=HandleControlChange;
            }
        }

        void OnDestroy() {
            if(base.SingletonDestroy()) {
                // g.Editor may be null here, so the tool events are removed only when it exists;
                // the controller-change handler is removed either way.
                if(g.Editor != null) {
                    //if it was created
                    g.Editor.OnToolStart -= HandleToolStart;
                    g.Editor.OnToolEnd -= HandleToolEnd;
                }
                CControls.OnControllerTypeChanged-=HandleControlChange;
            }
        }

        //on YGUICanvas awake
        void OnStart() {
            // The gamepad warning is delayed by 1 s through Invoke by name, so renaming
            // ShowNoGamepadSupportedWarning would silently drop this call.
            if(g.GamepadActive)
                Invoke("ShowNoGamepadSupportedWarning",1f);
        }

        #endregion

        public void SetCharacterMode(bool characterMode) {
            // Character mode hides the toolbar, menu bar, catalog, entity list and play button;
            // the info box and other panels are left as they are.
            bool bEditor = !characterMode;

            m_ToolBar.gameObject.SetActive(bEditor);
            m_MenuBar.gameObject.SetActive(bEditor);
            m_CatalogPanel.gameObject.SetActive(bEditor);
            m_LvlEntListPanel.gameObject.SetActive(bEditor);

            m_PlayButton.SetActive(bEditor);
        }

        public void ShowEntityPanel(bool show) {
            m_CatalogPanel.gameObject.SetActive(show);
        }

        public void ToggleGUI(bool show) {
            gameObject.SetActive(show);
            // The console position is refreshed after the editor GUI is shown or hidden.
            YGUICanvas.Instance.RefreshConsolePos();
        }

        public YGUIEditorFocusInfoBox InfoBox {
            get {
                return m_InfoBox;
            }
        }

        void CreateScenarioEditPanel() {
            // Loads and instantiates the prefab, parents it to this object, sets a local offset of
            // -43.5 on y and resets the scale to one. SetParent keeps the world transform by
            // default, so the reset is needed to get scale one under the canvas. The panel starts
            // inactive.
            GameObject prefab=(GameObject)Instantiate(AssetManager.Instance.Load("Prefabs/GUI/Scenario Edit Panel"));
            m_ScenarioEditPanel = prefab.GetComponent<CGUIPanelScenarioEdit>();
            prefab.transform.SetParent(transform);
            prefab.transform.localPosition = new Vector3(0 , -43.5f , 0);
            prefab.transform.localScale = Vector3.one;

            prefab.SetActive(false);
        }

        void CreateYlandCreationPanel() {
            // Follows the same steps as CreateScenarioEditPanel: instantiate, parent, offset -43.5
            // on y, reset scale, and leave inactive.
            GameObject prefab=(GameObject)Instantiate(AssetManager.Instance.Load("Prefabs/GUI/Yland Creation Panel"));
            m_YlandCreationPanel = prefab.GetComponent<CGUIPanelYlandCreator>();
            prefab.transform.SetParent(transform);
            prefab.transform.localPosition = new Vector3(0 , -43.5f , 0);
            prefab.transform.localScale = Vector3.one;
            
            prefab.SetActive(false);
        }


        void ShowNoGamepadSupportedWarning() {
            g.ShowWarning(g.LangManager.GetTextValue("gui.noGamepadSupportInEditorHint"));
        }

        /// <summary>
        /// The warning is shown on every controller-type change that leaves a gamepad active, not
        /// only the first one.
        /// </summary>
        void HandleControlChange() {
            //gamepad-with-editor not yet implemented..
            if(g.GamepadActive)
                ShowNoGamepadSupportedWarning();
        }

        /// <summary>
        /// Only a TerraformingTool shows the terraformer GUI; other tools are ignored here and also
        /// in HandleToolEnd.
        /// </summary>
        void HandleToolStart(Tool tool) {
            if(tool is TerraformingTool) {
                m_TerraformerEditorGUI.Show();
            }
        }

        void HandleToolEnd(Tool tool) {
            if(tool is TerraformingTool) {
                m_TerraformerEditorGUI.Hide();
            }           
        }

        #region shortcuts for the world objects

        public float CurrLeftSideBlockedWidth {
            get {
                // The left-side width comes from the entity list panel alone.
                return m_LvlEntListPanel.GetWidthUsed();    
            }
        }


        #endregion

        public void OpenContainer(ContainerModule module) {
            // The container panel is initialised with the module before it is shown, so it opens
            // already holding that module's data.
            m_ContainerPanel.Init(module);
            g.PanelManager.ShowPanel(m_ContainerPanel);
        }


        #region PROPERTIES

        public YGUIEditorContainerPanel ContainerPanel {
            get { return m_ContainerPanel; }
        }

        public Texture2D RotateCursor {
            get {
                return m_RotateCursor;
            }
        }

        public Texture2D TransCursor {
            get {
                return m_TransCursor;
            }
        }
        public Texture2D TransYCursor {
            get {
                return m_TransYCursor;
            }
        }
        public Texture2D EditorCursor {
            get {
                return m_EditorCursor;
            }
        }
        public Texture2D EditorCursorMinus {
            get {
                return m_EditorCursorMinus;
            }
        }
        public Texture2D EditorCursorPlus {
            get {
                return m_EditorCursorPlus;
            }
        }
        public Texture2D EditorCursorEyeDrop {
            get {
                return m_EditorCursorEyedrop;
            }
        }
        public EditorCatalogEntry SelectedCatalogEntry {
            get {
                // Reads through to the catalog panel each time, so the value always reflects the
                // panel's current selection.
                return m_CatalogPanel.SelectedEntry;
            }
        }

        public YGUIEditorLoadoutPanel LoadoutPanel {
            get { return m_LoadoutPanel; }
        }


        public CGUIPanelScenarioEdit ScenarioEditPanel {
            get { return m_ScenarioEditPanel; }
        }

        public CGUIPanelYlandCreator YlandCreationPanel {
            get { return m_YlandCreationPanel; }
        }

        public CGUIPanelGlobe GlobePanel {
            get { return m_GlobePanel; }
        }


        #endregion
     }
}
