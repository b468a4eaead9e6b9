/*
 * Shows one action's primary and secondary key bindings in the keybindings list and edits them.
 * The binding is read from the parent panel's EditedBindings, and a snapshot of its keys and
 * modifiers is taken as the baseline. Refresh writes both binding texts and colours in olive any
 * slot that differs from that baseline, and it also colours the action name when either slot
 * differs. Bind and RevertToDefault change the binding, write it back with EditedBindings.Set and
 * then refresh. Clicking a slot hands this entry to the keybinds config panel to capture a new
 * key.
 */
using GamepadInput;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIKeybindEntry : MonoBehaviour
    {
        public Text m_KeybName;
        public Text m_KeybControl1Name;
        public Text m_KeybControl2Name;

        /// <summary>
        /// These baselines are whatever the binding held at the last SetCurrBindsAsDefault call.
        /// They are not necessarily the game defaults.
        /// </summary>
        private AbstractKeyCode m_DefaultBindPrimary, _defaultSecondary;
        private KeybindKeyModifier _defaultPrimaryMod, _defaultSecondaryMod;
        private bool m_PrimaryChanged, m_SecondaryChanged;
        private string m_BindingName;

        private Keybind m_Keybind;
        private ActionTrigger m_Action;

        private CGUIPanelKeybindings _parentPanel;


        public ActionTrigger Action => m_Action;


        public void Init(CGUIPanelKeybindings panel, string bindingName, Keybind bind, ActionTrigger action)
        {
            _parentPanel = panel;
            // The uppercased name is shown as-is when no translation exists, and it is also the
            // source of the translation key.
            m_BindingName = bindingName.ToUpper();
            m_Action = action;
            AdjustToEditedBindings();
        }

        public void AdjustToEditedBindings()
        {
            // The order matters: fetch the binding, snapshot it, then refresh. Right after this
            // call both slots match the baseline and show uncoloured.
            m_Keybind = _parentPanel.EditedBindings.Get(m_Action);
            SetCurrBindsAsDefault();
            Refresh();
        }

        public void Refresh()
        {
            // Passing by ref lets the helper read the slot stored inside m_Keybind.
            m_PrimaryChanged = RefreshOneBindingText(m_KeybControl1Name, ref m_Keybind.Primary, m_DefaultBindPrimary, _defaultPrimaryMod);
            m_SecondaryChanged = RefreshOneBindingText(m_KeybControl2Name, ref m_Keybind.Secondary, _defaultSecondary, _defaultSecondaryMod);

            // The name colour follows m_PrimaryChanged and m_SecondaryChanged, which are set
            // from the results above.
            if ( m_PrimaryChanged || m_SecondaryChanged )
                m_KeybName.text = ("<color=olive>" + GetBindingNameTr() + "</color>");
            else
                m_KeybName.text = GetBindingNameTr();
        }


        /// <summary>
        /// The text is "modifier + key" when a modifier is set, otherwise just the key's name. A
        /// slot counts as changed when either its key or its modifier differs from the baseline,
        /// and a changed slot is wrapped in olive colour. The return value feeds the name colouring
        /// in Refresh.
        /// </summary>
        static bool RefreshOneBindingText(Text uiText, ref TrackedKeyState bind, AbstractKeyCode defaultKey, KeybindKeyModifier defaultMod)
        {

            string bindingText = null;
            if (bind.Modifier != KeybindKeyModifier.None)
            {
                var modKeyCode = bind.Modifier.KeyCode;
                bindingText = string.Format("{0} + {1}", GetRepName(modKeyCode), GetRepName(bind.Key));
            }
            else
            {
                bindingText = GetRepName(bind.Key);
            }

            string displayText = null;
            var primaryChanged = bind.Key != defaultKey
                           || bind.Modifier != defaultMod;

            if (primaryChanged)
            {
                displayText = string.Format("<color=olive>{0}</color>", bindingText);
            }
            else
            {
                displayText = bindingText;
            }
            uiText.text = displayText;
            return primaryChanged;
        }

        string GetBindingNameTr()
        {
            LanguageManager languageManager = LanguageManager.Instance;
            // For example, the name "JUMP HIGH" looks up "keybind.jump_high". A result that is
            // empty or shorter than two characters falls back to the uppercased name.
            var translatedValue = languageManager.GetTextValue("keybind." + m_BindingName.Replace(" ", "_").ToLower(), false);
            if (string.IsNullOrEmpty(translatedValue) || translatedValue.Length < 2)
            {
                return m_BindingName;
            }
            return translatedValue;
        }

        public void SetCurrBindsAsDefault()
        {
            m_DefaultBindPrimary = m_Keybind.Primary.Key;
            _defaultSecondary = m_Keybind.Secondary.Key;
            _defaultPrimaryMod = m_Keybind.Primary.Modifier;
            _defaultSecondaryMod = m_Keybind.Secondary.Modifier;
        }

        public void RevertToDefault()
        {
            // The baseline keys are written back to both slots and the binding is stored in
            // EditedBindings, so the slot texts lose their changed colour on Refresh.
            m_Keybind.Primary.Key = m_DefaultBindPrimary;
            m_Keybind.Secondary.Key = _defaultSecondary;
            _parentPanel.EditedBindings.Set(m_Action, m_Keybind, false);
            Refresh();
        }

        public void RevertToGameDefault()
        {
            // The binding is re-read from EditedBindings and becomes the new baseline, so after
            // this no slot counts as changed.
            m_Keybind = _parentPanel.EditedBindings.Get(m_Action);
            SetCurrBindsAsDefault();
            Refresh();
        }

        public bool Bind(AbstractKeyCode keycode, KeybindKeyModifier modifier, bool IsPrimary)
        {
            

            // Rebinding a slot to exactly the key and modifier it already has returns false and
            // changes nothing. Otherwise that slot is updated, stored in EditedBindings, the entry
            // refreshes, and true is returned.
            if (IsPrimary)
            {
                if (m_Keybind.Primary.Key == keycode
                    && m_Keybind.Primary.Modifier == modifier)
                {
                    // the same bind was applied twice
                    return false;
                }

                m_Keybind.Primary.Key = keycode;
                m_Keybind.Primary.Modifier = modifier;
            }
            else
            {
                if (m_Keybind.Secondary.Key == keycode
                    && m_Keybind.Secondary.Modifier == modifier)
                {
                    // the same bind was applied twice
                    return false;
                }

                m_Keybind.Secondary.Key = keycode;
                m_Keybind.Secondary.Modifier = modifier;
            }
            _parentPanel.EditedBindings.Set(m_Action, m_Keybind, false);
            Refresh();
           
           
            return true;
        }

        /// <summary>
        /// These names include only the key, without any modifier.
        /// </summary>
        public string NamePrimary => GetRepName(m_Keybind.Primary.Key);
        public string NameSecondary => GetRepName(m_Keybind.Secondary.Key);


        public void OnControlPressed(int idx)
        {
            if (ylands.g.IsInStarterScene)
            {
                // In the starter scene the config panels hang off the scene's SceneManager object.
                // Elsewhere they come from the in-game menu. An idx of 1 selects the primary slot.
                GameObject.Find("SceneManager").GetComponent<CStarterScene>().ConfigPanels.ConfigPanelKeybinds.InitKeybindChange(this, idx == 1);
            }
            else
            {
                g.Menu.ConfigPanels.ConfigPanelKeybinds.InitKeybindChange(this, idx == 1);
            }
        }

        private static string GetRepName(AbstractKeyCode key)
        {
            return key.GetRepName();
        }

        public string ActionName => m_BindingName;
    }
}
