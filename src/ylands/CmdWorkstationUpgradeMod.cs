/*
 * Adds or removes an upgrade item on a workstation module, run on the master for the issuing
 * player. FireAdd and FireRemove queue the command locally with the module id, the item id and the
 * direction. ExecuteMaster resolves both ids, sends the work to the add or remove path and fires
 * one Response with a result code. Each path reports the change to other machines through
 * WuWorkstationUpgradeMod, but only after the workstation state has changed. Read and Write
 * serialize the fields in the same order.
 */
using System;
using UnityEngine;

namespace ylands
{
	class CmdWorkstationUpgradeMod : ControlCommandBase<CmdWorkstationUpgradeMod>
	{
		public class Response : CommandResponseBase<CmdWorkstationUpgradeMod.Response, CmdWorkstationUpgradeMod, CmdWorkstationUpgradeMod.RC> {}

		public enum RC
		{
			INTERNAL_ERROR				= -1,
			OK							= 0,
			ALREADY_INSTALLED			= 1,
			WORKSTATION_BAD_STATE		= 2,
			NOT_ENOUGH_INVENTORY_SPACE	= 3,
		}

		public CmdWorkstationUpgradeMod() : base()
		{
		}

		private Yuid m_WorkstationModule;
		public Yuid WorkstationModule
		{
			get
			{
				return m_WorkstationModule;
			}
			private set
			{
				m_WorkstationModule = value;
			}
		}

		private Yuid m_ItemUid;
		public Yuid ItemUid
		{
			get
			{
				return m_ItemUid;
			}
			private set
			{
				m_ItemUid = value;
			}
		}

		// Only for preview
		public Item IssuerLocalItem;

		private bool m_bAdd;
		public bool bAdd
		{
			get
			{
				return m_bAdd;
			}
			private set
			{
				m_bAdd = value;
			}
		}

		// public instead of internal (takes place in other assemblies)
		public static void FireAdd(WorkstationModule entity, Item upgradeItem)
		{
			EnqueueLocal(new CmdWorkstationUpgradeMod
			             {
				             IssuerLocalItem = upgradeItem,
				             WorkstationModule = entity.Uid,
				             ItemUid = upgradeItem.Uid,
				             bAdd = true
			             } );
		}

		// public instead of internal (takes place in other assemblies)
		public static void FireRemove(WorkstationModule entity, Item upgradeItem)
		{
			EnqueueLocal(new CmdWorkstationUpgradeMod
			             {
				             IssuerLocalItem = upgradeItem,
				             WorkstationModule = entity.Uid,
				             ItemUid = upgradeItem.Uid,
				             bAdd = false
			             } );
		}

		public override void ExecuteMaster(Player player)
		{
			RC response;

			try
			{
				// The module comes from the player's world simulation, but the item is looked up
				// in the global world.
				WorkstationModule workstation = player.World._workstationSimulation.InWorldModules[m_WorkstationModule];
				Item item = g.World.GetItem( m_ItemUid );

				if( item == null || workstation == null )
				{
					response = RC.INTERNAL_ERROR;
					// Jumps straight to the shared response line so that exactly one response is
					// fired.
					goto L0;
				}

				if( this.bAdd )
					response = ProcessAddUpgrade( workstation, item, player );
				else
					response = ProcessRemoveUpgrade( workstation, item, player );
			}
			catch( Exception e )
			{
				Debug.LogError( IControlCommand.ComposeExecutionErrorReport( this, e ) );
				response = RC.INTERNAL_ERROR;
			}

// Every path reaches this single Fire, including the exception path that sets INTERNAL_ERROR.
L0:
			CmdWorkstationUpgradeMod.Response.Fire( this, response );
		}

		private RC ProcessRemoveUpgrade( WorkstationModule workstation, Item item, Player player )
		{
			// The upgrade is matched by the item reference itself, not by its prototype.
			int index = workstation.Upgrades.FindIndex( x => x.Item == item );
			if( index >= 0 )
			{
				// Space is checked before any state changes, so a refusal leaves both the
				// workstation and the inventory untouched.
				if( !player.Inventory.HasSpaceFor( item.Prototype, item.Count, false ) )
				{
					return RC.NOT_ENOUGH_INVENTORY_SPACE;
				}
				else
				{
					// The upgrade is removed and the removal broadcast before the item is put into
					// the player's inventory.
					workstation.RemoveUpgradeAtIndexUnchecked( index );

					WuWorkstationUpgradeMod.FireRemove( workstation, item );

					item.Object._storage = null;
					player.AddItem( item, InventoryChangeCause.LOOT_MANUAL, false );

					return RC.OK;
				}
			}
			else
			{
				return RC.WORKSTATION_BAD_STATE;
			}
		}

		private RC ProcessAddUpgrade( WorkstationModule workstation, Item item, Player player )
		{
			int collectionIndex, itemIndex;

			// CanAddUpgrade supplies the collection and slot indexes that AddUpgradeUnchecked and
			// the world update then reuse.
			if( workstation.CanAddUpgrade( item.Prototype, out collectionIndex, out itemIndex ) )
			{
				Item newItem;
				// A single item is moved whole. From a stack, a new one-count item is created and
				// placed under the workstation entity, and the stack loses one. For example, a
				// stack of 5 installs a new item and leaves 4.
				if( item.Count == 1 )
				{
					player.RemoveStoredObject( item.Object );
					newItem = item;
				}
				else
				{
					newItem = Item.Create( item.Prototype, 1 );
					newItem.Object.AddToWorld( player.World, workstation.Entity );

					ItemUtils.RemoveAndOptionallyTransfuseCountFromOther(item,1);
				}

				workstation.AddUpgradeUnchecked( newItem, collectionIndex, itemIndex );

				WuWorkstationUpgradeMod.FireAdd( workstation, newItem, collectionIndex, itemIndex );

				return RC.OK;
			}
			else
			{
				return RC.WORKSTATION_BAD_STATE;
			}
		}

		public override void Read(UdpKit.UdpPacket packet)
		{
			base.Read(packet);
			// WorkstationModule goes through its private setter while the other two fields are set
			// directly; the read order must match Write.
			this.WorkstationModule = packet.ReadYuid();
			m_ItemUid = packet.ReadYuid();
			m_bAdd = packet.ReadBool();
		}

		public override void Write(UdpKit.UdpPacket packet)
		{
			base.Write(packet);
			packet.WriteYuid( this.WorkstationModule );
			packet.WriteYuid( m_ItemUid );
			packet.WriteBool( m_bAdd );
		}
	}
}
