/*
 * Shows an options popup for either a saved game or a scenario, with its name, description and
 * preview image. It offers delete, copy, share, favourite and rename actions, which go through
 * YSaveManager. Each Init overload stores one target and clears the other, and every action
 * branches on which target is set. Delete asks for confirmation through the starter scene's
 * confirm panel first. Most actions close the popup through the panel manager, and a right-click
 * after the first frame closes it too.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using ylands.persistence;
using Debug = UnityEngine.Debug;


namespace ylands.gui
{
    public class YGUIScenarioGameAdvOptions : CGUIPanel, InputSink
    {
        public Image m_BcgImage;
        public RawImage m_BcgRawImage;

        public Text m_NameText;
        public Text m_DescText;

        public Button[] m_TopButtons;
        public Button m_FavoriteButton;
        public Button m_CloseButton;
        public Button m_RenameButton;


        /// <summary>
        /// Exactly one of these is non-null after an Init call.
        /// </summary>
        ScenarioSettings m_Scenario;
        YlandSettings m_Game;

        CStarterScene m_SceneManager;
        bool m_FirstFrameAfterOpening = true;


        public void Init(YlandSettings game, Vector3 pos, bool isScreenPos)
        {
            m_Scenario = null;
            m_Game = game;

            m_NameText.text = game.mName;
            m_DescText.text = string.Empty;
            m_BcgRawImage.texture = GetImageTexture();
            m_BcgImage.enabled = false;

            // Favouriting and renaming are enabled only for saved games. The scenario overload
            // disables both buttons.
            m_FavoriteButton.interactable = true;

            AdjustImageSize();

            RefreshNavigation();

            m_RenameButton.interactable = true;
        }

        public void Init(ScenarioSettings scenario, Vector3 pos, bool isScreenPos)
        {
            m_Scenario = scenario;
            m_Game = null;

            m_NameText.text = scenario.Name;
            m_DescText.text = scenario.AuthorNickName;
            if (!string.IsNullOrEmpty(scenario.Description))
            {
                // The author's nickname comes first, and a non-empty description goes on the next
                // line after it.
                m_DescText.text += "\n" + CTextTools.PerformTextMagic(scenario.Description);
            }


            m_BcgRawImage.texture = GetImageTexture();
            m_BcgImage.enabled = false;

            m_FavoriteButton.interactable = false;

            AdjustImageSize();

            RefreshNavigation();

            m_RenameButton.interactable = false;
        }

        void RefreshNavigation()
        {
            List<Button> activeButtons = new List<Button>();

            foreach (var but in m_TopButtons)
            {
                if (but.gameObject.activeInHierarchy)
                {
                    activeButtons.Add(but);
                }
            }

            // Each top button's up-navigation points to the button before it, and the last
            // button's down-navigation points to the close button. The first button's up and the
            // other buttons' down links are left unchanged.
            for (int i = 0; i < m_TopButtons.Length; i++)
            {
                if (i > 0)
                {
                    var nav = m_TopButtons[i].navigation;
                    nav.selectOnUp = m_TopButtons[i - 1];
                    m_TopButtons[i].navigation = nav;
                }
                if (i == m_TopButtons.Length - 1)
                {
                    var nav = m_TopButtons[i].navigation;
                    nav.selectOnDown = m_CloseButton;
                    m_TopButtons[i].navigation = nav;
                }
            }
        }

        void AdjustImageSize()
        {
        }

        void Update()
        {
            // The flag is cleared after the first Update, so only a right-click on that first
            // frame is ignored.
            if (!m_FirstFrameAfterOpening && Input.GetMouseButtonDown(1))
            {
                OnClose();
            }
            m_FirstFrameAfterOpening = false;
        }

        bool InputSink.ProcessInput(FrameInput input)
        {
            // Returning false means this panel does not consume any frame input.
            return false;
        }

        bool InputSink.HasCursor
        {
            get { return true; }
        }

        void InputSink.OnFocusChange(InputSinkFocusChange change)
        {
        }

        public void OnClose()
        {
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnRemove()
        {
            string txt = string.Empty;
            if (m_Game != null)
            {
                txt = m_Game.mName + "\n\n" + LanguageManager.Instance.GetTextValue("gui.generalConfirmPanel.deleteSelectedGame", false);
            }
            else
            {
                txt = m_Scenario.Name + "\n\n" + LanguageManager.Instance.GetTextValue("gui.generalConfirmPanel.deleteSelectedScenario", false);
            }

            SceneManager.EnableGenConfirmPanel(true,
                txt,
                delegate()
                {
                    // Both callbacks restore this panel as the active panel, because the confirm
                    // panel had taken that role. Only the confirm path deletes.
                    CGUIPanel.s_ActivePanel = this;
                    Remove();

                },
                delegate { CGUIPanel.s_ActivePanel = this; });
        }

        void Remove()
        {
            if (m_Scenario != null)
            {
                YSaveManager.Instance.DeleteSave(m_Scenario);
            }
            else
            {
                YSaveManager.Instance.DeleteSave(m_Game);
            }
            OnClose();
        }


        public void OnToggleFavorite()
        {
            // The flag is flipped and then saved with the unchanged name. This uses m_Game, which
            // is why the button is only interactable for games.
            m_Game.mIsFavorite = !m_Game.mIsFavorite;
            YSaveManager.Instance.ModifySave(m_Game, m_Game.mName, m_Game.mIsFavorite);
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnCopy()
        {
            if (m_Game != null)
            {
                YSaveManager.Instance.CloneSave(m_Game);
            }
            else
            {
                YSaveManager.Instance.CloneSave(m_Scenario);
            }
            OnClose();
        }

        public void OnShare()
        {
            OnClose();

            // When neither target yields a location, nothing is opened.
            SaveDataLocation loc = null;
            if (m_Game != null)
            {
                loc = YSaveManager.Instance.GetLocationOnDisk(m_Game);
            }
            else if (m_Scenario != null)
            {
                loc = YSaveManager.Instance.GetDataLocationOnDisk(m_Scenario);
            }

            if (loc != null)
            {
                // explorer.exe is given "/select," with the quoted path, which opens the
                // containing folder with the save selected. Disposing the Process object releases
                // the handle; it does not end Explorer.
                string args = "/select, \"" + loc.SavePath + "\"";
                using (Process p = new Process())
                {
                    p.StartInfo = new ProcessStartInfo("explorer.exe", args);
                    p.Start();
                }
            }
        }

        public void OnRename()
        {
            OnClose();

            // The rename panel is shown and then given the game to rename.
            g.PanelManager.ShowPanel(SceneManager.RenameGamePanel);
            SceneManager.RenameGamePanel.Init(m_Game);
        }

        Texture2D GetImageTexture()
        {
            // The preview is chosen in order: the game screenshot, then the scenario icon, then a
            // biome preview for exact-yland scenarios. For example, biome 3 loads
            // "GUI/ScenarioPreviews/Temperate". Any other world type or any biome outside 1 to 5
            // gives null.
            if (m_Game != null)
            {
                return m_Game.mScreenshot;
            }
            if (m_Scenario.mIcon != null)
            {
                return m_Scenario.mIcon;
            }

            var world = YSaveManager.Instance.GetScenarioSaveData(m_Scenario).LoadScenarioWorld();
            if (world.YlandDataType != ScenarioWorld.DataType.EXACT_YLAND)
            {
                return null;
            }

            int biome = (int)world.ExactYland.LoadSettings().mBiomeAreaID;
            var fileName = string.Empty;
            switch (biome)
            {
                case 1: fileName = "Arid"; break;
                case 2: fileName = "Tropical"; break;
                case 3: fileName = "Temperate"; break;
                case 4: fileName = "Arctic"; break;
                case 5: fileName = "Tundra"; break;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            return global::Base.Assets.AssetManager.Instance.Load("GUI/ScenarioPreviews/" + fileName) as Texture2D;
        }

        CStarterScene SceneManager
        {
            get
            {
                // The scene manager is looked up by object name the first time it is needed and
                // cached after that.
                if (m_SceneManager == null)
                {
                    m_SceneManager = GameObject.Find("SceneManager").GetComponent<CStarterScene>();
                }
                return m_SceneManager;
            }
        }
    }
}
