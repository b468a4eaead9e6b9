/*
 * Switches the placer, copy-paster and wire-putter modes to match the local player's active hotbar
 * slot. The component stays disabled until the game is ready and a player exists. OnPlayerChanged
 * then moves the hotbar-change subscription from the old player to the new one and re-evaluates
 * the slot at once. LateUpdate re-evaluates whenever a GUI panel opens or closes. Each evaluation
 * first turns all three modes off and, while a panel is shown, leaves them off.
 */
using System;
using UnityEngine;

using ylands;

namespace ylands
{
	public class UiSpecialInteractionModes : MonoBehaviour
	{
		/// <summary>
		/// Set by other code before a hotbar change caused by cycling variants; the next handler
		/// call skips mode switching and resets it.
		/// </summary>
		public static bool	HotbarChangedByCyclingVariants = false;

		Player _player;
		bool _panelShownLastFrame;
		
		private void OnGameReady()
		{
			LocalCallbacks.OnPlayerChange += OnPlayerChanged;

			this.OnPlayerChanged(null, g.Player);
		}
		
		private void Start() 
		{
			this.enabled = false; // wait until the player changes

			if(g.IsGameReady)
			{
				OnGameReady();
			}
			else
			{
				g.OnGameReady += this.OnGameReady;
			}
		}

		private void OnDestroy()
		{
			g.OnGameReady -= this.OnGameReady;
			// Unsubscribing handlers that were never added has no effect, so this is valid even if
			// OnGameReady never ran.
			LocalCallbacks.OnPlayerChange -= OnPlayerChanged;

			if(_player != null)
			{
				_player.Callbacks.OnActiveHotbarSlotChange -= HandleActiveHotbarSlotChange;
				_player = null;
			}
		}

		void LateUpdate()
		{
			// LateUpdate only runs while enabled, which OnPlayerChanged ties to having a player,
			// so the handler below always sees a non-null _player here.
			bool isPanelShown = (ylands.gui.g.PanelManager.Current != null);
			if (isPanelShown != this._panelShownLastFrame)
			{
				HandleActiveHotbarSlotChange();
			}
			this._panelShownLastFrame = isPanelShown;
		}
	
		void OnPlayerChanged(Player oldPlayer, Player newPlayer)
		{
			if(oldPlayer != null)
			{
				oldPlayer.Callbacks.OnActiveHotbarSlotChange -= HandleActiveHotbarSlotChange;
			}
			
			_player = newPlayer;
			
			if(newPlayer != null)
			{
				newPlayer.Callbacks.OnActiveHotbarSlotChange += HandleActiveHotbarSlotChange;
				HandleActiveHotbarSlotChange();
			}
			
			this.enabled = _player != null;
		}

		void HandleActiveHotbarSlotChange()
		{
			HotbarSlotData data = _player.GetActiveHotbarSlot();

			// cancel modes that are no longer occurring
			if(!HotbarChangedByCyclingVariants)
			{
				// All modes are turned off first, so at most one mode is re-enabled below.
				g.Placer.Disable();
				g.CopyPaster.Disable();
				g.WirePutter.Disable();

				if (ylands.gui.g.PanelManager.Current != null)
					return;

				// is placer freely placing anything?
				switch(data.Type)
				{
				case HotbarSlotContentType.ITEM:
					Item item = data.Item;

					// Building materials, placed items and traps go to the placer before the
					// blueprint and wire checks. An item matching several classes therefore always
					// opens the placer.
					if(ItemUtils.IsClass(item, KnownTags.BuildingMaterials) 
					|| ItemUtils.IsClass(item, KnownTags.PlacedItem)
					|| ItemUtils.IsClass(item, KnownTags.Trap))
					{
						g.Placer.Enable(new ItemBusinessLogic(item));
					}
					else if(ItemUtils.IsClass(item, KnownTags.Blueprint))
					{
						g.CopyPaster.Enable(item, false);
					}
					else if(item.Prototype.AttackOverrideAction.Prototype is YPutWireAction && !item.IsBroken)
					{
						g.WirePutter.Enable(item);
					}
					break;
				case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
					g.Placer.Enable(new EntityBusinessLogic(data.Link.Prototype, data.Variant, false));
					break;
				case HotbarSlotContentType.CUBE_ENTITY:
					g.Placer.Enable(new EntityBusinessLogic(data.Entity, data.Variant, false));
					break;
				case HotbarSlotContentType.CUBE_ANIMAL:
					g.Placer.Enable(new AnimalBusinessLogic(data.Animal, data.Variant));
					break;
				case HotbarSlotContentType.CUBE_VEHICLE:
					g.Placer.Enable(new VehicleBusinessLogic(data.Vehicle, data.Variant));
					break;
				case HotbarSlotContentType.RECIPE:
					g.Placer.Enable(new CraftInPlaceBusinessLogic(data.Recipe, true));
					break;
                case HotbarSlotContentType.EMPTY:
                    break;
                default:
					CDebug.UnhandledCase(data.Type);
					break;
				}
			}
			else
			{
				// Do nothing, this was a change made by cycling variants
				HotbarChangedByCyclingVariants = false;
			}
		}
	}
}
