/*
 * Shows the upgrade chosen on the workstation panel: its icon, name, hint text and one action
 * button that installs a candidate or uninstalls an installed upgrade. The Show methods record the
 * selection and whether it is installed, while the caller decides whether the button is enabled.
 * RefreshTexts rebuilds the labels from that state. Pressing the button calls AddUpgrade, which
 * forwards to the interaction panel and then clears the selection.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIWrkstUpgradeInfo : MonoBehaviour
    {
        public YGUISlotContentWrkstSelImprov m_ActiveItemContent;
        public Text m_ItemName;
        public Button m_AddUpgradeButton;
        public Text m_PrereqText;
        public Text m_NoUpgradeSelText;
        public Text m_ActionButtonText;

        /// <summary>
        /// m_SelectedProto and m_SelectedItem together say whether anything is selected; each Show
        /// overload sets one of them and nulls the other.
        /// </summary>
        private ItemPrototype m_SelectedProto;
        private Item m_SelectedItem;
        /// <summary>
        /// Chooses both the label texts and which action AddUpgrade performs.
        /// </summary>
        private bool m_SelectedInstalledUpgrade;

        public void ShowInstalledUpgrade(Item upgradeItem)
        {
            if(upgradeItem != null)
            {
                m_SelectedInstalledUpgrade = true;
                m_SelectedProto = null;
                m_SelectedItem = upgradeItem;
                m_ActiveItemContent.SetContent(upgradeItem.Prototype);
            }
            else
            {
                RemoveContent();
            }

            // Installed upgrades can always be removed, so the button is enabled for a selected
            // one regardless of prerequisites.
            m_AddUpgradeButton.interactable = upgradeItem != null; // remove

            RefreshTexts();
        }

        public void ShowUpgrade(Item item, bool canBeAdded = false)
        {
            if(item != null)
            {
                m_SelectedInstalledUpgrade = false;
                m_ActiveItemContent.SetContent(item.Prototype);
                m_SelectedItem = item;
                m_SelectedProto = null;
            }
            else
            {
                RemoveContent();
            }
            // Whether a candidate may be installed is decided by the caller and passed in as
            // canBeAdded.
            m_AddUpgradeButton.interactable = canBeAdded;

            RefreshTexts();
        }

        public void ShowUpgrade(ItemPrototype proto, bool canBeAdded = false)
        {
            if(proto != null)
            {
                m_SelectedInstalledUpgrade = false;
                m_ActiveItemContent.SetContent(proto);
                m_SelectedItem = null;
                m_SelectedProto = proto;
            }
            else
            {
                RemoveContent();
            }
            m_AddUpgradeButton.interactable = canBeAdded;
            RefreshTexts();
        }

        public void ClearUpgrade()
        {
            RemoveContent();
            RefreshTexts();
            // The button is disabled after the content is removed, so a cleared panel offers no
            // action.
            m_AddUpgradeButton.interactable = false;
        }

        void RefreshTexts()
        {
            LanguageManager lm = LanguageManager.Instance;
            // With no selection, the hint text tells the player to pick an upgrade and the name is
            // blanked.
            if (m_SelectedProto == null && m_SelectedItem == null)
            {
                m_PrereqText.text = lm.GetTextValue("gui.ingame.workstationPanel.upgradeSelectionHint");
                m_ItemName.text = string.Empty;
                m_NoUpgradeSelText.text = lm.GetTextValue("gui.ingame.workstationPanel.noUpgradeSelectUpgrade");
            }
            else
            {
                // The prerequisite hint and the button label switch between uninstall and install
                // wording.
                if(m_SelectedInstalledUpgrade)
                {
                    m_PrereqText.text = lm.GetTextValue("gui.ingame.workstationPanel.upgradeCanBeUninstalledHint");
                    m_ItemName.text = m_SelectedItem.NameTr;
                    m_NoUpgradeSelText.text = string.Empty;
                    m_ActionButtonText.text = lm.GetTextValue("gui.ingame.workstationPanel.uninstallUpgrade");
                }
                else
                {
                    m_PrereqText.text = lm.GetTextValue("gui.ingame.workstationPanel.canBeInstalled");
                    m_ItemName.text = m_SelectedItem.NameTr;
                    m_NoUpgradeSelText.text = string.Empty;
                    m_ActionButtonText.text = lm.GetTextValue("gui.ingame.workstationPanel.installUpgrade");
                }
            }
        }

        public void RemoveContent()
        {
            // m_SelectedInstalledUpgrade is left as it was; the next Show call sets it again.
            m_SelectedProto = null;
            m_SelectedItem = null;
            m_ActiveItemContent.RemoveContent();
            RefreshTexts();
        }

        public void AddUpgrade()
        {
            // The installed item is passed so the interaction panel knows which one to remove.
            if (m_SelectedInstalledUpgrade)
            {
                g.InteractionPanelGUI.RemoveUpgrade(m_SelectedItem);
            }
            else
            {
                // No item is passed here, so the interaction panel installs whatever upgrade it
                // has selected itself.
                g.InteractionPanelGUI.AddSelUpgrade();
            }
            // The panel is cleared right after the request, before any result comes back.
            ClearUpgrade();
        }
    }

}
