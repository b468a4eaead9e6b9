/*
 * Lists the scenario's game-logic objects as clickable rows in the scenario editor and keeps the
 * row highlight in step with the editor's selection in both directions. Once the game is ready in
 * scenario editor mode, it subscribes to changes of the game-logic list and of the editor
 * selection, then builds the list. Those events and the search field rebuild the list from scratch
 * by destroying and instantiating rows. A row click selects its object in the editor, and a
 * selection made in the editor highlights the matching row.
 */
using System;
using System.Collections.Generic;
using ylands.scripts;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIEditorSceneEntsPanel : CSingleton<YGUIEditorSceneEntsPanel>
    {
        #region InspectorFields

        public Transform m_ListContentTr;
        public GameObject m_ListEntryPrefab;
        public Button m_ButtonMaximizePanel;
        public InputField m_InputField;

        #endregion


        #region EditorFields

        /// <summary>
        /// Set by a row click that pushes its selection to the editor, so HandleObjectSelected
        /// skips the selection change that follows once and doesn't echo it back into the list.
        /// </summary>
        private bool m_IgnoreNextObjectSelection;
        private List<GameObject> m_ListEntriesGOs = new List<GameObject>();
        private EditGameLogicObject m_SelectedEntry;
        private YGUIEditorLvlEntsListEntry m_SelectedGUIEntry;

        #endregion


        #region LifeCycle

        private void Awake()
        {
            SingletonInit(this, persistent: true, failOnDupes: true);
            g.OnGameReady += HandleGameReady;
        }

        private void Start()
        {
            MaximizePanel();
        }

        /// <summary>
        /// Unsubscribes only in scenario editor mode, the only mode in which HandleGameReady
        /// subscribes the list and selection handlers.
        /// </summary>
        private void OnDestroy()
        {
            SingletonDestroy();
            if (g.IsScenarioEditorMode)
            {
                g.OnGameReady -= HandleGameReady;
                g.GameState.EditScenarioScripts.OnGameLogicListChanged -= HandleListChanged;

                if (CGameModeManager.Instance != null)
                {
                    CGameModeManager.Instance.EditMode.Editor.OnSelectionChanged -= HandleObjectSelected;
                }
            }
        }

        /// <summary>
        /// Hiding the panel makes GetWidthUsed return 0; both hint displays are refreshed after the
        /// change.
        /// </summary>
        private void MinimizePanel()
        {
            // enable maximize panel button
            m_ButtonMaximizePanel.gameObject.SetActive(true);
            // hide panel
            gameObject.SetActive(false);
            YGUICanvas.Instance.PlacerBaseHint.Refresh();
            CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
        }

        private void MaximizePanel()
        {
            // disable maximize panel button
            m_ButtonMaximizePanel.gameObject.SetActive(false);
            // show panel
            gameObject.SetActive(true);
            YGUICanvas.Instance.PlacerBaseHint.Refresh();
            CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
        }
		#endregion

        #region Events

        private void HandleGameReady()
        {
            if (!g.IsScenarioEditorMode)
                return;

            g.GameState.EditScenarioScripts.OnGameLogicListChanged += HandleListChanged;
            CGameModeManager.Instance.EditMode.Editor.OnSelectionChanged += HandleObjectSelected;
            PopulateList();
        }

        private void HandleListChanged(EditGameLogicObject[] updatedList)
        {
            PopulateList();
        }

        private void HandleObjectSelected(IEditorObject obj, List<IEditorObject> objList)
        {
            if (m_IgnoreNextObjectSelection)
            {
                m_IgnoreNextObjectSelection = false;
                return;
            }
            if (obj is EditGameLogicObject ent)
            {
                SelectGLInList(ent);
            }
        }

        #endregion

        #region UI
        /// <summary>
        /// Rebuilds every row. An object is listed if its uppercased name contains the uppercased
        /// search text, or if the search is empty; in game editor mode no rows are made. New rows
        /// start unhighlighted, and the previous highlight is not reapplied here.
        /// </summary>
        private void PopulateList()
        {
            ClearList();

            var isEmptyFilter = string.IsNullOrEmpty(m_InputField.text);
            string filterText = isEmptyFilter ? string.Empty : m_InputField.text.ToUpper();

            if (!g.IsGameEditorMode)
            {
                foreach (EditGameLogicObject glo in g.GameState.EditScenarioScripts.GameLogicObjects)
                {
                    if (isEmptyFilter || (glo.name.ToUpper().Contains(filterText)))
                    {
                        CreateListEntry(glo);
                    }
                }
            }
        }

        private void ClearList()
        {
            foreach (GameObject go in m_ListEntriesGOs)
            {
                // Unity defers Destroy to the end of the frame, so the old rows still exist while
                // new ones are created.
                Destroy(go);
            }
            m_ListEntriesGOs.Clear();
        }

        /// <summary>
        /// Called from a row click: highlights that row, stores the object and selects it in the
        /// editor.
        /// </summary>
        public void OnEntrySelected(EditGameLogicObject entry, YGUIEditorLvlEntsListEntry guiEntry)
        {           
            HighlightEntry(guiEntry);
            m_SelectedEntry = entry;
            m_IgnoreNextObjectSelection = true;
            CGameModeManager.Instance.EditMode.Editor.SetSelection(entry, false);
        }

        private void HighlightEntry(YGUIEditorLvlEntsListEntry guiEntry)
        {
            if (SelectedGUIEntry != null)
                SelectedGUIEntry.Unhighlight();
            if (guiEntry != null)
                guiEntry.Highlight();
            SelectedGUIEntry = guiEntry;
        }

        /// <summary>
        /// Removes the highlight but leaves SelectedGUIEntry and SelectedEntry set.
        /// </summary>
        public void DeselectSelectedEntry() {
            if (SelectedGUIEntry != null)
                SelectedGUIEntry.Unhighlight();
        }

        /// <summary>
        /// Each row bound to glo is highlighted in turn, so with duplicates the last one becomes
        /// SelectedGUIEntry. If no row matches, the current highlight stays.
        /// </summary>
        private void SelectGLInList(EditGameLogicObject glo)
        {
            foreach (GameObject go in m_ListEntriesGOs)
            {
                YGUIEditorLvlEntsListEntry entry = go.GetComponent<YGUIEditorLvlEntsListEntry>();
                if (entry != null && entry.Entry == glo)
                {
                    HighlightEntry(entry);
                }
            }
        }

        private void CreateListEntry(EditGameLogicObject obj)
        {
            // The prefab must carry YGUIEditorLvlEntsListEntry, whose Init binds the object and
            // shows its name.
            GameObject go = GameObject.Instantiate(m_ListEntryPrefab);
            go.transform.SetParent(m_ListContentTr);

            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            m_ListEntriesGOs.Add(go);

            YGUIEditorLvlEntsListEntry entry = go.GetComponent<YGUIEditorLvlEntsListEntry>();
            entry.Init(obj);
        }
        #endregion

        #region Others
        public void OnSearchFieldChanged()
        {
            PopulateList();
        }

        public void OnMaximize()
        {
            MaximizePanel();
        }

        public void OnMinimize()
        {
            MinimizePanel();
        }

        /// <summary>
        /// Returns 250 while the panel is active in the hierarchy and 0 when it is minimized or
        /// otherwise inactive.
        /// </summary>
        public float GetWidthUsed()
        {
            return gameObject.activeInHierarchy ? 250 : 0;
        }
        public EditGameLogicObject SelectedEntry {
            get {
                return m_SelectedEntry;
            }
        }

        public YGUIEditorLvlEntsListEntry SelectedGUIEntry {
            get {
                return m_SelectedGUIEntry;
            }
            set {
                m_SelectedGUIEntry = value;
            }
        }
        #endregion
    }
}
