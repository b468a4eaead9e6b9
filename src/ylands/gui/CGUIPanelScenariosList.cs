/*
 * Builds the scenario picker: three fixed buttons for builtin scenarios and a scrolling grid of
 * custom scenarios, 16 slots per page. Opening or refreshing asks YSaveManager for all scenario
 * settings. It drops invalid entries and splits the rest into builtins, ZENTAVIO-authored ones,
 * ones with saved games and the remainder. Each group is sorted by name and concatenated. The
 * scrollbar value picks which row the page starts at, and every scrollbar change destroys and
 * recreates the grid buttons, padding unused slots with empty placeholders. A console variable
 * decides whether the ZENTAVIO-authored group is listed, and toggling it reopens the panel to
 * rebuild everything.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ylands;
using static ylands.gui.g;
using ylands.persistence;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ylands.gui
{
    public class CGUIPanelScenariosList : CGUIPanel, InputSink
    {
        /// <summary>
        /// Kept as a float so the scrollbar size division below is not integer division.
        /// </summary>
        private const float MAX_CUSTOM_SCENARIOS_PER_PAGE = 16.0f;
        /// <summary>
        /// Author nickname that marks scenarios belonging to the separately toggled
        /// builtin-removable group.
        /// </summary>
        private string BIAccountAuthorName = "[actor.builtinScenarios.authorTeamYlands]";

        public GameObject m_CustomScenarioButtonPrefab;
        public GameObject m_CustomScenarioButtonEmptyPrefab;

        public Transform m_CustomScenariosButtonsParent;
        public GameObject m_ButtonShowBIScenarios;
        public GameObject m_ButtonHideBIScenarios;

        /// <summary>
        /// Exactly three slots; RefreshBuiltinScenarioButtons fills them from the first three
        /// builtin scenarios.
        /// </summary>
        public YGUIScenarioPreviewButton[] m_BuiltinScenariosButtons = new YGUIScenarioPreviewButton[3];

        public Text m_WarningLabel;
        public Scrollbar m_Scrollbar;

        List<YGUIScenarioPreviewButton> m_CustomScenariosButtons = new List<YGUIScenarioPreviewButton>();
        List<GameObject> m_CustomEmptyScenariosButtons = new List<GameObject>();
        private YGUIScenarioPreviewButton m_CurrentlySelectedButton;
        List<ScenarioSettings> m_BuiltinList = new List<ScenarioSettings>();
        List<ScenarioSettings> m_BIRemovableList = new List<ScenarioSettings>();
        List<ScenarioSettings> m_FavoritesList = new List<ScenarioSettings>();
        List<ScenarioSettings> m_RestWGamesList = new List<ScenarioSettings>();
        List<ScenarioSettings> m_RestWOGamesList = new List<ScenarioSettings>();
        private CStarterScene m_SceneManager;

        protected override bool FirstTimeInit()
        {
            if (!base.FirstTimeInit())
                return false;
            // Value 1 is the top of the list, which gives a start index of zero in
            // RefreshCustomScenarioButtons.
            m_Scrollbar.value = 1.0f;
            return true;
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);

            if (open)
            {
                m_WarningLabel.enabled = false;
                FirstTimeInit();
                // Clears any scenario or yland chosen during an earlier visit before the lists are
                // rebuilt.
                SceneManager.m_PanelScenarioGamesList.ActiveScenario = null;
                SceneManager.YlandToModify = null;
                InitScenarios();
                RefreshBuiltinScenarioButtons();
                RefreshCustomScenarioButtons();
                RefreshBIScenariosButtons();
            }
        }

        private void InitScenarios()
        {
            YSaveManager saveManager = YSaveManager.Instance;
            saveManager.InitSaves();
            SeparateScenarios(saveManager.AllScenarioSettings, out m_BuiltinList, out m_BIRemovableList,
                out m_FavoritesList, out m_RestWGamesList, out m_RestWOGamesList);
        }

        private void RefreshBIScenariosButtons()
        {
            // When the variable is on, only the hide button is shown, and when it is off, only the
            // show button.
            bool value = CvarShowZENTAVIOScenarios.Value;
            m_ButtonShowBIScenarios.SetActive(!value);
            m_ButtonHideBIScenarios.SetActive(value);
        }

        public override void RefreshPanel()
        {
            InitScenarios();
            RefreshBuiltinScenarioButtons();
            RefreshCustomScenarioButtons();
        }

        private void RefreshBuiltinScenarioButtons()
        {
            // Requires at least three builtin scenarios; with fewer, indexing m_BuiltinList
            // throws.
            for (var i = 0; i < 3; i++)
            {
                m_BuiltinScenariosButtons[i].Init(m_BuiltinList[i]);
            }
        }

        private void RefreshCustomScenarioButtons()
        {
            // Read before the buttons are destroyed, so the rebuilt page keeps the current scroll
            // position.
            float scrollbarValue = m_Scrollbar.value;
            RemoveCustomScenariosButtons();
            RemoveEmptyCustomScenarioButtons();

            m_BIRemovableList = SortAlphabetically(m_BIRemovableList);
            m_FavoritesList = SortAlphabetically(m_FavoritesList);
            m_RestWGamesList = SortAlphabetically(m_RestWGamesList);
            m_RestWOGamesList = SortAlphabetically(m_RestWOGamesList);

            float numOfElements = m_FavoritesList.Count + m_BIRemovableList.Count + m_RestWGamesList.Count +
                                  m_RestWOGamesList.Count;

            // Display order is the ZENTAVIO group, then favorites, then scenarios with games, then
            // those without, each group already sorted by name.
            List<ScenarioSettings> newList = m_BIRemovableList.Concat(m_FavoritesList).Concat(m_RestWGamesList)
                .Concat(m_RestWOGamesList)
                .ToList();

            int startIdx = 0;
            if (newList.Count > MAX_CUSTOM_SCENARIOS_PER_PAGE)
            {
                // The page moves in steps of whole rows of four. With 30 scenarios and the
                // scrollbar at 0, (30 - 13) / 4 = 4.25 truncates to 4 rows. That gives startIdx
                // 16, so items 16 to 29 fill 14 slots and 2 empty ones follow.
                int enableRows = newList.Count - 13;
                startIdx = (int)((enableRows - enableRows * scrollbarValue) / 4f);
                startIdx *= 4;
                m_Scrollbar.gameObject.SetActive(true);
                // The handle size is the visible share of the list, e.g. 16 / 30 ≈ 0.53.
                m_Scrollbar.size = MAX_CUSTOM_SCENARIOS_PER_PAGE / newList.Count;
            }
            else
            {
                m_Scrollbar.gameObject.SetActive(false);
            }

            CreateCustomScenariosButtonsFromList(newList, startIdx);

            m_SliderHandleImg.enabled = numOfElements > MAX_CUSTOM_SCENARIOS_PER_PAGE;
            CreateEmptyCustomsScenariosButtons();
        }

        private void CreateCustomScenariosButtonsFromList(List<ScenarioSettings> list, int startIdx = 0)
        {
            // Stops at the end of the list or once 16 buttons exist, whichever comes first.
            for (var i = startIdx;
                i < list.Count && m_CustomScenariosButtons.Count < MAX_CUSTOM_SCENARIOS_PER_PAGE;
                i++)
                CreateCustomScenarioButton(list[i]);
        }

        protected override void OnPlayerMovedScrollbar()
        {
            EventSystem.current.SetSelectedGameObject(m_Scrollbar.gameObject);
        }

        private void CreateEmptyCustomsScenariosButtons()
        {
            // Pads the grid up to 16 slots, so the layout keeps a constant size when fewer
            // scenarios remain.
            for (var i = m_CustomScenariosButtons.Count; i < MAX_CUSTOM_SCENARIOS_PER_PAGE; i++)
                CreateEmptyCustomsScenarioButton();
        }

        private void RemoveCustomScenariosButtons()
        {
            // Unity's Destroy takes effect at the end of the frame, but the list is cleared at
            // once so the count used for paging starts from zero.
            foreach (var c in m_CustomScenariosButtons)
                Destroy(c.gameObject);

            m_CustomScenariosButtons.Clear();
        }

        private void CreateEmptyCustomsScenarioButton()
        {
            GameObject panel = Instantiate(m_CustomScenarioButtonEmptyPrefab);
            m_CustomEmptyScenariosButtons.Add(panel);
            panel.transform.SetParent(m_CustomScenariosButtonsParent);
            panel.SetActive(true);
            panel.transform.localScale = Vector3.one;
            panel.transform.localPosition = Vector3.zero;
        }

        private void RemoveEmptyCustomScenarioButtons()
        {
            foreach (var c in m_CustomEmptyScenariosButtons)
            {
                Destroy(c);
            }

            m_CustomEmptyScenariosButtons.Clear();
        }

        private void CreateCustomScenarioButton(ScenarioSettings scenario)
        {
            GameObject panel = Instantiate(m_CustomScenarioButtonPrefab);
            YGUIScenarioPreviewButton trackID = panel.GetComponent<YGUIScenarioPreviewButton>();
            m_CustomScenariosButtons.Add(trackID);
            panel.transform.SetParent(m_CustomScenariosButtonsParent);
            panel.SetActive(true);
            panel.transform.localScale = Vector3.one;
            panel.transform.localPosition = Vector3.zero;
            trackID.Init(scenario);
        }

        /// <summary>
        /// Remembers the hovered or selected entry for ShowAdvOptionsForSelected and switches the
        /// panel's press listener on or off with it.
        /// </summary>
        public void OnEntrySelectedOrMouseOver(YGUIScenarioPreviewButton instigator, bool enable)
        {
            m_CurrentlySelectedButton = instigator;
            gameObject.GetComponent<YGUIButtonPressListener>().IsActive = enable;

            if (s_ActivePanel != null) s_ActivePanel.RefreshButtonHints();
        }

        public void ShowAdvOptionsForSelected()
        {
            if (m_CurrentlySelectedButton != null) m_CurrentlySelectedButton.ShowAdvOptions();
        }

        bool InputSink.HasCursor => true;

        public bool ProcessInput(FrameInput input)
        {
            // Returning false leaves every input unconsumed, so it passes on to other sinks.
            return false;
        }

        public void ShowWarning(string text)
        {
            m_WarningLabel.enabled = true;
            m_WarningLabel.text = text;
            // The first call snaps the label to fully opaque at once, and the second fades it out
            // over 4 seconds of unscaled time.
            m_WarningLabel.CrossFadeAlpha(1, 0, ignoreTimeScale: true);
            m_WarningLabel.CrossFadeAlpha(0, 4, ignoreTimeScale: true);
        }

        public void OnFocusChange(InputSinkFocusChange change)
        {
        }

        List<ScenarioSettings> SortAlphabetically(List<ScenarioSettings> list)
        {
            foreach (ScenarioSettings scenarioSettings in list)
            {
                // Single digits 2 to 9 in parentheses are padded for sorting, so "Map (2)" becomes
                // "Map (02)" and sorts before "Map (10)".
                for (int i = 2; i < 10; i++)
                {
                    scenarioSettings.Name = scenarioSettings.Name.Replace("(" + i + ")", "(0" + i + ")");
                }
            }

            List<ScenarioSettings> result = list.OrderBy(x => x.Name).ToList();

            // Names are changed in place on the settings objects, so the padding is undone
            // afterwards; the sorted result holds the same objects.
            foreach (ScenarioSettings scenarioSettings in list)
            {
                for (int i = 2; i < 10; i++)
                {
                    scenarioSettings.Name = scenarioSettings.Name.Replace("(0" + i + ")", "(" + i + ")");
                }
            }

            return result;
        }

        public void ScrollbarValueChanged()
        {
            // Any scrollbar movement rebuilds the visible page from the stored lists without
            // reloading the saves.
            RefreshCustomScenarioButtons();
        }

        private CStarterScene SceneManager
        {
            get
            {
                // Looks up the GameObject named SceneManager on first use and caches its
                // CStarterScene.
                if (m_SceneManager == null) m_SceneManager = UnityEngine.GameObject.Find("SceneManager").GetComponent<CStarterScene>();
                return m_SceneManager;
            }
        }

        private void SeparateScenarios(List<ScenarioSettings> allList,
            out List<ScenarioSettings> builtinList,
            out List<ScenarioSettings> builtinRemovableList,
            out List<ScenarioSettings> favoritesList,
            out List<ScenarioSettings> restWGamesList,
            out List<ScenarioSettings> restWOGamesList)
        {
            builtinList = new List<ScenarioSettings>();
            builtinRemovableList = new List<ScenarioSettings>();
            favoritesList = new List<ScenarioSettings>();
            restWGamesList = new List<ScenarioSettings>();
            restWOGamesList = new List<ScenarioSettings>();
            // This is the same list object as allList, so the removals made by
            // StripInValidScenarios also apply to it.
            List<ScenarioSettings> listWithInvalids = allList;

            StripInValidScenarios(ref allList);

            // The order matters, because each step removes its matches from the shared list.
            // Builtins come out first, then ZENTAVIO-authored ones, then those with games, and
            // whatever is left becomes the no-games group. favoritesList stays empty.
            builtinList = GetBuiltIns(ref listWithInvalids);
            builtinRemovableList = GetBuiltInsRemovable(ref listWithInvalids, true, !CvarShowZENTAVIOScenarios.Value);
            restWGamesList = GetScnsWGames(ref listWithInvalids);
            restWOGamesList = listWithInvalids;
        }

        private void StripInValidScenarios(ref List<ScenarioSettings> list)
        {
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // checked.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                // Drops non-builtin scenarios that hold no exact yland, and any scenario with
                // errors, builtin or not.
                if ((!list[i].Builtin && !ScenarioHasYland(list[i])) || list[i].HasErrors)
                {
                    //invalid
                    list.RemoveAt(i);
                }
            }
        }

        private List<ScenarioSettings> GetBuiltInsRemovable(ref List<ScenarioSettings> list, bool remove = true, bool removeOnly = false)
        {
            List<ScenarioSettings> returnList = new List<ScenarioSettings>();
            for (int i = 0; i < list.Count; i++)
            {
                // When removeOnly is true, nothing is returned but matches are still removed, so
                // the group disappears from every other list too.
                if (list[i].AuthorNickName.Equals(BIAccountAuthorName) && !removeOnly) returnList.Add(list[i]);
            }

            if (remove)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].AuthorNickName.Equals(BIAccountAuthorName)) list.RemoveAt(i);
                }
            }

            return returnList;
        }

        private List<ScenarioSettings> GetBuiltIns(ref List<ScenarioSettings> list, bool remove = true)
        {
            List<ScenarioSettings> returnList = new List<ScenarioSettings>();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Builtin) returnList.Add(list[i]);
            }

            if (remove)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].Builtin) list.RemoveAt(i);
                }
            }

            return returnList;
        }

        private List<ScenarioSettings> GetScnsWGames(ref List<ScenarioSettings> list, bool remove = true)
        {
            List<ScenarioSettings> returnList = new List<ScenarioSettings>();
            for (int i = 0; i < list.Count; i++)
            {
                // ScenarioHasGames queries the save manager on every call, so each scenario is
                // checked twice here.
                if (ScenarioHasGames(list[i])) returnList.Add(list[i]);
            }

            if (remove)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (ScenarioHasGames(list[i])) list.RemoveAt(i);
                }
            }

            return returnList;
        }

        private bool ScenarioHasGames(ScenarioSettings scs)
        {
            return YSaveManager.Instance.GetAllGamesFromScenario(scs).Count > 0;
        }

        private bool ScenarioHasYland(ScenarioSettings ss)
        {
            ScenarioSaveData scenarioSaveData = YSaveManager.Instance.GetScenarioSaveData(ss);
            ScenarioWorld scenarioWorld = scenarioSaveData.LoadScenarioWorld();

            // Loads the scenario's stored world to read its data type; only EXACT_YLAND counts as
            // having a yland.
            if (scenarioWorld.YlandDataType != ScenarioWorld.DataType.EXACT_YLAND) return false;
            return true;
        }

        public void OnBack()
        {
            PanelManager.GoBackInPanelSuccession();
        }

        public void OnShowZENTAVIOScenariosPressed()
        {
            // Going back and reopening this panel reruns OnOpenOrClose, which rebuilds the lists
            // under the new setting.
            CvarShowZENTAVIOScenarios.Value = true;
            PanelManager.GoBackInPanelSuccession();
            PanelManager.ShowPanel(this);
        }

        public void OnHideZENTAVIOScenariosPressed()
        {
            CvarShowZENTAVIOScenarios.Value = false;
            PanelManager.GoBackInPanelSuccession();
            PanelManager.ShowPanel(this);
        }
    }
}
