/*
 * An entity module that holds a fixed number of item slots and an open or closed state tied to one
 * player at a time. _OpenBy records the current user, sets the OPEN property and subscribes to
 * that player's death, move-start and disconnect callbacks, each of which leads to _CloseBy.
 * _CloseBy unsubscribes them and clears the state; both methods flush the property and update the
 * animation. Slots are saved and loaded by index, their items follow the container into and out of
 * the world, and on death or reclaim the items are dropped on the terrain around it.
 */
using System;
using ylands.scripts;
using ylands.gui;
using ylands.persistence;
using UdpKit;
using UnityEngine;

namespace ylands
{
	[Script (
		Name = "Container",
		Description = ""
	)]
	public class ContainerModule : PermanentModuleBase, ILockableModule
	{
		const int BinaryFormatVersion = 1;

		/// <summary>
		/// Property indexes are relative to this module's offset in the entity's property buffer;
		/// _COUNT is the number reserved in OnAttach.
		/// </summary>
		public enum Properties
		{
			_BEGIN = 0,
			OPEN = _BEGIN + 0,
			_END,

			_COUNT = _END - _BEGIN
		}

		public ItemArrayWrapper Content;

		/// <summary>
		/// Cached delegate instances, created on the first _OpenBy and reused for every later
		/// subscribe and unsubscribe.
		/// </summary>
		private Action<bool> OnAliveStateChangedDelegate;
		private Action OnPlayerMovedDelegate;
		private Action<Player> OnCurrentUserDisconnectedDelegate = null;

		public override YAction SelectAction (Player player) { return SingletonEntityActionBase<ActContainerOpen>.Instance; }

		public ILockModule Lock { get; private set; }

		#region ILockableModule implementation

		/// <summary>
		/// A lock can only be put on a closed container.
		/// </summary>
		bool ILockableModule.CanLock { get { return !IsOpen; } }

		void ILockableModule.AssignLock (ILockModule lockModule)
		{
			// A second assignment is logged but still replaces the earlier lock.
			if (Lock != null) {
				UnityEngine.Debug.LogErrorFormat ("Duplicate lock assign container={0} lock={1} newLock={2}", Entity, Lock.Entity, lockModule.Entity);
			}
			Lock = lockModule;
		}

		#endregion

		public bool IsLocked
		{
			get { return Lock != null && Lock.IsLocked; }
		}

		public bool IsOpen
		{
			// OPEN is stored as a float property: 1 when open, 0 when closed.
			get { return GetProperty ((int)Properties.OPEN) != 0.0f; }
			private set { SetProperty ((int)Properties.OPEN, value ? 1.0f : 0.0f); }
		}

		public Player CurrentUser { get; private set; }

		/// <summary>
		/// The bool from the alive-state callback is ignored; any change closes the container.
		/// </summary>
		private void OnPlayerDeath (bool dummy)
		{
			_CloseBy (CurrentUser);
		}

		private void OnPlayerMoved ()
		{
			_CloseBy (CurrentUser);
		}

		/// <summary>
		/// The disconnect event passes a player, so it is compared with CurrentUser before closing.
		/// </summary>
		private void OnPlayerDisconnected (Player player)
		{
			if (ReferenceEquals (player, CurrentUser)) {
				_CloseBy (CurrentUser);
			}
		}

		/// <summary>
		/// _CloseBy later unsubscribes through CurrentUser, so the player set here is the one whose
		/// events get released.
		/// </summary>
		public void _OpenBy (Player player)
		{
			CurrentUser = player;
			IsOpen = true;

			if (OnAliveStateChangedDelegate == null)
				OnAliveStateChangedDelegate = OnPlayerDeath;

			player.Callbacks.OnAliveStateChange += OnAliveStateChangedDelegate;

			if (OnCurrentUserDisconnectedDelegate == null)
				OnCurrentUserDisconnectedDelegate = OnPlayerDisconnected;

			player.OnDisconnect += OnCurrentUserDisconnectedDelegate;

			if (OnPlayerMovedDelegate == null)
				OnPlayerMovedDelegate = OnPlayerMoved;

			player.Callbacks.OnMoveStart += OnPlayerMovedDelegate;

			Entity.FlushPropertyChanges (Entity);
			SyncLocalGoState ();
		}

		/// <summary>
		/// Unsubscribes through CurrentUser, so CurrentUser must still be set, meaning the
		/// container is open, when this runs.
		/// </summary>
		public void _CloseBy (Player player)
		{
			CurrentUser.Callbacks.OnAliveStateChange -= OnAliveStateChangedDelegate;
			CurrentUser.Callbacks.OnMoveStart -= OnPlayerMovedDelegate;
			CurrentUser.OnDisconnect -= OnCurrentUserDisconnectedDelegate;

			CurrentUser = null;
			IsOpen = false;
			Entity.FlushPropertyChanges (Entity);
			SyncLocalGoState ();
		}

		public override void OnAttach (Entity parent, ref int propertyBufferOffset)
		{
			// Reserves Properties._COUNT property slots at the given offset;
			// ClientOnPropertiesChanged reads its flag bits from that same offset.
			_SetParentAndPropertyBufferOffset (parent, ref propertyBufferOffset, (int)Properties._COUNT);
		}

		public override void SerializeToBinary (BinarySerializer s, ObjectWriteContext context)
		{
			// Writes one subobject per slot, with empty slots written as null, so
			// DeserializeFromBinary can read them back by index.
			for (int i = 0; i < Content.Capacity; i++) {
				ItemExt.WriteSubobject (s, Content [i] != null ? Content [i].Object : null, context);
			}
		}

		public override void DeserializeFromBinary (BinaryDeserializer s, ObjectReadContext context, int formatVersion)
		{
			// Reads exactly Capacity entries, so the array must already have the size it had when
			// it was written.
			for (int i = 0; i < Content.Capacity; i++) {
				Content [i] = ItemExt.ReadItemSubobjectLegacy (s, context);
			}
		}

		public override void OnAddedToWorld ()
		{
			for (int i = 0; i < Content.Capacity; i++) {
				if (Content [i] != null) {
					EntityUtility.ConditionalAddToWorld (
						Content [i].Object,
						Entity,
						Entity.World);
				}
			}
		}

		public override void OnRemovedFromWorld ()
		{
			// Only the master detaches stored items and removes them from the world, clearing each
			// item's storage first.
			if (g.IsMaster) {
				for (int i = 0; i < Content.Capacity; i++) {
					if (Content [i] != null) {
						Content [i].Object._storage = null;
						Content [i].Object.RemoveFromWorld ();
					}
				}
			}
		}

		public override bool RemoveOwnedObject (Entity obj)
		{
			// Clears the first slot whose item is obj through a slot change update and reports
			// true; false means obj is not stored here.
			for (int i = 0; i < Content.Capacity; i++) {
				if (Content [i] != null && ReferenceEquals (Content [i].Object, obj)) {
					WuContainerSlotChange.Fire (this, i, null);
					return true;
				}
			}

			return false;
		}

		public override bool HandleEvent (string evt, object data)
		{
			// Both death and reclaim drop the contents; false is returned in every case.
			if (evt == "_int.died") {
				SpawnContentsBeforeDeath ();
				return false;
			}
			if (evt == "_int.reclaim") {
				SpawnContentsBeforeDeath ();
				return false;
			}
			return false;
		}

        public override ReplaceStoredEntityDelegate GetStoredObjectReplacer (Entity stored)
		{
			// Finds the slot of stored once; the returned delegate later writes its replacement
			// into that same slot when the new entity has an Item module. Null means stored is not
			// in this container.
			int index = -1;
			for (int i = 0; i < Content.Capacity; i++) {
				if (Content [i] != null && ReferenceEquals (Content [i].Object, stored)) {
					index = i;
					break;
				}
			}
			if (index < 0) {
				return null;
			}
			return delegate(Entity entity) {
				Item module = entity.GetModule<Item> ();
				if (module != null) {
					WuContainerSlotChange.Fire (this, index, module);
					return true;
				}
				return false;
			};
		}


		void SpawnContentsBeforeDeath() {
			// Count is the number of occupied slots, which are spread evenly around the container.
			int itemCount = Content.Count;
			if (itemCount == 0) {
				return;
			}
			// Example: 4 items give an angleStep of 90, so the drop points start forward and turn
			// 90 degrees about the vertical axis each time.
			float angleStep = 360f / itemCount;
			Quaternion rotStep = Quaternion.Euler (new Vector3 (0, angleStep, 0));
			RaycastHit raycastHit;
			Vector3 containerPosition = Entity.Position;
			Vector3 placePosition = Vector3.forward;
			for (int i = 0, val = 0; i < itemCount; i++) {
				while (Content[val] == null) val++;
				Item item = Content [val];
				Content [val] = null;
				val++;

				// Each item lands between 0.8 and 1.3 units from the container along the current
				// direction.
				float dist = 0.8f + UnityEngine.Random.Range (0.0f, 0.5f);
				Vector3 origin = containerPosition + placePosition * dist;

				placePosition = rotStep * placePosition;

				// A ray cast downward from 2 units above the point, reaching up to 10 units, finds
				// the terrain to drop onto.
				if (Physics.Raycast (origin + Vector3.up * 2, -Vector3.up, out raycastHit, 10f, g.Constant.LayerTerrainMask)) {
					GameObject staticPrefab = item.Prototype.EntityPrototype.WorldPrefabs[0].Prefab;
					Vector3 position = raycastHit.point;
					Quaternion rotation = Quaternion.identity;

					// Pick transform according their geometry..
					Bounds bounds;
					Vector3 meshPivotLocal;
					// When render bounds are found, the position and rotation snap the item to the
					// hit surface; otherwise it lands unrotated at the hit point.
					if (ItemUtils.GetTransformRelativeRenderBounds (staticPrefab, out bounds, out meshPivotLocal)) {
						ItemUtils.SnapToSurface (bounds, meshPivotLocal,
							raycastHit.normal, ref position, out rotation);
					}
					// Storage is cleared before the drop, as in OnRemovedFromWorld.
					item.Object._storage = null;
					ItemUtils.DropItemEntity (item, rotation, position, true, EntityActivationFlags.Constraints);
				}
			}
		}

		public override void OpenSpecialGenesysEditWindow ()
		{
			g.Editor.LastEditedContainer = this;
			gui.g.EditorGUI.OpenContainer (this);
		}

		public override void RestoreContentOfObject (WorldData worldData)
		{
			for (int i = 0; i < Content.Capacity; i++) {
				if (Content [i] != null) {
					// Each stored entity has its world and storage restored, with this container's
					// entity as its storage.
					Content [i].Entity._RestoreWorldAndStorage (worldData, Entity);
				}
			}
		}

		public override void OnEditingFinished ()
		{
			for (int i = 0; i < Content.Capacity; i++) {
				if (Content [i] != null) {
					((IEditorObject)Content [i].Entity).EmitChange ();
				}
			}
		}

		public override void OnGoAttached ()
		{
			SyncLocalGoState ();
		}

		private void SyncLocalGoState()
		{
			// The animation follows IsOpen through the dveropen bool; with no GameObject or
			// Animator there is nothing to update.
			if (Entity.GO) {
				var anim = Entity.GO.GetComponentInChildren<Animator> ();
				if (anim) {
					anim.SetBool (AnimatorNameHash.dveropen, IsOpen);
				}
			}
		}

		public override void ClientOnPropertiesChanged (ulong changedPropertyFlags)
		{
			// The flags are shifted by this module's offset, so OPEN (0) tests the module's own
			// bit; for example, with offset 3 it tests bit 3 of changedPropertyFlags.
			if (((changedPropertyFlags >> _propertyBufferOffset) & (1ul << (int)Properties.OPEN)) != 0) {
				SyncLocalGoState ();
			}
		}
	}
}
