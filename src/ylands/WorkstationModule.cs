using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	/// <summary>
	/// Holds state info about specific workstation object (workstation stash, pending jobs, upgrades and such).
	/// </summary>
	public sealed class WorkstationModule : PermanentModuleBase
	{
		public struct InstalledUpgrade
		{
			public Item Item;
			public GameObject Go;
			public int Index;
			public int UpgradeIndex;
		}

		public const int kSlotCount = 9;

		/// <summary>
		/// Which <see cref="Workstation"/> definition in the <see cref="GameDB"/> we are modeling.
		/// </summary>
		public Workstation Model;

		public List<InstalledUpgrade> Upgrades = new List<InstalledUpgrade>();
		public List<PendingWorkstationJob> PendingJobs = new List<PendingWorkstationJob>();
		public List<Item> Stash = new List<Item>();

		/// <summary>
		/// Crafting time will be multiplied with this value.
		/// If equal 0, we can not craft on this item at this stage.
		/// </summary>
		public float	CraftingTimeMultiplier;

		public WorkstationModule( Workstation workstation )
		{
			Model = workstation;
		}

		public WorkstationModule( Entity owner )
		{
			this.Entity = owner;
		}

		public WorkstationModule()
		{
		}

		public Yuid Uid { get { return this.Entity.Uid; } }

		public bool HasFreeSpace
		{
			// We force users to make a decision in which class his ultimate workstation
			// belongs by allowing only certain number of objects in the stash.
			get{ return ( Stash.Count + PendingJobs.Count ) < kSlotCount; }
		}

		public const int BinaryFormatVersion = 0;

		public override void OnAttach( Entity parent, ref int propertyBufferOffset )
		{
			_SetParentAndPropertyBufferOffset( parent, ref propertyBufferOffset, BinaryFormatVersion );
		}

		public override void OnAddedToWorld()
		{
			this.Entity.World._workstationSimulation.InWorldModules[this.Uid] = this;

			// Ensure the simulation processes this to create a completed item at the source position.
			if( PendingJobs.Count > 0 )
				this.Entity.World._workstationSimulation.ModulesWithJob.Add( this );

			WorldData world = this.Entity.World;

			for( int i = 0; i < Upgrades.Count; ++i )
				EntityUtility.ConditionalAddToWorld( Upgrades[i].Item.Object, Entity, world );
			for( int i = 0; i < Stash.Count; ++i )
				EntityUtility.ConditionalAddToWorld( Stash[i].Object, Entity, world );
			for( int i = 0; i < PendingJobs.Count; ++i )
			{
				for( int j = 0, jcount = PendingJobs[i].Components.Length; j < jcount; ++j )
					EntityUtility.ConditionalAddToWorld( PendingJobs[i].Components[j].Object, Entity, world );
			}
		}

		public override void OnRemovedFromWorld()
		{
			if( PendingJobs.Count > 0 )
				this.Entity.World._workstationSimulation.ModulesWithJob.Remove( this );

			this.Entity.World._workstationSimulation.InWorldModules.Remove( this.Uid );

			if( g.IsMaster )
			{
				for( int i = 0; i < Upgrades.Count; ++i )
				{
					Upgrades[i].Item.Object._storage = null;
					Upgrades[i].Item.Object.RemoveFromWorld();
				}

				for( int i = 0; i < Stash.Count; ++i )
				{
					Stash[i].Object._storage = null;
					Stash[i].Object.RemoveFromWorld();
				}

				for( int i = 0; i < PendingJobs.Count; ++i )
				{
					for( int j = 0, jcount = PendingJobs[i].Components.Length; j < jcount; ++j )
					{
						PendingJobs[i].Components[j].Object._storage = null;
						PendingJobs[i].Components[j].Object.RemoveFromWorld();
					}
				}
			}
		}

		public override void OnGoAttached()
		{
			if( Upgrades.Count > 0 )
			{
				GameObject goUpgrade = GetUpgradeGoParent( Entity.GO );

				for( int i = 0; i < Upgrades.Count; ++i )
				{
					var up = Upgrades[i];
					AttachUpgradeGo( ref up, Model, goUpgrade.transform );
					Upgrades[i] = up;
				}
			}
		}

		private void ClearUpgradesFromGO()
		{
			if( Entity.GO == null )
				return;

			if( Upgrades.Count > 0 )
			{
				GameObject goUpgrade = GetUpgradeGoParent( Entity.GO );
				goUpgrade.name = "ToDestroy";
				UnityEngine.Object.Destroy( goUpgrade );

				for( int i = 0; i < Upgrades.Count; ++i )
				{
					var up = Upgrades[i];
					up.Go = null;
					Upgrades[i] = up;
				}
			}
		}

		public override void OnGoRemoved()
		{
			ClearUpgradesFromGO();
		}

		#region Interactions

		public override bool RemoveOwnedObject( Entity obj )
		{
			var item = obj.GetModule<Item>();
			return item != null && ( Upgrades.Any( x => x.Item == item )
				|| Stash.Contains( item ) 
				|| PendingJobs.Any( x => x.Components.Contains( item ) ) );
		}

		#endregion Interactions

		#region Accessing Upgrades

		/// <summary>
		/// Returns true if the recipe needs no workstation, otherwise returns true only
		/// if this workstation is listed by the recipe and has all required upgrades installed.
		/// </summary>
		public static bool SatisfiesRecipe( WorkstationModule self, Recipe recipe )
		{
			if( recipe.Workstations == null || recipe.Workstations.Length == 0 )
				return true;
			if( self == null )
				return false;

			Recipe.WorkstationPrerequisite requirements = recipe.Workstations.Find( x => x.Workstation == self.Model, null );
			if( requirements == null )
				return false;

			for( int i = 0; i < requirements.Upgrades.Length; ++i )
				if( self.Upgrades.FindIndex( x => x.Item.Prototype == requirements.Upgrades[i] ) < 0 )
					return false;

			return true;
		}

		public bool CanAddUpgrade( ItemPrototype item, out int upgradeIndex, out int itemIndex )
		{
			itemIndex = -1;
			upgradeIndex = Array.FindIndex( this.Model.Upgrades, x => x.UpgradeItem == item );
			if( upgradeIndex < 0 )
				return false;

			int max = Model.Upgrades[upgradeIndex].MaxUpgradeCount;
			int tmp = upgradeIndex;
			int current = Upgrades.Count( x => x.UpgradeIndex == tmp );
			if( max <= current )
				return false; // Fail, no free slot for this type

			itemIndex = current;

			// Check mutexes
			for( int i = 0; i < Model.Mutexes.Length; ++i )
			{
				UpgradeMutex exclusiveSet = Model.Mutexes[i];

				int count = 0;
				for( int j = 0; j < exclusiveSet.MutexUpgrades.Length; ++j )
					if( Upgrades.FindIndex( x => x.Item.Prototype == exclusiveSet.MutexUpgrades[j] ) >= 0 )
						count++;

				if( count >= exclusiveSet.MaxUpgradeCount && Array.IndexOf( exclusiveSet.MutexUpgrades, item ) >= 0 )
					return false; // Fail, exclusive mutex
			}

			return true;
		}

		/// <summary>
		/// Only modifies internal state of the simulation but doesn't fire notification.
		/// If needed call from <see cref="CmdWorkstationUpgradeMod.ExecuteMaster(ylands.Player)"/>. Be sure that
		/// <see cref="CanAddUpgrade"/> returns true and itemIndex is set! <paramref name="itemIndex"/> is required by
		/// <see cref="WuWorkstationUpgradeMod.FireAdd(ylands.WorkstationModule,Item,Int32,Int32)"/> later.
		/// </summary>
		public void AddUpgradeUnchecked( Item item, int upgradeIndex, int itemIndex )
		{
			item.Object._storage = this.Entity;

			var installed = new InstalledUpgrade()
			{
				Item = item,
				UpgradeIndex = upgradeIndex,
				Index = itemIndex,
			};

			if( Entity.GO )
				AttachUpgradeGo( ref installed );

			Upgrades.Add( installed );
		}

		/// <summary>
		/// Only modifies internal state of the simulation but doesn't fire notification.
		/// If needed call from <see cref="WorkstationSimulation"/>. Be sure that
		/// <see cref="index" /> is valid!
		/// </summary>
		public void FinishJobAtIndexUnchecked( int index, Item product )
		{
			PendingJobs.RemoveAt( index );
			AddStashItem( product );
		}

		/// <summary>
		/// Only modifies internal state of the simulation but doesn't fire notification.
		/// If needed call from <see cref="CmdWorkstationUpgradeMod.ExecuteMaster(ylands.Player)"/>. Be sure that
		/// <see cref="index" /> is valid!
		/// </summary>
		public void RemoveUpgradeAtIndexUnchecked( int index )
		{
			var up = Upgrades[index];
			DetachUpgradeGo( ref up );
			Upgrades.RemoveAt( index );
			up.Item.Object._storage = null;

			// Loop and check what happens to pending jobs
			for( int i = 0; i < PendingJobs.Count; )
			{
				if( !SatisfiesRecipe( this, PendingJobs[i].Recipe ) )
				{
					var job = PendingJobs[i];
					PendingJobs.RemoveAt( i );
					Stash.AddRange( job.Components );
					continue;
				}
				
				i++;
			}
		}

		/// <summary>
		/// Only modifies internal state of the simulation but doesn't fire notification.
		/// If needed call from <see cref="CmdWorkstationTakeItems.ExecuteMaster(ylands.Player)"/> or
		/// or from <see cref="CmdWorkstationStashMove.ExecuteMaster(ylands.Player)"/>. Be sure that
		/// <see cref="index" /> is valid!
		/// </summary>
		public void RemoveStashItemUnchecked( int index )
		{
			Stash.RemoveAt( index );
		}

		public void AddStashItem(Item item)
		{
			Stash.Add(item);
			g.StoreAndDespawnStaticEntity(item.Object, this.Entity, g.IsMaster);
		}

		/// <summary>
		/// Only modifies internal state of the simulation but doesn't fire notification.
		/// If needed call from <see cref="CmdWorkstationStartJob.ExecuteMaster(ylands.Player)"/>.
		/// </summary> 
		public void RegisterJobUnchecked( PendingWorkstationJob job )
		{
			PendingJobs.Add( job );
			this.Entity.World._workstationSimulation.ModulesWithJob.Add( this );
		}

		#endregion	Accessing Upgrades
		
		#region Upgrade Entity Objects

		private static GameObject GetUpgradeGoParent( GameObject hostObject )
		{
			var top = hostObject.transform.FindChild( "WorkstationUpgrades" );
			if( top )
				return top.gameObject;

			return new GameObject( "WorkstationUpgrades" )
			{
				transform =
				{
					parent = hostObject.transform,
					localPosition = Vector3.zero
				}
			};
		}

		private void AttachUpgradeGo( ref InstalledUpgrade upgrade )
		{
			AttachUpgradeGo( ref upgrade, this.Model, GetUpgradeGoParent( this.Entity.GO ).transform );
		}

		private static void AttachUpgradeGo( ref InstalledUpgrade upgrade, Workstation Workstation, Transform parent )
		{
			Upgrade u = Workstation.Upgrades[upgrade.UpgradeIndex];

			PrefabReference prefab = u.UpgradeItem.EntityPrototype.WorldPrefabs[0];
			var goItem = UnityEngine.Object.Instantiate( prefab.Prefab ).transform;
			goItem.parent = parent;
			goItem.localPosition = u.GetTransitionOffset( upgrade.Index );
			goItem.localRotation = u.GetRotation( upgrade.Index );
			upgrade.Go = goItem.gameObject;
		}

		private void DetachUpgradeGo( ref InstalledUpgrade upgrade )
		{
			if( upgrade.Go )
			{
				UnityEngine.Object.Destroy( upgrade.Go );
				upgrade.Go = null;
			}
		}

		#endregion Upgrade Entity Objects

		public override bool HandleEvent(string evt, object data)
		{
			if( evt == "_int.died" || evt == "_int.reclaim" )
			{
				SpawnContentsBeforeDeath();
			}

			return false;
		}

		public override bool ConfirmAction( Player player, ref Interaction interaction )
		{
			return interaction.Action == ActWorkstationCraft.Instance;
		}

		public override YAction SelectAction( Player player )
		{
			return ActWorkstationCraft.Instance;
		}

		/// <summary>
		/// Drops the stashed items and installed upgrades around the workstation when it dies or is reclaimed.
		/// </summary>
		private void SpawnContentsBeforeDeath()
		{
			int count = Stash.Count + Upgrades.Count;
			if( count == 0 )
				return;
			
			float angle = 360 / count;
			Quaternion q = Quaternion.Euler( new Vector3( 0, angle, 0 ) );
			RaycastHit hitInfo;
			Vector3 pos = Entity.Position;

			Vector3 dir = Vector3.forward;
			for( int i = 0; i < count; ++i )
			{
				Item	item	= Upgrades.Count > i ? Upgrades[i].Item : Stash[i - Upgrades.Count];
				float	dist	= 0.8f + UnityEngine.Random.Range( 0f, 0.5f );
				Vector3 curpos	= pos + dir * dist;
				dir = q * dir;
				if( Physics.Raycast( curpos + Vector3.up * 2, -Vector3.up, out hitInfo, 10, g.Constant.LayerTerrainMask ) )
				{
					var go = item.Prototype.EntityPrototype.WorldPrefabs[0].Prefab;
					Vector3 center;
					Quaternion rot = Quaternion.identity;
					curpos = hitInfo.point;
					Bounds bounds;
					if( ItemUtils.GetTransformRelativeRenderBounds( go, out bounds, out center ) )
					{
						go.GetComponent<Renderer>().bounds.SnapToSurface( center, hitInfo.normal, ref curpos, out rot );
					}

					item.Object._storage = null;
					ItemUtils.DropItemEntity( item, rot, curpos, true, EntityActivationFlags.None );
				}
			}

			ClearUpgradesFromGO();
			Upgrades.Clear();
			Stash.Clear();
		}
	}
}
