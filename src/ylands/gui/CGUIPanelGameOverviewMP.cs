/*
 * Keeps the multiplayer player limit and passphrase in static fields, so the values outlive any
 * panel instance and can be read without a panel. Outside the starter scene, opening the panel
 * copies both values from the current game settings into the statics and the widgets. The slider
 * and input field handlers write edits back to the statics. OnMPSetup only acts in the starter
 * scene, where it asks the scene's CStarterScene component to enable the multiplayer overview
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ylands.gui
{
    public class CGUIPanelGameOverviewMP : CGUIPanel
    {
        CGUIPanel m_LoadOutPanel;
        /// <summary>
        /// Starts at 2 and is shared by every instance.
        /// </summary>
        static int TotalPlayersMax = 2;
        public Text m_PlayersCountText;
        public static string Passphrase = string.Empty;
        public Dropdown m_GameTypeDrop;
        public Slider m_PlayerCount;
        public InputField m_PassphraseInputField;
        [Space(10)]
        public Text m_GameTypeText;

        public static int GetMaxConcurrentPlayersSetting()
        {
            // Never below 2: a stored 1 reports 2.
            return Mathf.Max(TotalPlayersMax, 2);
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);
            if (open)
            {
                if (!g.IsInStarterScene)
                {
                    // Chained assignment: the settings value is stored in the static first, then
                    // given to the slider.
                    m_PlayerCount.value = TotalPlayersMax = g.GameState.Settings.mMaxConcurrentPlayers;
                    m_PassphraseInputField.text = Passphrase = g.GameState.Settings.mMpPassword;
                }
                SetDropDownValues();
                RefreshLoadOuts();
                RefreshPlayerCountText();
            }
        }

        void RefreshLoadOuts()
        {
        }

        void SetDropDownValues()
        {
            throw new System.Exception("obsolete");
        }

        void RefreshGameTypeText()
        {
            Debug.LogError("obsolete");
        }

        // button
        public void OnDonePressed(bool next = true)
        {
            throw new System.Exception("unused panel");
        }

        public void OnClientSetCustomLoadoutPress()
        {
            // Shows whatever panel was assigned through LoadOutPanel.
            g.PanelManager.ShowPanel(this.LoadOutPanel);
            RefreshGameTypeText();

        }

        public void OnLoadOutChangeClient()
        {
            RefreshLoadOuts();
            RefreshGameTypeText();
        }

        public void OnPassphraseChange()
        {
            Passphrase = m_PassphraseInputField.text;
        }

        public void OnPlayerCountChange()
        {
            // Truncates rather than rounds, so a slider value of 3.9 stores 3.
            TotalPlayersMax = (int)m_PlayerCount.value;

            RefreshPlayerCountText();
        }

        void RefreshPlayerCountText()
        {
            m_PlayersCountText.text = TotalPlayersMax.ToString();
        }

        public void OnMPSetup()
        {
            if (g.IsInStarterScene)
            {
                // CGUIPanelGameOverviewMP is not attached to the starter scene.
                GameObject.Find("SceneManager").GetComponent<CStarterScene>().EnableGameOverviewPanelMP(true);
            }
        }


        public CGUIPanel LoadOutPanel
        {
            get
            {
                return m_LoadOutPanel;
            }
            set
            {
                m_LoadOutPanel = value;
            }
        }
    }
}
