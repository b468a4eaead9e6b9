/*
 * Lists the player's scenarios as a paged grid of at most 16 buttons, laid out three per row. Each
 * open or refresh reloads the save data, drops non-builtin scenarios that lack an exact yland, and
 * splits the rest into builtin, with-games and without-games groups. It then rebuilds the grid
 * from the scrollbar position. In the editor, builtin scenarios take the first slots; the rest of
 * the page draws from the concatenated groups, and leftover slots are filled with empty
 * placeholder buttons. The hovered or selected button is remembered so that advanced options and
 * button hints act on it.
 */
namespace ylands.gui
{
  using System.Collections.Generic;
  using System.Linq;
  using Ionic.Zlib;

  using UnityEngine;
  using UnityEngine.SceneManagement;
  using UnityEngine.UI;

  using ylands.persistence;
  using System;

  public class CGUIPanelEditScenariosList : CGUIPanelGeneralYlandList
  {
    public Button m_NewScenarioButton;
    public Button m_EditScenarioButton;
    public Button m_DebugEditButton;
    /// <summary>
    /// Page size for the grid, builtins included; it is a float, so the int counts compared with it
    /// are promoted.
    /// </summary>
    private const float MAX_CUSTOM_SCENARIOS_PER_PAGE = 16f;
    // ---
    public GameObject m_CustomScenarioButtonPrefab;
    public GameObject m_CustomScenarioButtonEmptyPrefab;
    public Transform m_CustomScenariosButtonsParent;

    /// <summary>
    /// Last button reported by OnEntrySelectedOrMouseOver; it stays remembered even when enable is
    /// false.
    /// </summary>
    private YGUIScenarioPreviewButton m_CurrentlySelectedButton;
    private List<YGUIScenarioPreviewButton> m_CustomScenariosButtons = new List<YGUIScenarioPreviewButton>();
    private List<GameObject> m_CustomEmptyScenariosButtons = new List<GameObject>();

    // ----
    private List<ScenarioSettings> m_BuiltinList = new List<ScenarioSettings>();
    private List<ScenarioSettings> m_FavoritesList = new List<ScenarioSettings>();
    private List<ScenarioSettings> m_RestWGamesList = new List<ScenarioSettings>();
    private List<ScenarioSettings> m_RestWOGamesList = new List<ScenarioSettings>();

    /// <summary>
    /// Sets the base list's prefab fields on every open and close; opening also clears the active
    /// scenario and the yland to modify before rebuilding.
    /// </summary>
    protected override void OnOpenOrClose(bool open)
    {
      base.OnOpenOrClose(open);
      m_YlandListEntryResDetailPrefab = string.Empty;
      m_YlandListEntryResPrefab = "Prefabs/GUI/YlandListScenarioButton";
      m_NoDetailForSelected = true;
      if (open)
      {
        m_SceneManager.m_PanelScenarioGamesList.ActiveScenario = null;
        m_SceneManager.YlandToModify = null;
        InitScenarios();
        RefreshScenarioButtons();
      }
    }

    /// <summary>
    /// Hard refresh method - re-inits everything.
    /// </summary>
    public override void RefreshPanel()
    {
      InitScenarios();
      RefreshScenarioButtons();
    }

    /// <summary>
    /// Reloads saves through the save manager, then splits its scenario list into this panel's
    /// lists.
    /// </summary>
    private void InitScenarios()
    {
      YSaveManager saveMng = YSaveManager.Instance;
      saveMng.InitSaves(false);
      SeparateScenarios(saveMng.AllScenarioSettings, out m_BuiltinList, out m_FavoritesList, out m_RestWGamesList, out m_RestWOGamesList);
    }

    /// <summary>
    /// Enables the press listener while an entry is hovered or selected, and refreshes the active
    /// panel's hints.
    /// </summary>
    public void OnEntrySelectedOrMouseOver(YGUIScenarioPreviewButton instigator, bool enable)
    {
      m_CurrentlySelectedButton = instigator;
      gameObject.GetComponent<YGUIButtonPressListener>().IsActive = enable;
      if (CGUIPanel.s_ActivePanel != null)
      {
        s_ActivePanel.RefreshButtonHints();
      }
    }

    public void ShowAdvOptionsForSelected()
    {
      if (m_CurrentlySelectedButton != null)
      {
        m_CurrentlySelectedButton.ShowAdvOptions();
      }
    }

    /// <summary>
    /// Destroys all buttons and recreates the page; the scroll value is read first because it feeds
    /// the start index.
    /// </summary>
    private void RefreshScenarioButtons()
    {
      float scrollPos = m_Scrollbar.value;
      RemoveCustomScenariosButtons();
      RemoveEmptyCustomScenarioButtons();
      if (Application.isEditor)
      {
        CreateCustomScenariosButtonsFromList(m_BuiltinList);
      }
      // total leaves builtins out, so the scroll handle shows only when the non-builtin scenarios
      // exceed one page.
      float total = m_FavoritesList.Count + m_RestWGamesList.Count + m_RestWOGamesList.Count;
      List<ScenarioSettings> allList = ((IEnumerable<ScenarioSettings>)m_FavoritesList).Concat(m_RestWGamesList).Concat(m_RestWOGamesList).ToList<ScenarioSettings>();
      int startIdx = 0;
      // A list that fits on one page always starts at index 0.
      if (allList.Count > MAX_CUSTOM_SCENARIOS_PER_PAGE)
      {
        // A scrollbar value of 1 maps to the list start and 0 to the last page, rounded up to a
        // whole row. For example, with 40 entries and a value of 0.25, the start index is
        // (40 - 16) * 0.75 = 18.
        startIdx = (int)Math.Ceiling((allList.Count - (MAX_CUSTOM_SCENARIOS_PER_PAGE - m_CustomScenariosButtons.Count)) * (1f - scrollPos) / 3f) * 3;
      }
      CreateCustomScenariosButtonsFromList(allList, startIdx);
      m_SliderHandleImg.enabled = total > MAX_CUSTOM_SCENARIOS_PER_PAGE;
      CreateEmptyCustomsScenariosButtons();
    }

    /// <summary>
    /// Floors startIdx to a row start (19 becomes 18, for example) and stops once the shared button
    /// list holds 16, counting buttons created by earlier calls.
    /// </summary>
    private void CreateCustomScenariosButtonsFromList(List<ScenarioSettings> list, int startIdx = 0)
    {
      startIdx = startIdx / 3 * 3;
      for (int i = startIdx; (i < list.Count && m_CustomScenariosButtons.Count < MAX_CUSTOM_SCENARIOS_PER_PAGE); i++)
      {
        CreateCustomScenarioButton(list[i]);
      }
    }

    /// <summary>
    /// Pads the page with placeholders; 10 real buttons, for example, get 6 empty ones.
    /// </summary>
    private void CreateEmptyCustomsScenariosButtons()
    {
      for (int i = m_CustomScenariosButtons.Count; i < MAX_CUSTOM_SCENARIOS_PER_PAGE; i++)
      {
        CreateEmptyCustomsScenarioButton();
      }
    }

    private void RemoveCustomScenariosButtons()
    {
      foreach (var scenarioButton in m_CustomScenariosButtons)
      {
        Destroy(scenarioButton.gameObject);
      }
      m_CustomScenariosButtons.Clear();
    }
    private void CreateEmptyCustomsScenarioButton()
    {
      var scenarioButtonGO = Instantiate(m_CustomScenarioButtonEmptyPrefab);
      m_CustomEmptyScenariosButtons.Add(scenarioButtonGO);

      // Scale and position are reset after SetParent so the button does not carry its world
      // transform into the layout.
      scenarioButtonGO.transform.SetParent(m_CustomScenariosButtonsParent);
      scenarioButtonGO.SetActive(true);
      scenarioButtonGO.transform.localScale = Vector3.one;
      scenarioButtonGO.transform.localPosition = Vector3.zero;
    }
    private void RemoveEmptyCustomScenarioButtons()
    {
      foreach (var scenarioButtonGO in m_CustomEmptyScenariosButtons)
      {
        Destroy(scenarioButtonGO);
      }
      m_CustomEmptyScenariosButtons.Clear();
    }
    private void CreateCustomScenarioButton(ScenarioSettings scenario)
    {
      var scenarioButtonGO = Instantiate(m_CustomScenarioButtonPrefab);
      var scenarioButton = scenarioButtonGO.GetComponent<YGUIScenarioPreviewButton>();
      m_CustomScenariosButtons.Add(scenarioButton);

      scenarioButtonGO.transform.SetParent(m_CustomScenariosButtonsParent);
      scenarioButtonGO.SetActive(true);
      scenarioButtonGO.transform.localScale = Vector3.one;
      scenarioButtonGO.transform.localPosition = Vector3.zero;
      // Init runs after parenting and activation.
      scenarioButton.Init(scenario);
    }

    /// <summary>
    /// Every scroll change rebuilds the whole page.
    /// </summary>
    public void ScrollbarValueChanged()
    {
      RefreshScenarioButtons();
    }

    /// <summary>
    /// Separate the given scenario list into builtin, favorite, normal with games, normal without games.
    /// No scenario will be in multiple lists after the sorting.
    /// </summary>
    /// <param name="allList">All list.</param>
    /// <param name="builtinList">Builtin list.</param>
    /// <param name="favoritesList">Favorites list.</param>
    /// <param name="restWGamesList">Normal list - with games.</param>
    /// <param name="restWOGamesList">Normal list - without games.</param>
    private void SeparateScenarios(List<ScenarioSettings> allList,
                                   out List<ScenarioSettings> builtinList,
                                   out List<ScenarioSettings> favoritesList,
                                   out List<ScenarioSettings> restWGamesList,
                                   out List<ScenarioSettings> restWOGamesList)
    {
      builtinList = new List<ScenarioSettings>();
      favoritesList = new List<ScenarioSettings>();
      restWGamesList = new List<ScenarioSettings>();
      restWOGamesList = new List<ScenarioSettings>();
      // sortedList and allList name the same list, so the stripping and removals below all act on
      // one list. Whatever remains after the builtin and with-games entries are taken out becomes
      // the without-games group.
      var sortedList = allList;
      StripInValidScenarios(ref allList);
      builtinList = GetBuiltIns(ref sortedList);
      restWGamesList = GetScnsWGames(ref sortedList);
      restWOGamesList = sortedList;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip the following entry; builtins are never checked.
    /// </summary>
    private void StripInValidScenarios(ref List<ScenarioSettings> list)
    {
      for (int i = list.Count - 1; i >= 0; i--)
      {
        if (list[i].Builtin == true) continue;
        if (!ScenarioHasYland(list[i]))
        {
          list.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Collects matches in one forward pass and, when remove is true, deletes them in a backward
    /// pass.
    /// </summary>
    private List<ScenarioSettings> GetBuiltIns(ref List<ScenarioSettings> list, bool remove = true)
    {
      var builtins = new List<ScenarioSettings>();
      for (int i = 0; i < list.Count; i++)
      {
        if (list[i].Builtin)
        {
          builtins.Add(list[i]);
        }
      }
      if (remove)
      {
        for (int i = list.Count - 1; i >= 0; i--)
        {
          if (list[i].Builtin)
          {
            list.RemoveAt(i);
          }
        }
      }
      return builtins;
    }

    /// <summary>
    /// Same two-pass pattern as GetBuiltIns; ScenarioHasGames runs once per entry in each pass.
    /// </summary>
    private List<ScenarioSettings> GetScnsWGames(ref List<ScenarioSettings> list, bool remove = true)
    {
      var scnsWGames = new List<ScenarioSettings>();
      for (int i = 0; i < list.Count; i++)
      {
        if (ScenarioHasGames(list[i]))
        {
          scnsWGames.Add(list[i]);
        }
      }
      if (remove)
      {
        for (int i = list.Count - 1; i >= 0; i--)
        {
          if (ScenarioHasGames(list[i]))
          {
            list.RemoveAt(i);
          }
        }
      }
      return scnsWGames;
    }


    private bool ScenarioHasGames(ScenarioSettings scs)
    {
      return YSaveManager.Instance.GetAllGamesFromScenario(scs).Count > 0;
    }

    /// <summary>
    /// Loads the scenario's world and accepts it only when its yland data type is EXACT_YLAND.
    /// </summary>
    private bool ScenarioHasYland(ScenarioSettings ss)
    {
      var saveData = YSaveManager.Instance.GetScenarioSaveData(ss);
      var scnWorld = saveData.LoadScenarioWorld();
      if (scnWorld.YlandDataType != ScenarioWorld.DataType.EXACT_YLAND)
      {
        return false;
      }
      return true;
    }

    #region Button Events

    /// <summary>
    /// Initialises the edit panel with a new empty scenario before showing it.
    /// </summary>
    public void OnCreateScenario()
    {
      m_SceneManager.m_PanelScenarioEdit.Init(YSaveManager.Instance.CreateEmptyScenario());
      g.PanelManager.ShowPanel(m_SceneManager.m_PanelScenarioEdit);
    }


    public void OnBack()
    {
      g.PanelManager.GoBackInPanelSuccession();
    }

    #endregion
  }
}
