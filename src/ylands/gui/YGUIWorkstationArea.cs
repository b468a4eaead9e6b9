/*
 * Drives the workstation panel: Show binds a workstation, subscribes to world updates about
 * upgrades, jobs, stash claims and entity destruction, and fills the grids and hints. Deactivating
 * the object, which Hide does, triggers OnDisable and removes those subscriptions. Player actions
 * fire commands and refresh only the hints at once; the grids refresh when the matching world
 * update reports a change to the shown workstation. RefreshHints dims each section and sets its
 * hint text from the installed upgrades and the current contents of the content grid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIWorkstationArea : MonoBehaviour
    {
        public YGUIWrkstUpgradeInfo m_UpgradeInfo;
        public YGUISlotGridWrkstContent m_ContentGrid;
        public YGUISlotGridWrkstImprov m_ImprovGrid;
        public Text m_WorkstationName;
        bool m_IsActive = false;
        /// <summary>
        /// Set in Show from the workstation model and used only to pick the hint text when nothing
        /// is installed.
        /// </summary>
        bool m_UpgradesAvailable;
        public YGUICraftingOutput m_CraftingOutput;
        public CanvasGroup m_ContentCanvasGroup, m_ImprovsCanvasGroup;
        public Text m_ImprovsHintText, m_ContentHintText;
        public Button m_TakeAllButton;

        /// <summary>
        /// Set by Show and not cleared by Hide; most methods below dereference it, so Show must
        /// come first.
        /// </summary>
        public WorkstationModule ActiveWorkstation { get; private set; }

        bool m_Inited = false;
        private Item m_ActiveInventoryItemUpgrade;

        private void Init()
        {
            m_Inited = true;
        }

        public void Show(WorkstationModule workstation)
        {
            m_IsActive = true;
            gameObject.SetActive(true);

            m_WorkstationName.text = workstation.Model.Name.ToUpper();

            ActiveWorkstation = workstation;
            if (!m_Inited)
            {
                Init();
            }

            m_CraftingOutput.ActiveWorkstation = ActiveWorkstation;
            // A null or zero-length Upgrades array counts as no upgrades available.
            m_UpgradesAvailable = workstation.Model.Upgrades != null && workstation.Model.Upgrades.Length > 0;

            // Each of these is undone in ClearCallbacks when the object is disabled.
            WorldUpdateSubscription.Subscribe<WuEntityDestroy>(OnWorkstationDestroyed);
            WorldUpdateSubscription.Subscribe<WuWorkstationUpgradeMod>(OnUpgradeMod);
            WorldUpdateSubscription.Subscribe<CmdWorkstationUpgradeMod.Response>(OnUpgradeModSelf);
            WorldUpdateSubscription.Subscribe<WuWorkstationJobStarted>(OnJobStarted);
            WorldUpdateSubscription.Subscribe<WuWorkstationJobCompleted>(OnJobFinished);
            WorldUpdateSubscription.Subscribe<WuWorkstationStashItemRemoved>(OnStashItemClaimed);

            RefreshInstalledUpgradesGrid();
            RefreshContentGrid();
            RefreshHints();
            // The delayed refresh waits two frames before recomputing the hints.
            StartCoroutine(RefreshHintsDelayed()); // one more refresh for the inventory to refresh the capacity
        }

        private void OnDestroy()
        {
        }

        private void ClearCallbacks()
        {
            WorldUpdateSubscription.Unsubscribe<WuEntityDestroy>(OnWorkstationDestroyed);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationUpgradeMod>(OnUpgradeMod);
            WorldUpdateSubscription.Unsubscribe<CmdWorkstationUpgradeMod.Response>(OnUpgradeModSelf);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationJobStarted>(OnJobStarted);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationJobCompleted>(OnJobFinished);
            WorldUpdateSubscription.Unsubscribe<WuWorkstationStashItemRemoved>(OnStashItemClaimed);
        }

        private void OnDisable()
        {
            // Unity calls this when the object becomes inactive, including Hide's
            // SetActive(false), so each Show's subscriptions end there.
            ClearCallbacks();
        }

        private void OnDisabled()
        {
            ClearCallbacks();
        }

        public void Hide()
        {
            m_IsActive = false;
            gameObject.SetActive(false);
        }

        public void AddUpgrade(Item item)
        {
            if (item == null)
            {
                return;
            }

            // Only the command is sent here; the grids change when the resulting
            // WuWorkstationUpgradeMod arrives and OnUpgradeMod refreshes them.
            CmdWorkstationUpgradeMod.FireAdd(ActiveWorkstation, item);
            RefreshHints();
        }

        public void RemoveUpgrade(Item item)
        {
            if (item == null)
            {
                return;
            }

            CmdWorkstationUpgradeMod.FireRemove(ActiveWorkstation, item);
            RefreshHints();
        }

        public void GetContentItem(Item item)
        {
            if (item == null)
            {
                return;
            }

            // Requests the claim from the server; the grid updates through OnStashItemClaimed.
            CmdWorkstationClaimStashItem.Fire(ActiveWorkstation, item);
            RefreshHints();
        }

        IEnumerator RefreshHintsDelayed()
        {
            yield return null;
            yield return null;
            RefreshHints();
        }

        public void RefreshHints()
        {
            // ActiveWorkstation is null until the first Show, and the checks below dereference it.
            if (ActiveWorkstation == null)
            {
                return;
            }

            YGUICharPanel charPanel = g.CharPanel;

            // In the catalog (build) mode the improvement grid is always shown at full alpha.
            // Outside it, the grid is only dimmed (alpha 0.15) while nothing is installed.
            if (charPanel.CurrentMode != YGUICharPanel.EMode.CATALOG && !IsAnyImprovementInstalled())
            {
                m_ImprovsCanvasGroup.alpha = 0.15f;
                m_ImprovsHintText.enabled = true;

                // The hint says either that this workstation takes no upgrades or where to find
                // them in the inventory.
                if(!m_UpgradesAvailable)
                {
                    m_ImprovsHintText.text = g.LangManager.GetTextValue("gui.ingame.noUpgradePossible");
                }
                else
                {
                    m_ImprovsHintText.text = g.LangManager.GetTextValue("gui.ingame.upgradeLocatedAtInv");
                }
            }
            else
            {
                m_ImprovsCanvasGroup.alpha = 1f;
                m_ImprovsHintText.enabled = false;
            }

            // The content section is dimmed when every slot in the content grid is empty,
            // including when the grid has no slots.
            if (!DoesContentExist())
            {
                m_ContentCanvasGroup.alpha = 0.15f;
                m_ContentHintText.enabled = true;
                m_ContentHintText.text = g.LangManager.GetTextValue("gui.ingame.workstationContentHint");
            }
            else
            {
                m_ContentCanvasGroup.alpha = 1f;
                m_ContentHintText.enabled = false;
            }

            // Take All is enabled only if at least one slot has a non-null NonPendingContent.
            m_TakeAllButton.interactable = CanAnyContentBeTaken();
        }

        public void RefreshPanel()
        {
            RefreshInstalledUpgradesGrid();
            RefreshContentGrid();
        }

        void RefreshInstalledUpgradesGrid()
        {
            m_ImprovGrid.Populate(0.0f);
        }

        void RefreshContentGrid()
        {
            // The content grid is activated if needed before being populated.
            if (!m_ContentGrid.gameObject.activeInHierarchy)
            {
                m_ContentGrid.gameObject.SetActive(true);
            }
            m_ContentGrid.Populate(0.0f);
        }

        bool CanAddUpgrade(ItemPrototype prot)
        {
            int reqSlotCount;
            int freeSlotCount;
            // The slot counts are required out parameters but are discarded; only the yes/no
            // answer is used.
            return ActiveWorkstation.CanAddUpgrade(prot, out reqSlotCount, out freeSlotCount);
        }

        bool CanAddUpgrade(Item item)
        {
            if(item == null)
            {
                return false;
            }
            return CanAddUpgrade(item.Prototype);
        }

        bool IsAnyImprovementInstalled()
        {
            // A null Upgrades collection counts as nothing installed.
            return ActiveWorkstation.Upgrades != null && ActiveWorkstation.Upgrades.Count > 0;
        }

        bool DoesContentExist()
        {
            foreach (YGUISlot slot in m_ContentGrid.Slots)
            {
                if (!slot.Content.IsEmpty)
                {
                    return true;
                }
            }
            return false;
        }

        bool CanAnyContentBeTaken()
        {
            foreach (YGUISlot slot in m_ContentGrid.Slots)
            {
                // Every content slot must hold a YGUISlotContentWrkstContent; any other content
                // type makes this cast throw.
                var c = ((YGUISlotContentWrkstContent)slot.Content).NonPendingContent;
                if(c != null)
                {
                    return true;
                }
            }
            return false;
        }

        public void SelectInstalledUpgrade(Item upgradeItem)
        {
            m_UpgradeInfo.ShowInstalledUpgrade(upgradeItem);
        }

        private void OnUpgradeModSelf(CmdWorkstationUpgradeMod.Response respose)
        {
            LanguageManager langM = LanguageManager.Instance;

            // A chat message appears only for a successful response that still has the local
            // upgrade item; failures are silent.
            if (respose.Result == CmdWorkstationUpgradeMod.RC.OK)
            {
                Item upgradeItem = respose.Command.IssuerLocalItem;
                if (upgradeItem != null)
                {
                    if (respose.Command.bAdd)
                    {
                        CChat.Info(langM.GetTextValue("general.message.upgradeInstalled") + ": " + upgradeItem.NameTr);
                    }
                    else
                    {
                        CChat.Info(langM.GetTextValue("general.message.upgradeRemove") + ": " + upgradeItem.NameTr);
                    }
                }
            }
        }

        private void RefreshPanelIfFocus(Yuid workstationModule)
        {
            // The grids are rebuilt only for updates about the shown workstation, but hints are
            // recomputed for any.
            if (ActiveWorkstation != null && ActiveWorkstation.Uid == workstationModule)
            {
                RefreshPanel();
            }
            RefreshHints();
        }

        private void OnUpgradeMod(WuWorkstationUpgradeMod wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
            RefreshHints();
        }

        private void OnWorkstationDestroyed(WuEntityDestroy wu)
        {
            // Compares against the workstation's entity uid, because destroy updates identify
            // entities rather than modules.
            if (ActiveWorkstation != null && wu._entityId == ActiveWorkstation.Entity.Uid)
            {
                Hide();
            }
        }

        private void OnJobStarted(WuWorkstationJobStarted wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
            RefreshHints();
        }

        private void OnJobFinished(WuWorkstationJobCompleted wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
            RefreshHints();
        }

        private void OnStashItemClaimed(WuWorkstationStashItemRemoved wu)
        {
            RefreshPanelIfFocus(wu.WorkstationModule);
            RefreshHints();
        }

        public bool IsActive { get => m_IsActive; }

        public void TakeAllContentPressed()
        {
            // No local refresh follows; the grid updates as WuWorkstationStashItemRemoved updates
            // arrive.
            CmdWorkstationClaimStashItem.FireClaimAll(ActiveWorkstation);
        }

        public bool HasFreeSpace()
        {
            // True as soon as one slot is empty; a grid with no slots reports no free space.
            foreach (YGUISlot slot in m_ContentGrid.Slots)
            {
                if (slot.Content.IsEmpty)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
