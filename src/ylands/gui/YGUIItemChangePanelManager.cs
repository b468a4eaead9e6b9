/*
 * Listens for local inventory add, remove and count-change messages, turns each into a signed
 * count change, and shows one pooled panel per distinct item. Changes to the same item while its
 * panel is visible add to that panel's total and push its expiry to four unscaled seconds after
 * the latest change. LateUpdate returns expired panels to the pool and disables this component
 * once none are left; DisplayItemCountChange enables it again.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.net;

namespace ylands.gui {
	public class YGUIItemChangePanelManager : CSingleton<YGUIItemChangePanelManager>
	{
		public				GameObject				m_PanelPrefab;
		public				Transform				m_PanelParentTr;

		/// <summary>
		/// Compared against Time.unscaledTime, so pausing or changing the time scale does not
		/// shorten or lengthen the display.
		/// </summary>
		public const		float					kPanelShowDuration = 4f;

		/// <summary>
		/// Deactivated panels kept for reuse; AllocatePanel takes from here before instantiating a
		/// new prefab.
		/// </summary>
		private Stack<YGUIItemChangePanel>			_pooledPanels = new Stack<YGUIItemChangePanel>();
		private List<YGUIItemChangePanel>			_activePanels = new List<YGUIItemChangePanel>();
		
		private				void					Awake() 
													{
														SingletonInit(this, true, true);

														LocalOnly<WuInventoryAdd>.Subscriptions			+= OnInvItemAdded; 
														LocalOnly<WuItemCountChange>.Subscriptions		+= OnInvItemCountChanged;
														LocalOnly<WuInventoryRemove>.Subscriptions		+= OnInvItemRemoved;
														RefreshPos();
													}

		private				void					OnDestroy()
													{
														LocalOnly<WuInventoryAdd>.Subscriptions			-= OnInvItemAdded; 
														LocalOnly<WuItemCountChange>.Subscriptions		-= OnInvItemCountChanged;
														LocalOnly<WuInventoryRemove>.Subscriptions		-= OnInvItemRemoved;
														SingletonDestroy();
													}

		#region Listeners

		private				void					OnInvItemAdded(WuInventoryAdd wu)
													{
														// Moves within inventory management and equip
														// changes are not shown; any other cause shows the
														// whole added stack as a positive change.
														switch (wu.Cause)
														{
															case InventoryChangeCause.INVENTORY_MANAGEMENT:
															case InventoryChangeCause.EQUIP_CHANGE:
																return;
															default:
																DisplayItemCountChange(wu.AddedItem, wu.AddedItem.Count);
																break;
														}
													}

		private				void					OnInvItemRemoved(WuInventoryRemove wu)
													{
														switch (wu.Cause)
														{
															case InventoryChangeCause.INVENTORY_MANAGEMENT:
															case InventoryChangeCause.EQUIP_CHANGE:
																return;
															default:
																// Negated count before removal; for example,
																// removing a stack of 5 shows as -5.
																DisplayItemCountChange(wu.RemovedItem, -wu.ItemCountBeforeRemoval);
																break;
														}
													}

		private				void					OnInvItemCountChanged(WuItemCountChange wu)
													{
														switch (wu.Cause)
														{
															case ItemCountChangeCause.ContainerManagement:
																return;
															default:
																// For example, going from 3 to 7 shows +4 and going
																// from 7 to 3 shows -4.
																DisplayItemCountChange(wu.Item, wu.NewCount - wu.OldCount);
																break;
														}
													}

		#endregion
		
		private				void					RefreshPos()
													{
														var rt = gameObject.GetComponent<RectTransform>();
														
														// refresh screen ratio
														var aspect = (float) Screen.height / Screen.width;
														var pos = rt.anchoredPosition3D;
														
														// handling little bit narrow screens
														if (aspect >= 0.7f)
														{
															pos.y = 110f;
														}
														else
														{
															pos.y = 5f;
														}
														
														rt.anchoredPosition3D = pos;
													}
		
		/// <summary>
		/// Items match on prototype. For mutable prototypes the entities' variant descriptors also
		/// have to be equal, so different variants get separate panels.
		/// </summary>
		private static		bool					IsTheSameItem(Item first, Item second)
													{
														if (first.Prototype != second.Prototype)
														{
															return false;
														}
														
														if (first.Prototype.IsMutable)
														{
															return EntityUtility.GetVariantDescriptor(first.Entity).Equals(EntityUtility.GetVariantDescriptor(second.Entity));
														}
														
														return true;
													}
		
		private				void					DisplayItemCountChange(Item item, int delta)
													{
														// Nothing is shown or accumulated while the HUD is
														// fully hidden.
														if (g.YCanvasGUI.HUDVisState == YGUICanvas.EHUDState.NothingVisible)
														{
															return;
														}

														// try to find an existing panel
														YGUIItemChangePanel panel = null;
														for (int i = 0; i < _activePanels.Count; i++)
														{
															if (IsTheSameItem(_activePanels[i].Item, item))
															{
																panel = _activePanels[i];
																break;
															}
														}
														
														// No panel for this item is active, so a pooled or
														// new panel is set up with a zero total.
														if (panel.IsNull())
														{
															panel = AllocatePanel();
															panel.Initialize(item);
															
															_activePanels.Add(panel);
															
															panel.gameObject.SetActive(true);

															// Turns LateUpdate back on; it disables itself when
															// the last panel expires.
															enabled = true;
														}

														RefreshPos();

														// For example, +2 then +3 within the window shows
														// "5x"; +2 then -2 gives 0, which shows the out
														// arrow and the bare name.
														panel.AccumulatedDelta += delta;
														panel.tExpire = Time.unscaledTime + kPanelShowDuration;
														
														panel.SetDeltaIndicator(panel.AccumulatedDelta);
														panel.ShowPopAnimation();
														// The most recently changed item moves to the top of
														// the sibling order.
														panel.transform.SetAsFirstSibling();
													}
		
		private				YGUIItemChangePanel		AllocatePanel()
													{
														// A pooled panel is already parented under
														// m_PanelParentTr, so only new panels need the
														// parent and transform reset below.
														if (_pooledPanels.Count > 0)
														{
															return _pooledPanels.Pop();
														}
														
														var panelGo = Instantiate(m_PanelPrefab);
														panelGo.transform.SetParent(m_PanelParentTr, false);
														panelGo.transform.localPosition = Vector3.zero;
														panelGo.transform.localScale = Vector3.one;
														
														return panelGo.GetComponent<YGUIItemChangePanel>();
													}

		private				void					FreePanel(YGUIItemChangePanel panel)
													{
														_pooledPanels.Push(panel);
													}
		
		// hide all panels that have expired
		private				void					LateUpdate() 
													{
														float now = Time.unscaledTime;
														
														// i is not advanced after a removal, so the element
														// that lands in slot i is checked on the next pass.
														for (int i = 0; i < _activePanels.Count; )
														{
															if (_activePanels[i].tExpire < now)
															{
																YGUIItemChangePanel panel = _activePanels[i];
																_activePanels.RemoveAtViaEndSwap(i);
																// Dropping the item reference lets a reused panel be
																// re-initialized cleanly.
																panel.Clear();
																panel.gameObject.SetActive(false);
																
																_pooledPanels.Push(panel);
															}
															else
															{
																++i;
															}
														}
														
														if (_activePanels.Count == 0)
														{
															enabled = false;
														}
													}
	}
}
