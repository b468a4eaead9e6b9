/*
 * Drives one entry of a scenario list or saved-game list. Init with a scenario or with a game
 * fills the name, preview image, active-game count, favourite mark and date text. Hovering or
 * selecting shows a tooltip and tells the owning panel to toggle its hint. A right click opens the
 * advanced options panel. OnButtonClick opens a panel or starts play depending on m_ButtonType.
 * Which of m_Scenario and m_Game is read depends on that type: GameList paths use m_Game and the
 * other types use m_Scenario, so the Init overload must match the configured type.
 */
namespace ylands.gui
{
    using Base.Assets;
    using System;
    using ylands;
    using ylands.persistence;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    public class YGUIScenarioPreviewButton : MonoBehaviour
    {
        public enum EButtonType
        {
            EditScenarioList,
            PlayGameScenarioList,
            GameList,
        }

        /// <summary>
        /// Set in the inspector. It decides which data the refresh methods, click handling and hint
        /// toggling read.
        /// </summary>
        public EButtonType m_ButtonType = EButtonType.PlayGameScenarioList;

        public Image m_PreviewImage;
        public RawImage m_PreviewImageOverride;
        public Text m_ScName;
        public Image m_ActiveGamesImage;
        public Image m_ImageBcg;

        public Image m_FavoriteSign;

        public Text m_ActiveGamesText;

        public Text m_AdditionalText;

        /// <summary>
        /// When true, a right click opens nothing and ToggleAdvOptionsHint does nothing.
        /// </summary>
        public bool m_IsBuiltIn = false;

        /// <summary>
        /// Only one of m_Scenario and m_Game is assigned, by the matching Init overload. OnSelected
        /// ignores the button while both are null.
        /// </summary>
        ScenarioSettings m_Scenario = null;
        Texture2D m_CustomPreviewTexture;

        /// <summary>
        /// Filled lazily by the SceneManager property below.
        /// </summary>
        CStarterScene m_SceneManager = null;
        /// <summary>
        /// Set by OnSelected and cleared by OnDeselected. Update needs it so that only the hovered
        /// button reacts to a right click.
        /// </summary>
        bool m_MouseHoversOver = false;
        YlandSettings m_Game = null;

        /// <summary>
        /// Builtin scenarios with the names LEARN, CREATE, SURVIVE or EXPLORE get a localized
        /// display name, and SURVIVE and EXPLORE share the same text key. All other names are shown
        /// as stored.
        /// </summary>
        public void Init(ScenarioSettings scenario)
        {
            m_Scenario = scenario;
            // The preview is replaced only when the RawImage is assigned. Otherwise m_PreviewImage
            // keeps its own sprite.
            if (m_PreviewImageOverride != null) {
                SetOverrideImage();
            }

            RefreshActiveGamesCount();
            RefreshFavoriteSymbol();
            RefreshAddText();
            // Only the scenario path updates the BI Sign child. The game path below leaves it as
            // it was.
            RefreshBISign();

            if (m_Scenario.Builtin) {
                LanguageManager lang = LanguageManager.Instance;
                if (scenario.Name.Equals("LEARN")) {
                    m_ScName.text = lang.GetTextValue("scenarios.builtin.name.learn");
                } else if (scenario.Name.Equals("CREATE")) {
                    m_ScName.text = lang.GetTextValue("scenarios.builtin.name.create");
                } else if (scenario.Name.Equals("SURVIVE") || scenario.Name.Equals("EXPLORE")) {
                    m_ScName.text = lang.GetTextValue("scenarios.builtin.name.survive");
                } else {
                    m_ScName.text = scenario.Name;
                }
            } else {
                m_ScName.text = scenario.Name;
            }

        }

        public void Init(YlandSettings game)
        {
            m_Game = game;
            if (m_PreviewImageOverride != null) {
                SetOverrideImage();
            }

            RefreshActiveGamesCount();
            RefreshFavoriteSymbol();
            RefreshAddText();
            m_ScName.text = game.mName;
        }

        /// <summary>
        /// Picks a texture for the RawImage, then fits it into a 184 by 130 box by cropping its
        /// sides through uvRect.
        /// </summary>
        private void SetOverrideImage()
        {
            if (m_ImageBcg) {
                m_ImageBcg.enabled = false;
            }

            Vector2 textureSize = Vector2.zero;
            RectTransform rect = m_PreviewImageOverride.GetComponent<RectTransform>();

            if (m_ButtonType == EButtonType.GameList) {
                // A width of 10 px or less is treated as having no usable image. The chain falls
                // back from the screenshot to mTexture2D and then to the scenario's icon.
                if (m_Game.mScreenshot.width > 10) {
                    m_PreviewImageOverride.texture = m_Game.mScreenshot;
                } else if (m_Game.mTexture2D.width > 10) {
                    m_PreviewImageOverride.texture = m_Game.mTexture2D;
                } else {
                    ScenarioSettings scenarioSetting = g.Saves.GetScenarioSetting(m_Game.mScenarioGuid);
                    if (scenarioSetting != null) {
                        m_PreviewImageOverride.texture = scenarioSetting.mIcon;
                    }
                }
                if (m_ImageBcg) {
                    m_ImageBcg.enabled = true;
                }
            } else {
                // A scenario without an icon gets a biome preview, which requires loading the
                // scenario world.
                if (m_Scenario.mIcon == null) {
                    m_PreviewImageOverride.texture = GetImageTexture();
                } else {
                    m_PreviewImageOverride.texture = m_Scenario.mIcon;
                }
            }

            // GetImageTexture, or a game's scenario without an icon, can leave no texture; the sizing is then skipped.
            if (m_PreviewImageOverride.texture == null) {
                return;
            }
            textureSize = new Vector2(m_PreviewImageOverride.texture.width, m_PreviewImageOverride.texture.height);
            float imageAspect = rect.sizeDelta.y / textureSize.y;
            rect.sizeDelta = new Vector2(textureSize.x * imageAspect, rect.sizeDelta.y);

            // Example: a 512 by 256 texture gives a target aspect of 184/130, about 1.415. The
            // scaled width is about 362.4, which is less than 512, so uvOffset is about 0.146 and
            // the visible width is about 0.708 of the texture, centred.
            float targetWidth = 184;
            float targetHeight = 130;
            float targetAspect = targetWidth / targetHeight;
            float textureHeight = m_PreviewImageOverride.texture.height;
            float textureScaledWidth = targetAspect * textureHeight;
            float textureWidth = m_PreviewImageOverride.texture.width;

            if (textureScaledWidth < textureWidth) {
                float uvOffset = (textureWidth - textureScaledWidth) / 2f / textureWidth;
                m_PreviewImageOverride.uvRect = new Rect(uvOffset, 0, 1f - 2f * uvOffset, 1f);
            } else {
                m_PreviewImageOverride.uvRect = new Rect(0, 0, 1f, 1f);
            }
            rect.sizeDelta = new Vector2(targetWidth, targetHeight);
        }

        /// <summary>
        /// The date is written as 24-hour time followed by the short date of the current culture.
        /// The same format is used in the game tooltip.
        /// </summary>
        private void RefreshAddText()
        {
            if (m_AdditionalText == null) {
                return;
            }

            if (m_ButtonType == EButtonType.GameList) {
                m_AdditionalText.enabled = true;
                m_AdditionalText.text = m_Game.mModifiedDateTime.ToString("HH:mm") + " " + m_Game.mModifiedDateTime.ToShortDateString();
            } else {
                m_AdditionalText.enabled = false;
            }
        }

        private void RefreshFavoriteSymbol()
        {
            if (!m_FavoriteSign) {
                return;
            }

            // The Image component is kept enabled, and visibility is controlled through the
            // GameObject's active state. A mark only appears for favourite games in the game list.
            m_FavoriteSign.enabled = true;
            if (m_ButtonType == EButtonType.GameList && m_Game.mIsFavorite) {
                m_FavoriteSign.gameObject.SetActive(true);
            } else {
                m_FavoriteSign.gameObject.SetActive(false);
            }
        }

        private void RefreshBISign()
        {
            // Looks for an optional child named BI Sign. It is shown only on play-list scenarios
            // whose author nickname matches the built-in author key checked in GameMadeByBI.
            Transform trans = this.transform.FindChild("BI Sign");
            if (trans) {
                trans.GetComponent<Image>().enabled = m_Scenario != null &&
                    m_ButtonType == EButtonType.PlayGameScenarioList &&
                    GameMadeByBI();
            }
        }

        private bool GameMadeByBI()
        {
            return m_Scenario.AuthorNickName.Equals("[actor.builtinScenarios.authorTeamYlands]");
        }

        private void Update()
        {
            // Mouse button 1 is the right button. Every button sees the press, but only the
            // hovered one that is not built in reacts.
            if (Input.GetMouseButtonDown(1) && m_MouseHoversOver && !m_IsBuiltIn) {
                ShowAdvOptions();
            }
        }

        public void ShowAdvOptions()
        {
            if (m_ButtonType == EButtonType.GameList) {
                // The panel is placed at the mouse position in screen coordinates and is then
                // shown through the panel manager.
                SceneManager.m_PanelGameAdvOptions.Init(m_Game, Input.mousePosition, isScreenPos: true);
            } else if (m_ButtonType == EButtonType.EditScenarioList) {
                SceneManager.m_PanelGameAdvOptions.Init(m_Scenario, Input.mousePosition, isScreenPos: true);
            } else {
                SceneManager.m_PanelGameAdvOptions.Init(m_Scenario, Input.mousePosition, isScreenPos: true);
            }
            g.PanelManager.ShowPanel(SceneManager.m_PanelGameAdvOptions);
        }

        private void OnDisable()
        {
            // Clears the EventSystem selection if it points at this button, so a hidden button
            // does not keep focus.
            if (EventSystem.current != null
                && EventSystem.current.currentSelectedGameObject == this.gameObject) {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        Texture2D GetImageTexture()
        {
            // Only worlds of type EXACT_YLAND have a stored biome. Biome area IDs 1 to 5 map to
            // asset names under GUI/ScenarioPreviews. Any other type or ID returns null, and
            // SetOverrideImage then skips sizing.
            ScenarioWorld scenarioWorld = YSaveManager.Instance.GetScenarioSaveData(m_Scenario).LoadScenarioWorld();
            if (scenarioWorld.YlandDataType != ScenarioWorld.DataType.EXACT_YLAND) {
                return null;
            }

            int biomeArea = (int)scenarioWorld.ExactYland.LoadSettings().mBiomeAreaID;
            string textureName = string.Empty;
            switch (biomeArea) {
                case 1: textureName = "Arid"; break;
                case 2: textureName = "Tropical"; break;
                case 3: textureName = "Temperate"; break;
                case 4: textureName = "Arctic"; break;
                case 5: textureName = "Tundra"; break;
            }

            if (string.IsNullOrEmpty(textureName)) {
                return null;
            }
            return AssetManager.Instance.Load("GUI/ScenarioPreviews/" + textureName) as Texture2D;
        }

        private void RefreshActiveGamesCount()
        {
            // Both the count text and its image must be assigned. In the game list both are
            // hidden.
            if (!m_ActiveGamesText || !m_ActiveGamesImage) {
                return;
            }
            if (m_ButtonType == EButtonType.GameList) {
                m_ActiveGamesText.enabled = false;
                m_ActiveGamesImage.enabled = false;
                return;
            }
            int count = YSaveManager.Instance.GetAllGamesFromScenario(m_Scenario).Count;
            m_ActiveGamesText.text = count.ToString();
            // With zero games the text is still set to 0, but both elements are hidden.
            m_ActiveGamesText.enabled = (count > 0);
            m_ActiveGamesImage.enabled = (count > 0);
        }

        public void OnButtonClick()
        {
            if (m_ButtonType == EButtonType.PlayGameScenarioList) {
                // The name is compared in upper case. When hosting is selected, a warning is shown
                // and the method returns before OnGUIElementClicked is called.
                if (m_Scenario.Name.ToUpper().Equals("SURVIVE") && CGUIPanelLifeModeYlandListOnline.HostingSelected) {

                    SceneManager.m_PanelScenarioList.ShowWarning(g.LangManager.GetTextValue("gui.starter.warning.noHostingExploreMode"));
                    return;
                }

                SceneManager.m_PanelScenarioGamesList.Init(m_Scenario);
                g.PanelManager.ShowPanel(SceneManager.m_PanelScenarioGamesList);
            } else if (m_ButtonType == EButtonType.EditScenarioList) {
                ScenarioSettings scenario = m_Scenario;
                // If scenario is built in, save it to local scenarios and open it there
                if (!Application.isEditor && scenario.AuthorBiAccount == "Selrovel Interactive") {
                    ScenarioSaveData scenarioData = YSaveManager.Instance.GetScenarioSaveData(scenario).Clone();
                    ScenarioSettings scenarioSettings = scenarioData.LoadScenarioSettings();
                    scenarioSettings.Builtin = false;
                    scenarioSettings.Name = scenarioSettings.Name + "(EDITED)";
                    scenarioSettings.AuthorBiAccount = Credentials.Id;
                    scenarioSettings.AuthorNickName = Credentials.UserName;
                    scenarioSettings.Guid = Guid.NewGuid();
                    scenarioSettings.mIcon = scenario.mIcon;
                    scenarioData.SerializeScenarioSettings(scenarioSettings);

                    YSaveManager.Instance.RegisterNewScenarioData(scenarioData);
                    scenario = scenarioSettings;
                }

                SceneManager.m_PanelScenarioEdit.Init(scenario);
                g.PanelManager.ShowPanel(SceneManager.m_PanelScenarioEdit);
            } else if (m_ButtonType == EButtonType.GameList) {
                if (SceneManager.m_PanelScenarioGamesList.IsSelectingYlandForScenario) {
                    // The games-list panel is removed from the succession right away. The edit
                    // panel is shown only from the callback, after the slow assignment task
                    // finishes.
                    TaskUtil.RunSlowTask(SceneManager.m_PanelScenarioEdit.AssignExistingYlandFromSave(m_Game), this, () => {
                        g.PanelManager.ShowPanel(SceneManager.m_EditScenarioPanel);
                    });
                    g.PanelManager.RemovePanelFromSuccession(SceneManager.m_PanelScenarioGamesList);

                } else if (Input.GetKey(KeyCode.LeftControl)) {
                    // Holding Left Control opens the saved world for editing instead of continuing
                    // the game.
                    SceneManager.EditGameWorld(m_Game);
                } else {
                    // Continuing needs the game's scenario settings, which are loaded from its
                    // save data.
                    ScenarioSettings scenario = g.Saves.GetSaveData(m_Game).LoadScenario().LoadScenarioSettings();
                    SceneManager.ContinueGame(m_Game, scenario);
                }
            }

            YGUICanvas.OnGUIElementClicked();
        }

        /// <summary>
        /// The GameObject parameter is ignored. These two wrappers only forward to OnSelected and
        /// OnDeselected.
        /// </summary>
        public void OnButtonSelected(GameObject go)
        {
            OnSelected();
        }

        public void OnButtonDeselected(GameObject go)
        {
            OnDeselected();
        }

        public void OnSelected()
        {
            if (m_Scenario == null && m_Game == null)
                return;

            m_MouseHoversOver = true;

            string tooltipText = string.Empty;
            if (m_Scenario != null) {
                string authorNameText = string.Empty;
                // Both the fixed author string and the built-in author key are shown as the
                // localized team name. Any other author is shown by nickname.
                if (m_Scenario.AuthorNickName.Equals("Selrovel Interactive")
                    || m_Scenario.AuthorNickName.Equals("[actor.builtinScenarios.authorTeamYlands]")) {

                    authorNameText = LanguageManager.Instance.GetTextValue("tooltip.createBy") + " " +
                        LanguageManager.Instance.GetTextValue("actor.builtinScenarios.authorTeamYlands");

                } else {
                    authorNameText = LanguageManager.Instance.GetTextValue("tooltip.createBy") + " " + m_Scenario.AuthorNickName;
                }
                tooltipText = CTextTools.PerformTextMagic(m_Scenario.Description);
                if (!string.IsNullOrEmpty(tooltipText) && !string.IsNullOrEmpty(authorNameText)) {
                    // Adds a blank line between the author line and the description, but only when
                    // both are non-empty.
                    tooltipText = "\n\n" + tooltipText;
                }
                g.Tooltip.Show(authorNameText + tooltipText, this.transform.position);
            } else {
                BiomeArea biomeArea = g.DB.GetBiomeArea(m_Game.mBiomeAreaID);
                string dateText = m_Game.mModifiedDateTime.ToString("HH:mm") + " " + m_Game.mModifiedDateTime.ToShortDateString();
                // The avatar name ends with its own newline, or is empty. The lines are therefore
                // date, optional avatar name, then biome name.
                string combined = dateText + "\n" + GetCurrentUserActorName(m_Game) + biomeArea.NameTr;
                g.Tooltip.Show(combined, this.transform.position);
            }

            ToggleAdvOptionsHint(enable: true);
            // The hint is toggled on the owning panel before the current panel redraws its button
            // hints.
            g.PanelManager.Current.RefreshButtonHints();
        }

        string GetCurrentUserActorName(YlandSettings game)
        {
            MinimalWorldInfo minimalInfo = YSaveManager.Instance.GetSaveData(game).LoadMinimalWorldInfo();
            // Finds the avatar in the save's minimal world info whose ID matches the logged-in
            // user. A null result means the user has no avatar there, and an empty string is
            // returned.
            AvatarInfo avatar = ArrayUtility.Find(
                minimalInfo.PresentAvatars,
                x => x.SelrovelId == Credentials.Id,
                null
            );

            if (avatar != null) {
                return avatar.Name + "\n";
            }
            return string.Empty;
        }

        public void OnDeselected()
        {
            m_MouseHoversOver = false;
            
            ToggleAdvOptionsHint(enable: false);
            g.Tooltip.Hide();
        }

        public void ToggleAdvOptionsHint(bool enable)
        {
            if (!m_IsBuiltIn) {
                // The owning panel is chosen by button type, and EditScenarioList falls through to
                // the edit-scenarios panel.
                if (m_ButtonType == EButtonType.PlayGameScenarioList) {
                    ((CGUIPanelScenariosList)SceneManager.ScenarioSelectionPanel).OnEntrySelectedOrMouseOver(this, enable);
                } else if (m_ButtonType == EButtonType.GameList) {
                    ((CGUIPanelLifeModeYlandList)SceneManager.GameSelectionPanel).OnEntrySelectedOrMouseOver(this, enable);
                } else {
                    ((CGUIPanelEditScenariosList)SceneManager.EditScenarioListPanel).OnEntrySelectedOrMouseOver(this, enable);
                }
            }
        }

        private CStarterScene SceneManager
        {
            get
            {
                // Looks up the GameObject named SceneManager once and caches its CStarterScene.
                // Unity's overloaded null check also triggers a new lookup if the cached component
                // has been destroyed.
                if (m_SceneManager == null) {
                    m_SceneManager = GameObject.Find("SceneManager").GetComponent<CStarterScene>();
                }
                return m_SceneManager;
            }
        }

        public YlandSettings Game
        {
            get
            {
                return m_Game;
            }
        }

        public bool IsBuiltin
        {
            get
            {
                return m_IsBuiltIn;
            }
        }
    }
}
