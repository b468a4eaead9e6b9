/*
 * Drives the floating focused-item text from game events. Start waits until g.Focusables exists
 * and then subscribes to focus, energy-port, HUD-visibility, panel-toggle, loot-response,
 * inventory-add and panel-manager events. Most handlers end in the YGUIFloatItemText singleton's
 * Show, Hide or Refresh. Show passes the text on only after a chain of player and HUD checks. Two
 * flags tie this to player actions: an owned-item action blocks Show, and an action aimed at an
 * entity makes the preview sticky, which blocks Hide until the action ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIFocusedItemPreview : MonoBehaviour
	{

		public YGUISlotContentFocusedItemPreview m_Slot;
		/// <summary>
		/// Read by HandleOverlayingPanelActive and RefreshEnergyIcons; the latter clears the energy
		/// UI and returns while this is false.
		/// </summary>
		private bool m_IsActive;
		/// <summary>
		/// Reset to default by ForceRefresh; RefreshFocus shows its entity in m_Slot only when it
		/// is not empty.
		/// </summary>
		private Focusable m_LastFocused;

		public Image[] m_EnergyIcons;
		public Text m_LinkerText;
		public Text m_ExtraText;
		public Text[] m_EnergyNumericTexts;
		public Image[] m_EnergyNumericImages;

		/// <summary>
		/// Set by the first iteration of an action with an unspecified target and cleared in
		/// _ActionEnd; Show returns early while it is true.
		/// </summary>
		private bool m_ActionWithOwnedItemInProgress;

		/// <summary>
		/// Set when an action targets an entity; Hide does nothing while it is true, and _ActionEnd
		/// clears it.
		/// </summary>
		private bool _sticky;

		private Color m_EnergyIconColorGenerating = Color.yellow;
		private Color m_EnergyIconColorUsing = Color.green;
		/// <summary>
		/// Black at 35% alpha, used for the second energy icon, which shows the energy needed.
		/// </summary>
		private Color m_EnergyIconColorNeeded = new Color(0f, 0f, 0f, 0.35f);

		/// <summary>
		/// Polls once per frame because the focus subscription below needs g.Focusables to be
		/// non-null.
		/// </summary>
		IEnumerator Start()
		{

            while (g.Focusables == null)
            {
                yield return null;
            }

            g.Focusables.OnFocusChanged += HandleFocusChanged;
	        LocalCallbacks.OnEnergyPortSelectionChanged += HandleEnergyPortChanged;
	        LocalCallbacks.OnFocusedItemStateMinorStateChange += HandleFocusedItemMinorChange;

            YGUICanvas.OnGUIVisibiliteChanged += HandleGUIVisChange;
	        YGUICanvas.OnCharPanelToggled += HandleOverlayingPanelActive;
	        YGUICanvas.OnIngamePanelToggled += HandleOverlayingPanelActive;
	        YGUICanvas.OnInteractionPanelToggled += HandleOverlayingPanelActive;
	        YGUICanvas.OnItemPreviewPanelToggled += HandleOverlayingPanelActive;
	        YGUICanvas.OnSettingPanelToggled += HandleOverlayingPanelActive;
	        YGUICanvas.OnPotionMakingPanelToggled += HandleOverlayingPanelActive;
	        YGUICanvas.OnDyeingPanelToggled += HandleOverlayingPanelActive;
	        YGUICanvas.OnTrialPanelToggled += HandleOverlayingPanelActive;
		    YGUICanvas.OnGameLogicPanelToggled += HandleOverlayingPanelActive;

	        // Loot responses and inventory additions both lead to a refresh of what is shown.
	        WorldUpdateSubscription.Subscribe<CmdLootEntity.DelayedResponse>(HandleInstantActionDone);
            LocalOnly<WuInventoryAdd>.Subscriptions += OnInvItemAdded;

            YGUIPanelManager.OnAllPanelsClosed += OnPanelsClosed;
	        YGUIPanelManager.OnFirstPanelOpened += OnPanelsOpened;

		    // Starts with every energy number, energy image and both hint labels disabled.
		    HideEnergyIcons();
		}

		/// <summary>
		/// Moves the action, hotbar and motion-type handlers from the previous player to the new
		/// one; either argument may be null.
		/// </summary>
		private void OnPlayerChanged(Player oldPlayer, Player newPlayer)
		{
			if ( oldPlayer != null )
			{
				oldPlayer.Callbacks.OnActStart  -= HandleActionStart;
				oldPlayer.Callbacks.OnActEnd -= HandleActionEnd;
				oldPlayer.Callbacks.OnActInterrupted -= HandleActionInterrupt;
				oldPlayer.Callbacks.OnActiveHotbarSlotChange -= OnHotbarChange;
				oldPlayer.Callbacks.OnMotionTypeChange -= OnMotionTypeChange;
			}

			if ( newPlayer != null )
			{
				newPlayer.Callbacks.OnActStart  += HandleActionStart;
				newPlayer.Callbacks.OnActEnd += HandleActionEnd;
				newPlayer.Callbacks.OnActInterrupted += HandleActionInterrupt;
				newPlayer.Callbacks.OnActiveHotbarSlotChange += OnHotbarChange;
				newPlayer.Callbacks.OnMotionTypeChange += OnMotionTypeChange;
			}
		}

		void OnDestroy()
		{
		    // Guarded because the object may be destroyed while Start is still waiting, before the
		    // focus subscription was made.
		    if (g.Focusables != null)
		        g.Focusables.OnFocusChanged -= HandleFocusChanged;

		    YGUICanvas.OnGUIVisibiliteChanged -= HandleGUIVisChange;
	        YGUICanvas.OnCharPanelToggled -= HandleOverlayingPanelActive;
	        YGUICanvas.OnInteractionPanelToggled -= HandleOverlayingPanelActive;
	        YGUICanvas.OnIngamePanelToggled -= HandleOverlayingPanelActive;
	        YGUICanvas.OnItemPreviewPanelToggled -= HandleOverlayingPanelActive;
	        YGUICanvas.OnSettingPanelToggled -= HandleOverlayingPanelActive;
	        YGUICanvas.OnPotionMakingPanelToggled -= HandleOverlayingPanelActive;
		    YGUICanvas.OnGameLogicPanelToggled -= HandleOverlayingPanelActive;
		    YGUICanvas.OnDyeingPanelToggled -= HandleOverlayingPanelActive;
	        YGUICanvas.OnTrialPanelToggled -= HandleOverlayingPanelActive;
            
            YGUIPanelManager.OnAllPanelsClosed -= OnPanelsClosed;
		    YGUIPanelManager.OnFirstPanelOpened -= OnPanelsOpened;

            WorldUpdateSubscription.Unsubscribe<CmdLootEntity.DelayedResponse>(HandleInstantActionDone);
            
			// The energy-port, minor-state and inventory-add handlers are removed only when
			// g.WithUi is set.
			if ( g.WithUi )
			{
				LocalCallbacks.OnEnergyPortSelectionChanged -= HandleEnergyPortChanged;
                LocalCallbacks.OnFocusedItemStateMinorStateChange -= HandleFocusedItemMinorChange;
                LocalOnly<WuInventoryAdd>.Subscriptions -= OnInvItemAdded;
			}
		}

		/// <summary>
		/// Only iteration 0 counts, so repeated iterations do not show the item again. The active
		/// item goes into m_Slot unless the HUD state is NothingVisible.
		/// </summary>
		private void HandleActionStart(ActionExecution ae, float a)
		{		    
			if(ae.Target.IsUnspecified && ae.CurrentIteration == 0)
			{
				m_ActionWithOwnedItemInProgress = true;
				if (g.YCanvasGUI.HUDVisState != YGUICanvas.EHUDState.NothingVisible)
				{
					m_Slot.ShowEntity(SlotGoKey.ForItem(ae.Player.ActiveItem), ae.Player.ActiveItem.Prototype);
				}
			}
		    else if (ae.Target.IsEntity)
		    {		        
		        _sticky = true;
		    }
		}

		private void HandleActionEnd(ActionExecution ae, float a)
		{
		    // For auto-repeating actions the end event leaves the flags set; only an interrupt
		    // clears them.
		    if (!ae.Action.Prototype.AutoRepeat)
		    {		        
		        _ActionEnd();
		    }
		}

		private void HandleActionInterrupt(ActionExecution ae, float a)
		{
		    _ActionEnd();
		}

	    private void _ActionEnd()
	    {
            m_ActionWithOwnedItemInProgress = false;
            // The coroutine waits one frame before it runs. By then _sticky has been cleared, so
            // its Hide call is not blocked.
            if (_sticky)
            {
                StartCoroutine(UpdateStickyFocusCoro());
                _sticky = false;
            }
	    }

        /// <summary>
        /// Hides when an overlaying panel opens while active. When a panel closes while inactive,
        /// it re-shows only if the player focus has an entity.
        /// </summary>
        private void HandleOverlayingPanelActive(bool ovrlPanelActive)
		{
			if ( ovrlPanelActive && m_IsActive )
			{				
				Hide();
			}
			else if ( !ovrlPanelActive && !m_IsActive )
			{
				var focus = CPlayerFocus.Instance.Focus.Entity;
				if ( focus != null)
				{				
					// The check uses the current player focus, but the stored m_LastFocused is
					// what gets shown.
					Show(m_LastFocused);
				}
			}
		}

        /// <summary>
        /// Refreshes at once and again two frames later.
        /// </summary>
        private void OnInvItemAdded(WuInventoryAdd a)
        {
            ForceRefresh();
            StartCoroutine(ForceRefreshDelayed());
        }

		private void OnHotbarChange()
		{
			ForceRefresh();
		}

		private void OnMotionTypeChange(MotionType old, MotionType current)
		{
			ForceRefresh();
		}

		void HandleFocusedItemMinorChange()
		{
			ForceRefresh();
		}

		IEnumerator UpdateStickyFocusCoro()
		{
		    yield return null;
		    var newFocus = CPlayerFocus.Instance.Focus;
		    if (newFocus.IsEmpty)
		    {		        
		        Hide();
		    }
		    else
            {		        
		        Show(newFocus);
		    }
		}

        /// <summary>
        /// The two yields delay the refresh by two frames.
        /// </summary>
        IEnumerator ForceRefreshDelayed()
        {
            yield return null;
            yield return null;
            ForceRefresh();
        }

		/// <summary>
		/// Does nothing when there is no focus. Otherwise it clears m_LastFocused, hides and shows
		/// again. Both steps are still subject to the sticky and Show guards.
		/// </summary>
		private void ForceRefresh()
		{
		    var focus = CPlayerFocus.Instance.Focus;
			if (!focus.IsEmpty)
			{
				m_LastFocused = default(Focusable);
				Hide();
				Show(focus);
			}
		}

		/// <summary>
		/// Refreshes the float text if the text's own last focus has an entity, and hides it
		/// otherwise. HandleInstantActionDone follows the same rule.
		/// </summary>
		private void HandleEnergyPortChanged()
		{
		    if (CSingleton<YGUIFloatItemText>.Instance.LastFocused.Entity != null)
		    {		        
                CSingleton<YGUIFloatItemText>.Instance.Refresh();
		    }
		    else
		    {		        
                CSingleton<YGUIFloatItemText>.Instance.Hide();
		    }
		}

		/// <summary>
		/// Talks to the float text directly and skips the guards in Show. It does not show again
		/// when the focus equals the text's last focus.
		/// </summary>
		private void HandleFocusChanged(Focusable focus)
		{
			if(focus.IsEmpty)
			{
				CSingleton<YGUIFloatItemText>.Instance.Hide();
			}
			else if(focus != CSingleton<YGUIFloatItemText>.Instance.LastFocused)
				CSingleton<YGUIFloatItemText>.Instance.Show(focus);
		}

		/// <summary>
		/// Only a GUI switch-off is handled here; switching the GUI back on does nothing.
		/// </summary>
		private void HandleGUIVisChange(bool GUIactive)
		{
			if(!GUIactive)
				CSingleton<YGUIFloatItemText>.Instance.Hide();
		}

		void OnPanelsClosed()
		{
			ForceRefresh();
		}

		void OnPanelsOpened()
		{

		}

        private void HandleInstantActionDone(CmdLootEntity.DelayedResponse resp)
        {
            if (CSingleton<YGUIFloatItemText>.Instance.LastFocused.Entity != null)
            {
                CSingleton<YGUIFloatItemText>.Instance.Refresh();
            }
            else
            {
                CSingleton<YGUIFloatItemText>.Instance.Hide();
            }

        }

		/// <summary>
		/// Returns without showing if there is no player, the HUD shows nothing, an owned-item
		/// action is running, the player cannot start an action, any panel is open, or the canvas
		/// is hidden.
		/// </summary>
		private void Show(Focusable focusable)
		{
            if (ylands.g.Player == null)
                return;

			if(g.YCanvasGUI.HUDVisState == YGUICanvas.EHUDState.NothingVisible)
				return;

			if(m_ActionWithOwnedItemInProgress)
				return;

			if (!ylands.g.Player.CanInitiateAction)
				return;

		    if (g.PanelManager.AnyPanelActive)
            {                
                return;
            }

		    if (!g.YCanvasGUI.IsVisible)
            {                
		        return;
		    }

		    var ent = focusable.Entity;

            // The float text receives the focusable even when it has no entity.
            CSingleton<YGUIFloatItemText>.Instance.Show(focusable);

		    if (ent == null)
		        return; // no entity focused
		}

        private void RefreshFocus()
	    {
			if (!m_LastFocused.IsEmpty)
			{
				m_Slot.ShowEntity(m_LastFocused.Entity);
			}
        }

        /// <summary>
        /// Shows energy data only when the component is active, the entity has an EnergyNetworkNode
        /// and the wire-placing mode is on. Values are truncated to int. For example, generated 5.8
        /// shows a yellow "5" with the generated hint. Generated 0.4 becomes 0, which counts as
        /// consuming: used 3 and needed 10 show a green "3" and a translucent "10".
        /// </summary>
        private void RefreshEnergyIcons(Entity entity)
		{

			HideEnergyIcons();
			m_LinkerText.enabled = false;
			m_ExtraText.enabled = false;

			EnergyNetworkNode node = entity != null ? entity.GetModule<EnergyNetworkNode>() : null;

			if (!m_IsActive || entity == null || node == null)
				return;
		    
			var putModeInst = CSingleton<CPutWireMode>.Instance;
			var l10n = LanguageManager.Instance;
            
			// Outside wire-placing mode, only the linker text is enabled.
			if (!putModeInst.IsActive)
			{

				m_LinkerText.enabled = true;
				return;
			}

			int gen		= (int)node.EnergyGenerated;
			int used	= (int)node.EnergyUsed;
			int need	= (int)node.EnergyNeeded;

			// Both numeric arrays need at least two elements for the consuming branch.
			m_EnergyNumericImages[0].gameObject.SetActive(true);
			m_EnergyNumericTexts[0].gameObject.SetActive(true);

			m_ExtraText.enabled = true;

			if(gen > 0)
			{
				m_ExtraText.text = l10n.GetTextValue("general.energyHint.energyGenerated", false);

				m_EnergyNumericImages[0].color = m_EnergyIconColorGenerating;
				m_EnergyNumericTexts[0].text = gen.ToString();
			}
			else
			{
				m_ExtraText.text = l10n.GetTextValue("general.energyHint.energyNeeded", false);

				m_EnergyNumericImages[0].color = m_EnergyIconColorUsing;
				m_EnergyNumericTexts[0].text = used.ToString();

				m_EnergyNumericImages[1].gameObject.SetActive(true);
				m_EnergyNumericImages[1].color = m_EnergyIconColorNeeded;
				m_EnergyNumericTexts[1].text = need.ToString();

				m_EnergyNumericTexts[1].gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Both arrays must be assigned, or the loops throw.
		/// </summary>
		private void HideEnergyIcons()
		{

			foreach(Text t in m_EnergyNumericTexts)
				t.gameObject.SetActive(false);
			foreach(Image i in m_EnergyNumericImages)
				i.gameObject.SetActive(false);

			m_LinkerText.enabled = false;
			m_ExtraText.enabled = false;
		}

		/// <summary>
		/// Any hide request is ignored while an entity-targeted action keeps the preview sticky.
		/// </summary>
		private void Hide()
		{
		    if (_sticky)
		        return;            

            CSingleton<YGUIFloatItemText>.Instance.Hide();
		}
	}
}
