/*
 * Client-side setup panel that only lets the player pick a role. Setup stores the role list and
 * the Done and Cancel callbacks. Opening the panel rebuilds the role dropdown from that list, with
 * each option carrying its PlayerRole as payload, then selects the first option and shows its
 * description. Role reads and writes the selection through those payloads. The Done and Back
 * buttons pass the panel to the stored callbacks so the caller can read Role.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace ylands.gui
{
    public class CGUIPanelGameOverviewClient : CGUIPanel
    {
        /// <summary>
        /// Held only for the LoadOutPanel property.
        /// </summary>
        CGUIPanel m_LoadOutPanel;
        public GameObject[] m_StarterSceneOnly;
        public Dropdown m_GameTypeDrop;
        public Text m_DoneButtonText;
        public GameObject m_CancelButtonGo;
        public Text m_PlayerRole;
        [Space(10)]
        public Text m_GameTypeText;

        List<PlayerRole> _roles;

        System.Action<CGUIPanelGameOverviewClient> _onDone;
        System.Action<CGUIPanelGameOverviewClient> _onCancel;

        public PlayerRole Role
        {
            get
            {
                // Returns the PlayerRole object attached to the selected option, not its index.
                return DropdownUtility.GetValuePayload<PlayerRole>(m_GameTypeDrop);
            }
            set
            {
                // Selects the option whose payload matches the given role.
                m_GameTypeDrop.value = DropdownUtility.FindOptionByPayload<PlayerRole>(m_GameTypeDrop, value);
            }
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);
            if (open)
            {
                SetDropDownValues();
                SetDoneButtonText();
                SetCancelButton();
                RefreshRoleText();
            }
        }

        void SetCancelButton()
        {
            // The cancel button is shown on every open, whatever the scene.
            m_CancelButtonGo.SetActive(true);
        }

        void SetDoneButtonText()
        {
        }

        void RefreshRoleText()
        {
            m_PlayerRole.text = string.Empty;
        }

        void RefreshLoadOuts()
        {
        }

        void SetDropDownValues()
        {
            m_GameTypeDrop.options.Clear();
            // Needs Setup to have run first, since _roles is read here. The list also needs at
            // least one entry, because RefreshGameTypeText then reads the role at index 0.
            for (int i = 0; i < _roles.Count; i++)
            {
                m_GameTypeDrop.options.Add(DropdownUtility.CreateOption(
                    CTextTools.PerformTextMagic(_roles[i].Name),
                    _roles[i]));
            }
            m_GameTypeDrop.value = 0;
            DropdownUtility.MatchCaptionTextToSelection(m_GameTypeDrop);
            RefreshGameTypeText();
        }

        void RefreshGameTypeText()
        {
            // Reads the description from the selected option's payload rather than indexing
            // _roles.
            m_GameTypeText.text = CTextTools.PerformTextMagic(Role.Description);
        }

        public void Setup(
            List<PlayerRole> roles,
            System.Action<CGUIPanelGameOverviewClient> onDone,
            System.Action<CGUIPanelGameOverviewClient> onCancel)
        {
            _roles = roles;
            _onDone = onDone;
            _onCancel = onCancel;
        }

        // button
        public void OnDonePressed(bool next = true)
        {
            _onDone(this);
        }

        // button
        public void OnBackPressed()
        {
            _onCancel(this);
        }

        private void ToggleStarterSceneOnlies(bool enable)
        {
            foreach (var go in m_StarterSceneOnly) CTools.ToggleGUIObject(go, enable);
        }


        public void OnPlayerRoleChange()
        {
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
