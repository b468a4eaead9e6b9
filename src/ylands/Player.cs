/*
 * Models a player character on top of Unit. It keeps a hotbar, a 45-slot inventory, seven
 * equipment slots and per-player copies of catalogue items, and it stores survival states,
 * attributes and flags as floats in the inherited _properties array, where client property
 * handlers react to them. On the master, Update advances the states once per real second, turns
 * body temperature into the hypothermia and overheating states, and turns depleted states into
 * damage. Hits and explosions pass through hit zones and armour, and every damage then loses the
 * matching resistance before it lowers HP. Melee swings are queued by DoMelee and resolved in
 * SmashUpdate. SerializeToBinaryImpl and DeserializePlayer write and read the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoltInternal;
using UnityEngine;
using ylands.persistence;
using ylands.gui;
using ylands.mp;

namespace ylands
{
	public sealed partial class Player : Unit
	{
		public readonly PlayerCallbacks	Callbacks = new PlayerCallbacks();
		public string					SelrovelID;
		public TransientPlayerId		TransientId;

		/// <summary>
		/// Set only through Create; PlayerRole resolves it against the world's scenario data each
		/// time it is read.
		/// </summary>
		public Suid ScenarioRoleID
		{
			get { return _scenarioRoleId; }
			private set { _scenarioRoleId = value; }
		}

		public ylands.scripts.PlayPlayerRole PlayerRole
		{
			get
			{
				// An invalid role id gives null without touching the scenario data, so players
				// without a role are allowed.
				return ScenarioRoleID.IsValid ? World._scenarioData.GetPlayerRole(ScenarioRoleID) : null;
			}
		}

		/// <summary>
		/// Backing field written and read as a raw uint by the serializer pair at the end of the
		/// class.
		/// </summary>
		public Suid					_scenarioRoleId;
		/// <summary>
		/// Backs IsLocal. CopyVisualToFPSBody also tests it before touching the first-person
		/// camera.
		/// </summary>
		public bool					_zentaVioLocal;

		/// <summary>
		/// Both start as empty delegates, so OnGOAssigned and OnGORemoved can invoke them without a
		/// null check.
		/// </summary>
		public System.Action<Player>OnGoAssignedCb = delegate { };
		public System.Action<Player>OnGoRemovedCb = delegate { };

		public ServerToClientConnection ControllingConnection;

		public CAimIK				AimIK;
		private PlayerKnowhow		_knowHow;
		public TakebackData			_takeback;
		public ActionExecution		ExecutingAction;
		private Machine				_usedMachine;
		private Vehicle				_usedVehicle;
		public PlayerMotorState		Motion;
		public float				AimPitch_X;
		public float				AimYaw_Y;
		public bool					AimModeFps;
		/// <summary>
		/// Zero means the state timer has not started; Update seeds it with the current real time
		/// on its first live call.
		/// </summary>
		private float				_tLastStateUpdateReal;
		public bool					_canRespawn;
		public float				_timeOfRespawn;
		public byte					_respawnCount;
		public UnityEngine.Vector3	_respawnPoint;
		public UnityEngine.Vector3	_respawnRotation;
		/// <summary>
		/// Real-time point before which IsReadyToAct is false; RestRangedWeapon pushes it forward
		/// and OnGOAssigned resets it to zero.
		/// </summary>
		private float				_nextAllowedActionTime;

		public override string[]	GetPropertyNames()
		{
			// Only enum names that do not start with an underscore are exposed, so markers such as
			// _BEGIN, _COUNT or _ATTRIBUTES_END stay hidden.
			return EnumInfo<PlayerProperties>.NamesNoUnderscoreStart;
		}

		public void					SetProperty(PlayerProperties property, float value)
		{
			SetProperty((int)property, value);
		}

		private float				GetProperty(PlayerProperties property)
		{
			return _properties[(int)property];
		}

		public bool					IsPropertySet(PlayerProperties property)
		{
			// Any positive value counts as set; zero and negative values both read as not set.
			return _properties[(int)property] > 0f;
		}

		// Hotbar/equipment section

		public const int					POSITION_HISTORY_COUNT = 5;
		public const int					HOTBAR_SLOT_COUNT = 9;
		/// <summary>
		/// The last of the nine slots (indices 0 to 8) is the dynamic slot that
		/// UpdateHotbarWithItem refills with newly gained items.
		/// </summary>
		public const int					HOTBAR_DYNAMIC_SLOT_INDEX = 8;
		public const int					INVENTORY_SIZE = 45;

		public HotbarSlotData[]		_hotbarSlots = new HotbarSlotData[HOTBAR_SLOT_COUNT];
		/// <summary>
		/// -1 means no slot is active; GetActiveHotbarSlot then returns a default, empty slot.
		/// </summary>
		public int					_activeHotbarIndex = -1;

		/// <summary>
		/// Per-player items created from catalogue items; _PurgeInactiveMutableCatalogInstances
		/// drops those no hotbar slot references anymore.
		/// </summary>
		private List<Item>			_mutableCatalogInstances = new List<Item>();

		public Item					_activeItem;
		public ItemArrayWrapper				_inventory = new ItemArrayWrapper(new Item[INVENTORY_SIZE]);

		/// <summary>
		/// Filled by the static constructor; states without a mapping hold -1.
		/// </summary>
		private static readonly int[]		_unitStateToDamageCauseIndex;

		/// <summary>
		/// Stages last shown by the GUI, written only for the local player by
		/// DispatchStateChangeCallbacks.
		/// </summary>
		public UnitStateStage[]		_guiStateStages = new UnitStateStage[7];
		public Item[]				_equipment = new Item[7];

		public float				RangedPrepareStart {
										get { return _tRangedPrepareStart; }
										set { _tRangedPrepareStart = value; }
									}
		public float				ThrowPrepareStart { get; set; }

		private bool				_readytoShoot = true;

		/// <summary>
		/// Ticked by SimulateStatusEffects; all entries are removed from the front in HandleDeath.
		/// </summary>
		public List<StatusEffectInstance>	StatusEffects = new List<StatusEffectInstance>();

		// value constants

		public const float			REACH = 2.5f;
		/// <summary>
		/// Square of REACH (2.5 × 2.5 = 6.25), compared with squared distances in SmashUpdate so no
		/// square root is needed.
		/// </summary>
		public const float			REACH_SQR = 6.25f;
		/// <summary>
		/// Update advances survival states only after more than this many real seconds have passed
		/// since the last advance.
		/// </summary>
		private const float			STATE_UPDATE_PERIOD_REAL = 1f;
		/// <summary>
		/// GetBodyTemperature maps the hypothermia ratio onto 35 to 37 and the overheating ratio
		/// onto 41 down to 37 (a delta of -4 scaled by the ratio).
		/// </summary>
		public const float			maxBodyTemperature			=  41f;
		public const float			idealBodyTemperature		=  37f;
		public const float			minBodyTemperature			=  35f;
		public const float			hypotermiaTemeperatureDelta =  2f;
		public const float			overheatTemeperatureDelta	= -4f;

		// values support for the client visuals

		// idx 0 hp, 1 hunger, 2 thirst, 3 stamina, 4 hypotermia, 5 overheat, 6 hydrophobia
		private UnitStateStage[]	_targetStateStages = new UnitStateStage[(int)UnitState._COUNT];
		/// <summary>
		/// Stage computed from the current state value, whereas _targetStateStages holds the stage
		/// the temperature model is heading for.
		/// </summary>
		private UnitStateStage[]	_stateStages = new UnitStateStage[(int)UnitState._COUNT];

		/// <summary>
		/// -1 means no ranged draw is in progress; PreparingRanged tests for a value above zero.
		/// </summary>
		private float				_tRangedPrepareStart = -1;
		/// <summary>
		/// Empty means the pending swing is a dig smash rather than an attack on an entity.
		/// </summary>
		private Yuid				_attackTarget = Yuid.Empty;

		public Action<Player> OnControlStateChanged = delegate{};
		public Action<Player> OnDisconnect = delegate {};

		public Player()
		{
			SelrovelID = String.Empty;
			// Game objects for players are spawned through the Bolt spawn delegator.
			GOFactory = BoltSpawnDelegator.Instance;
		}

		/// <summary>
		/// Added on top of the base attribute stored in _properties; not serialized, and rebuilt
		/// from equipment by _OnItemEquipped during deserialization.
		/// </summary>
		private float[]				_attributesTransient = new float[(int)PlayerAttribute._COUNT];

		public bool IsLocal			{ get { return _zentaVioLocal; } }
		/// <summary>
		/// A proxy is a copy on a non-master machine that is not the local player.
		/// </summary>
		public bool IsProxy			{ get { return !g.IsMaster && !IsLocal; } }

		/// <summary>
		/// Compares slot data by reference; one item can sit in several slots, and a new list is
		/// returned each call, empty when nothing matches.
		/// </summary>
		public System.Collections.Generic.IList<int> FindHotbarIndicesOf(Item item)
		{
			var indices = new List<int>();
			for(var i = 0; i < HOTBAR_SLOT_COUNT; ++i)
			{
				if(_hotbarSlots[i].Data != item)
					continue;

				indices.Add(i);
			}

			return indices;
		}

		/// <summary>
		/// Returns the lowest matching slot or -1.
		/// </summary>
		public int FindHotbarIndexOf(Item item)
		{
			for(var i = 0; i < HOTBAR_SLOT_COUNT; ++i)
			{
				if(_hotbarSlots[i].Data != item)
					continue;

				return i;
			}

			return -1;
		}

		public int GetActiveHotbarSlotIndex()
		{
			return _activeHotbarIndex;
		}

		/// <summary>
		/// Derives the active item from the active slot; a broken item is held as nothing, and
		/// non-item slot contents also clear the active item.
		/// </summary>
		public void _MatchStateWithActiveHotbarSlot()
		{
			var hotslot = GetActiveHotbarSlot();
			switch(hotslot.Type)
			{
				case HotbarSlotContentType.ITEM:
				{
					var item = hotslot.Item;
					SetActiveItem(item.IsBroken ? null : item);
					break;
				}

				case HotbarSlotContentType.EMPTY:
				case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
				case HotbarSlotContentType.CUBE_ANIMAL:
				case HotbarSlotContentType.CUBE_ENTITY:
				case HotbarSlotContentType.RECIPE:
				case HotbarSlotContentType.CUBE_VEHICLE:
					SetActiveItem(null);
					break;

				default:
					// Any content type not listed above is reported and leaves the active item
					// unchanged.
					CDebug.UnhandledCase(hotslot.Type);
					break;
			}
		}

		/// <summary>
		/// Keeps an instance while any hotbar slot references it and removes the rest from the
		/// world.
		/// </summary>
		public void _PurgeInactiveMutableCatalogInstances()
		{
			for(var i = 0; i < _mutableCatalogInstances.Count;)
			{
				var item = _mutableCatalogInstances[i];

				var active = false;
				for(var slot = 0; slot < HOTBAR_SLOT_COUNT; ++slot)
				{
					if(_hotbarSlots[slot].Data == item)
					{
						active = true;
						// The index advances only when the instance is kept.
						i += 1;
						break;
					}
				}

				if(active)
					continue;

				// The swap removal moves the last entry into position i, which the loop then
				// examines without advancing; list order is not kept.
				_mutableCatalogInstances.RemoveAtViaEndSwap(i);
				// The same clear-storage-then-remove pair is used for every carried item in
				// RemoveFromWorld.
				item.Object._storage = null;
				item.Object.RemoveFromWorld();
			}
		}

		/// <summary>
		/// World update telling every place that applies it to add an existing item, by uid, to the
		/// player's mutable catalogue list.
		/// </summary>
		private class WuInstallMutableInstance : EntityScopedWorldUpdateBase
		{
			public Yuid							Item		{ get; private set; }

			public static void					Fire(Player player, Item item)
			{
				WorldUpdate.Dispatch(new WuInstallMutableInstance
				{
					_entityId = 	player.Uid,
					Item =			item.Uid
				});
			}

			protected override void DoSerialize(ylands.persistence.BinarySerializer s)
			{
			    base.DoSerialize(s);
			    // The item uid follows the base fields; DoDeserialize reads it back as a uint at
			    // the same position.
			    s.Write(Item);
			}

			protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
			{
			    base.DoDeserialize(d);
			    Item = new Yuid(d.ReadUInt());
			}

			/// <summary>
			/// If either the player or the item cannot be found, nothing is added; the method
			/// returns false in every case.
			/// </summary>
			public override bool				UpdateClientState(ClientGameState state)
			{
				var player = g.World.GetEntity(_entityId) as Player;
				if(player != null)
				{
					var item = g.World.GetItem(Item);
					if(item != null)
					{
						player._mutableCatalogInstances.Add(item);
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Causes filtered out by IsAddedToDynamicBecauseOf leave the hotbar unchanged and return
		/// false.
		/// </summary>
		private bool UpdateHotbarWithItemConditional(Item item, InventoryChangeCause cause)
		{
			if(IsAddedToDynamicBecauseOf(cause))
			{
				return UpdateHotbarWithItem(item);
			}

			return false;
		}

		/// <summary>
		/// Puts the item into the first empty slot only when no slot already holds an equivalent
		/// item, and then also into the dynamic slot. Example: slots 0 and 1 filled with other
		/// things and slot 2 empty gives slot 2, then slot 8. If slot 5 already holds an equivalent
		/// item, only slot 8 is considered.
		/// </summary>
		private bool UpdateHotbarWithItem(Item item)
		{
			var replacedFirstFree = false;
			var firstFreeIdx = -1;
			for(var i = 0; i < HOTBAR_SLOT_COUNT; ++i)
			{
				// Once a free slot is found, later empty slots fall through to the equivalence
				// test; finding an equivalent item cancels the free slot and ends the scan.
				if(firstFreeIdx == -1 && _hotbarSlots[i].Type == HotbarSlotContentType.EMPTY) {
					firstFreeIdx = i;
				} else if(_hotbarSlots[i].HoldsEquivalentItem(item)) {
					firstFreeIdx = -1;
					break;
				}
			}

			if(firstFreeIdx >= 0)
			{
				replacedFirstFree |= CmdHotbarSet.Apply(this, new HotbarSlotData(item), firstFreeIdx, bRemoveDuplicate: false);
			}

			// While the dynamic slot is active and occupied it is left untouched, so the item held
			// from it stays in place.
			if(_activeHotbarIndex == HOTBAR_DYNAMIC_SLOT_INDEX && !_hotbarSlots[HOTBAR_DYNAMIC_SLOT_INDEX].IsEmpty)
				return replacedFirstFree;

			// Each CmdHotbarSet.Apply result is OR-ed in, so true means at least one of the two
			// slot writes reported true.
			replacedFirstFree |= CmdHotbarSet.Apply(this, new HotbarSlotData(item), HOTBAR_DYNAMIC_SLOT_INDEX, bRemoveDuplicate: false);
			return replacedFirstFree;
		}

		public HotbarSlotData GetActiveHotbarSlot()
		{
			return _activeHotbarIndex >= 0 ? _hotbarSlots[_activeHotbarIndex] : default(HotbarSlotData);
		}

		public HotbarSlotData GetHotbarSlot(int index)
		{
			return _hotbarSlots[index];
		}

		/// <summary>
		/// Automatic loot, crafting and catalogue pulls without a hotslot do not touch the hotbar;
		/// every other cause does.
		/// </summary>
		private static bool IsAddedToDynamicBecauseOf(InventoryChangeCause cause)
		{
			switch(cause)
			{
				case InventoryChangeCause.LOOT_AUTOMATIC:
				case InventoryChangeCause.CRAFT:
				case InventoryChangeCause.FROM_CATALOG_NO_HOTSLOT:
				return false;

				default:
				return true;
			}
		}

		private static bool MatchingCatalogId(Item a, Item b)
		{
			// Two catalogue items with the same prefab but different custom colours get separate
			// mutable instances.
			return a.CustomColor == b.CustomColor && a.Entity.Prefab == b.Entity.Prefab;
		}

		/// <summary>
		/// Reuses an instance matching colour and prefab; otherwise it creates one, adds it to the
		/// world with this player as storage, records it and fires WuInstallMutableInstance so
		/// places applying that update list it too.
		/// </summary>
		public Item GetOrCreateMutableInstance(Item catalogItem)
		{
			var item = _mutableCatalogInstances.Find(x => MatchingCatalogId(x, catalogItem));
			if(item == null)
			{
				item = Item.CreateMutableCatalogInstance(catalogItem);
				item.Object.AddToWorld(World, this);

				_mutableCatalogInstances.Add(item);
				WuInstallMutableInstance.Fire(this, item);
			}

			return item;
		}

		public ItemArrayWrapper				Inventory { get { return _inventory; } }
		/// <summary>
		/// After the base class declines, catalogue items are dropped from the list and the hotbar,
		/// equipped items leave their slot and inventory items leave their index. Every path,
		/// including the logged ones, clears the storage link and returns true.
		/// </summary>
		public override bool				RemoveStoredObject(Entity ownedObject)
		{
			if(base.RemoveStoredObject(ownedObject))
				return true;

			var item = ownedObject.GetModule<Item>();
			if(item != null)
			{
				if((item.Flags & ItemFlags.Mask_CatalogObject) != 0)
				{
					if((item.Flags & ItemFlags.MutableCatalogInstance) != 0)
					{
						_mutableCatalogInstances.Remove(item);
					}

					_ClearFromHotbar(item);
				}
				else if(item.Prototype.EquipSlot != EquipmentSlot.INVALID && GetEquippedItem(item.Prototype.EquipSlot) == item)
				{
					WuEquipmentChange.Fire(this, item.Prototype.EquipSlot, null);
				}
				else
				{
					var index = Inventory.IndexOf(item);
					if(index >= 0)
					{
						WuInventoryRemove.Fire(this, index, InventoryChangeCause.UNSPECIFIED);
					}
					else
					{
						UnityEngine.Debug.LogErrorFormat("Removing suspicious entity {0} from {1}", this, ownedObject);
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogErrorFormat("Removing suspicious entity {0} from {1}", this, ownedObject);
			}

			ownedObject._storage = null;
			return true;
		}

		/// <summary>
		/// Fires one hotbar update per slot that references the item, writing an empty slot.
		/// </summary>
		public void _ClearFromHotbar(Item item)
		{
			for(var i = 0; i < HOTBAR_SLOT_COUNT; ++i)
			{
				if(_hotbarSlots[i].Data == item)
				{
					WuHotbarSlotChange.Fire(this, default(HotbarSlotData), i);
				}
			}
		}

		/// <summary>
		/// Catalogue items are rejected with an exception, and items in a storage that forbids
		/// picking are refused with null. The space check runs only when checkspace is true.
		/// </summary>
		public Item AddItem(Item item, InventoryChangeCause cause, bool checkspace)
		{
			if((item.Flags & ItemFlags.Mask_CatalogObject) != 0)
				throw new Exception("don't add catalog items directly");

			if(item.Object.Storage != null && !item.Object.Storage.AllowPickingStoredItems())
			{
				UnityEngine.Debug.LogError("Only items without owner may be added");
				return null;
			}

			if(!checkspace || Inventory.HasSpaceFor(item.Prototype, item.Count, nomerge: false))
			{
				// Packs the value 2 in the low bits and the cause from bit 16 up; a cause value of
				// 3 gives 2 | 0x30000 = 0x30002.
				var combinedCause =	2u | ((uint)cause << 16);
				var added = Inventory.MergeOrAddUnchecked(item, (ItemCountChangeCause)combinedCause);
				// A non-negative result is the new slot the item took. A negative result is the
				// bitwise complement of the slot it merged into (-4 means slot 3), and the stack
				// in that slot is returned instead.
				if(added >= 0)
				{
					WuInventoryAdd.Fire(this, item, added, cause);
				}
				else
				{
					item = Inventory[added = ~added];
				}

				UpdateHotbarWithItemConditional(item, cause);

				return item;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Fills existing stacks of the same prototype first, then empty slots. Example: max stack
		/// 10, an existing stack of 7 and count 15 gives +3 on that stack, a new stack of 10, then
		/// a new stack of 2. Any count left when slots run out is not added.
		/// </summary>
		public Item AddItem(ItemPrototype proto, int count, InventoryChangeCause cause, bool checkspace)
		{
			if(!checkspace || Inventory.HasSpaceFor(proto, count, nomerge: false))
			{
				Item addedItem = null;

				if(proto.IsStackable)
				{
					var capacity = Inventory.Capacity;
					for(var i = 0; i < capacity && count > 0; ++i)
					{
						var item = Inventory[i];
						if(item != null && item.Prototype == proto)
						{
							var stackCapacity = item.GetRemainingStackCapacity();
							if(stackCapacity > 0)
							{
								addedItem = item;

								stackCapacity = Math.Min(stackCapacity, count);
								count -= stackCapacity;
								// Merges change the stack count in place and fire no
								// WuInventoryAdd; only newly created stacks do.
								addedItem.Count += stackCapacity;
							}
						}
					}
				}

				var slotCount = Inventory.Capacity;
				for(var k = 0; k < slotCount && count > 0; ++k)
				{
					if(Inventory[k] == null)
					{
						var stackCount = Math.Min(count, proto.MaxStackCount);
						addedItem = Inventory.Slots[k] = Item.Create(proto, stackCount);
						count -= stackCount;
						addedItem.Object.AddToWorld(World, this);

						WuInventoryAdd.Fire(this, addedItem, k, cause);
					}
				}

				// addedItem is the last stack touched, or null when nothing was merged or created.
				UpdateHotbarWithItemConditional(addedItem, cause);

				return addedItem;
			}
			else
			{
				return null;
			}
		}

		public UnityEngine.GameObject	RagdollModel { get { return RagdollController.gameObject; } }
		public RagdollHelper			RagdollController;
		public void						RagdollToPlayer()
		{
			if(RagdollController)
			{
				// Does nothing when no ragdoll controller is assigned.
				RagdollController.ClearRagdollFromPlayer(Position, EulerAngles, true);
			}
		}

		public override string			ToString()
		{
			// Formats as name@SelrovelID [uid].
			return string.Format("{0}@{1} [{2}]", Name, SelrovelID, Uid.ToString());
		}

		public bool					ShowScore = false;

		// Fields

		public ITemporaryPlayerState	TemporaryState;

		/// <summary>
		/// Locks live as a bitmask stored in a float property: id 3 sets or clears 1 &lt;&lt; 3 =
		/// 8.
		/// </summary>
		public void						LockEquipSlot(int id, bool locked)
		{
			int bits = (int)GetProperty(PlayerProperties.EQUIP_SLOTS_LOCKS);
			if(locked) bits |= 1 << id;
			else       bits &= ~(1 << id);
			SetProperty(PlayerProperties.EQUIP_SLOTS_LOCKS, bits);
		}

		public bool					EquipSlotLocked(int id)
		{
			int bits = (int)GetProperty(PlayerProperties.EQUIP_SLOTS_LOCKS);
			return ((bits & (1 << id)) != 0);
		}

		/// <summary>
		/// Visual slot _BEGIN means the active item; every other valid slot indexes _equipment by
		/// its numeric value. Out-of-range slots are logged and give null.
		/// </summary>
		public Item						GetSlotContent(VisualSlot slot)
		{
			if(slot < VisualSlot._BEGIN || slot >= VisualSlot._COUNT)
			{
				UnityEngine.Debug.LogErrorFormat("query invalid visual slot: {0} {1}", Name, slot);
				return null;
			}

			Item item = null;

			// active items not necessarily drawn
			if(slot == VisualSlot._BEGIN)
			{
				// An active item whose prototype is not shown when active leaves the slot empty.
				if(ActiveItem != null && ActiveItem.Prototype.ShowWhenActive)
					item = ActiveItem;
			}
			else
				item = _equipment[(int)slot];

			return item;
		}

		/// <summary>
		/// Returns empty content when the slot holds nothing, so callers need no null check.
		/// </summary>
		public VisualSlotContent		GetVisualSlot(VisualSlot slot)
		{
			VisualSlotContent res = new VisualSlotContent();
			Item item = GetSlotContent(slot);
			if(item != null)
			{
				res.Proto = item.Prototype;
				res.Adornments = item.GetVisualAdornments();
			}

			return res;
		}

		public Suid						InteriorID
		{
			// The interior id round-trips through a float property as a uint.
			get { return new Suid((uint)GetProperty(PlayerProperties.INTERIOR_ID)); }
			set { SetProperty(PlayerProperties.INTERIOR_ID, value.Value); }
		}

		public float					_InternalPrivilegeAccessLevel { // max saturates to 100
			get { return GetProperty(PlayerProperties.PRIVILEGE_ACCESS_LEVEL); }
			// Only the upper bound is applied; values below zero are stored as given.
			set { SetProperty(PlayerProperties.PRIVILEGE_ACCESS_LEVEL, Mathf.Min(value, 100)); }
		}
		public void						SetPrivilegeAccessLevel(float level) { _InternalPrivilegeAccessLevel = level; }

		/// <summary>
		/// Builds the slot content from the item, or leaves it empty for null, and pushes it to the
		/// visuals. Callbacks, the camera refresh and OnActivate run only when a visual object came
		/// back; the camera refresh runs only for the local player.
		/// </summary>
		public void						_UpdateVisualSlotAndDispatchCallbacks(Item item, VisualSlot slot)
		{
			VisualSlotContent content = new VisualSlotContent();
			if(item != null)
			{
				content.Proto = item.Prototype;
				content.Adornments = item.GetVisualAdornments();
			}

			UnityEngine.GameObject visual = Script.Visuals.SetVisualSlot(slot, content);
			if(visual)
			{
				Script.Visuals.DispatchCallbacks(visual, slot, ActiveItem, this);

				if( CSingleton<CCameraManager>.Instance != null && CSingleton<CCameraManager>.Instance.activeCamera != null &&
					IsLocal )
				{
					CSingleton<CCameraManager>.Instance.activeCamera.UpdateActiveItemRendering(slot);
				}

				VisualSlotContentScript sc = visual.GetComponentInChildren<VisualSlotContentScript>();
				if(sc)
				{
					sc.OnActivate(ActiveItem, this);
				}
			}
		}
		public void						_UpdateActiveItemVisual()
		{
			// Does nothing while Script is null.
			if(Script != null)
				_UpdateVisualSlotAndDispatchCallbacks(_activeItem, VisualSlot._BEGIN);
		}

		public void						_UpdateEquipmentVisual(EquipmentSlot slot)
		{
			if(Script != null)
				_UpdateVisualSlotAndDispatchCallbacks(GetEquippedItem(slot),
					                                  EquipmentSlotUtility.ToVisualSlot(slot));
		}

		// Active item

		public Item						ActiveItem
		{
			get
			{
				return _activeItem;
			}
		}

		public Transform				ActiveWeaponBarrel
		{
			get
			{
				if(_activeWeaponBarrel == null)
				{
					// Found once by searching the player hierarchy for a child named BarrelEnd,
					// then cached.
					_activeWeaponBarrel = this.GO.transform.FindChildRecursive("BarrelEnd");
				}
				return _activeWeaponBarrel;
			}
		}

		private RangedWeaponModule _activeRangedWeapon;
		public RangedWeaponModule	ActiveRangedWeapon
		{
			get { return _activeRangedWeapon; }
			set { _activeRangedWeapon = value; }
		}

		/// <summary>
		/// Reads the active hotbar slot rather than ActiveItem, so a broken item that became a null
		/// active item still reports its module here.
		/// </summary>
		public RangedWeaponModule	WeaponSelectedOnHotbar
		{
			get
			{
				var slot = GetActiveHotbarSlot();
				if(slot.Item != null && slot.Item.Entity != null)
				{
					return slot.Item.Entity.GetModule<RangedWeaponModule>();
				}

				return null;
			}
		}

		public bool	IsWeaponSelectedOnHotbar
		{
			get { return WeaponSelectedOnHotbar != null; }
		}

		/// <summary>
		/// Returns at once when the item is unchanged. Otherwise it withdraws the old item's held
		/// bonuses, applies the new item's, refreshes the visual and holding setup, and raises the
		/// change callback.
		/// </summary>
		public void						SetActiveItem(Item value)
		{
			if(_activeItem != value)
			{
				// Only items without an equipment slot grant their passive attributes while held.
				if(_activeItem != null && _activeItem.Prototype.EquipSlot == EquipmentSlot.INVALID) {
					_OnItemUnequipped(_activeItem.Prototype);
				}

				_activeItem = value;

				if(_activeItem != null && _activeItem.Prototype.EquipSlot == EquipmentSlot.INVALID) {
					_OnItemEquipped(_activeItem.Prototype);
				}

				_UpdateActiveItemVisual();
				SetupHoldingActiveItem();
				Callbacks.OnActiveItemChanged(value);
				this.HoldingTool();
			}
		}

		private RangedWeaponModule	_lastActiveWeapon;
		public void						HoldingWeapon()
		{
			// Recomputed from the active item on every call; a null active item clears it.
			ActiveRangedWeapon = _activeItem == null ? null : _activeItem.Entity.GetModule<RangedWeaponModule>();

			// No weapon when swimming or flying
			if((Motion.Type == MotionType.FLY && !HasPassiveSkill(PlayerAttribute.FLYING)) || Motion.Type == MotionType.SWIM)
			{
				// Flying without the FLYING skill, or swimming, sets the ranged animation type to
				// -1 and disables aim IK, and the local player also loses the reticle.
				SetAnimatorParameter("RangedType", -1);
				SetAimIK(false);
				if(IsLocal)
				{
					ylands.gui.g.YCanvasGUI.ReticleShown = false;
				}
			}
			else {
				if(HasFireArmActive)
					SetAnimatorParameter("RangedType", (int) ActiveRangedWeapon.Facet.Type);

                ToggleAnimation("HoldingWeapon", HasFireArmActive);

                if(IsLocal)
				{
					// Weapon to shoot with
					if(ActiveRangedWeapon != null && !IsOperatingMachine)
					{
						if(CSingleton<CCameraManager>.Instance != null)
						{
							CSingleton<CCameraManager>.Instance.ShootingMode = true;
							// The crosshair variant follows whether the aiming camera is active.
							ActiveRangedWeapon.SetCrossHair(g.CameraMgr.activeCameraType == CCameraManager.ECameraType.Aiming);
						}
					}
					// No weapon to shoot with
					else
					{
						if(CSingleton<CCameraManager>.Instance != null)
						{
							CSingleton<CCameraManager>.Instance.ShootingMode = false;
						}
						if(ylands.gui.g.YCanvasGUI && CSingleton<CCameraManager>.Instance && CSingleton<CCameraManager>.Instance.activeCamera)
							ylands.gui.g.YCanvasGUI.ReticleShown = CSingleton<CCameraManager>.Instance.activeCamera.ShowReticle;
					}
				}
				// Aim IK: either in player and NPCs but turns off if they don't have a weapon in hand
				SetAimIK(ActiveRangedWeapon != null);
			}
			_lastActiveWeapon = ActiveRangedWeapon;
		}

		/// <summary>
		/// True only when an item is active, it has a ranged module and that module reports a
		/// firearm.
		/// </summary>
		public bool						HasFireArmActive		{ get { return _activeItem != null && ActiveRangedWeapon != null && ActiveRangedWeapon.IsFireArm(); } }

		public void						SetupHoldingActiveItem()
		{
			HoldingWeapon();
			this.HoldingTool();
		}

		public bool						PreparingRanged			{ get { return _tRangedPrepareStart > 0f; } }

		public bool						IsReadyToShoot
		{
			get
			{
				// Swimming always blocks shooting, whatever _readytoShoot holds.
				return _readytoShoot && Motion.Type != MotionType.SWIM;
			}

			set
			{
				_readytoShoot = value;
			}
		}

		public void RangedRelease(Ray[] rays, float tDrawEnd)
		{
			// Shoot
			if(ActiveRangedWeapon != null)
				ActiveRangedWeapon.Shoot(this, rays, tDrawEnd);
		} // RangedRelease

		// Sets the Weapon Rest position
		public void RestRangedWeapon(bool bWithCd)
		{
			// When bWithCd is true the active item must not be null, since its prototype's
			// WeaponSpeed gives the cooldown.
			if(ActiveRangedWeapon != null)
				ActiveRangedWeapon.RestWeapon(this);

			// Disable using of the weapon for some time depending on the weapon speed
			if(bWithCd)
			{
				float cooldown = ActiveItem.Prototype.WeaponSpeed;
				// Example: WeaponSpeed 0.8 at unpaused real time 12.0 blocks IsReadyToAct, and so
				// CanAct, until 12.8.
				_nextAllowedActionTime = YTime.UnpausedReal + cooldown;
				Callbacks.OnCooldownInvoked(cooldown);
			}
		}

		// Aim Direction
		private void SetAimIK(bool value)
		{
			// Dedicated servers never toggle aim IK.
			if(AimIK != null && !g.IsDedicatedServer)
			{
				AimIK.aimIK.enabled = value;
				AimIK.enabled = value;
			}
		} // SetAimIK

		public UnityEngine.Vector3		AimDirection
		{
			get
			{
				float pitch = AimPitch_X;
				float yaw = AimYaw_Y;
				// On a client, remote players use the replicated aim state instead of the local
				// fields.
				if(g.IsClient && !IsLocal)
				{
					var state = Script.PlayerController.state;
					pitch = state.AimPitchX;
					yaw = state.AimYawY;
				}

				// Pitch 0 and yaw 90 rotate Vector3.forward (0,0,1) to (1,0,0).
				return UnityEngine.Quaternion.Euler(pitch, yaw, 0) * UnityEngine.Vector3.forward;
			}
		}

		private Transform				_activeWeaponBarrel;

		public int						GetParentTransformId()
		{
			return _parentTransformId;
		}

		/// <summary>
		/// The id is stored even without a game object; OnGOAssigned applies it again once one
		/// exists.
		/// </summary>
		public void						_SetParentTransformId(int id)
		{
			_parentTransformId = id;
			if(GO)
			{
				_AssignTransformParentFromId(_parentTransformId);
			}
		}

		public void						_AssignTransformParentFromId(int id)
		{
			if(Transform)
			{
				UnityEngine.Transform xform = null;
				// Id 0 means no parent, so SetParent(null) moves the transform to the scene root.
				if(id != 0)
					xform = World.GetSynchronizedTransform(id);

				Transform.SetParent(xform);
			}
		}

		int _parentTransformId;

		public YAction					ActiveItemAction
		{
			get
			{
				if(ActiveItem == null)
					return null;

				return ActiveItem.Prototype.Action;
			}
		}

		public Item						GetEquippedItem(EquipmentSlot slot)
		{
			return _equipment[(int)slot];
		}

		// attribute properties follow the state value pairs
		private static int				GetAttributePropertyIndex(PlayerAttribute attribute)
		{
			// Example: attribute 3 maps to property 17.
			return (int)attribute + 14;
		}

		public float					GetAttributeValue(PlayerAttribute attribute)
		{
			// The effective value is the stored base plus the transient part from held and
			// equipped items.
			return _properties[GetAttributePropertyIndex(attribute)] + _attributesTransient[(int)attribute];
		}

		public float					GetBaseAttributeValue(PlayerAttribute attribute)
		{
			return _properties[GetAttributePropertyIndex(attribute)];
		}

		public float					GetTransientAttributeValue(PlayerAttribute attribute)
		{
			return _attributesTransient[(int)attribute];
		}

		public void						_ModTransientAttribute(PlayerAttribute attribute, float mod)
		{
			// Reads the value before and after, so zero-crossing reactions and callbacks see the
			// full effective value.
			float oldValue = GetAttributeValue(attribute);
			_attributesTransient[(int)attribute] += mod;
			AttributeValueChanged(attribute, oldValue, GetAttributeValue(attribute));
		}

		public void						ModBaseAttribute(PlayerAttribute attribute, float mod)
		{
			float oldValue = GetAttributeValue(attribute);
			int propIdx = GetAttributePropertyIndex(attribute);
			// The base part is written through SetProperty, unlike the transient part, which lives
			// only in _attributesTransient.
			SetProperty(propIdx, _GetProperty(propIdx) + mod);
			AttributeValueChanged(attribute, oldValue, GetAttributeValue(attribute));
		}

		private void					AttributeValueChanged(PlayerAttribute attribute, float oldValue, float newValue)
		{
			// Crossing from positive to zero or below, or back, triggers the matching handler; the
			// value callback fires on every call, even without a change.
			if(oldValue > 0f && newValue <= 0f)
			{
				OnAttributeZeroOrLess(attribute);
			}
			else if(oldValue <= 0f && newValue > 0f)
			{
				OnAttributePositive(attribute);
			}

			Callbacks.OnAttributeValueChange(attribute, newValue);
		}

		public void						_OnItemEquipped(ItemPrototype proto)
		{
			ApplyEquipmentAttributes(proto, 1f);
		}

		public void						_OnItemUnequipped(ItemPrototype proto)
		{
			ApplyEquipmentAttributes(proto, -1f);
		}

		/// <summary>
		/// Skills add ±1 and attributes add ±ValueToAdd. Two items that both grant FLYING give 2,
		/// so removing one leaves 1 and the skill stays active.
		/// </summary>
		private void					ApplyEquipmentAttributes(ItemPrototype equipment, float factor)
		{
			foreach(var skill in equipment.OnEquipPassiveSkills)
			{
				_ModTransientAttribute(skill, factor);
			}

			foreach(var pair in equipment.OnEquipPassiveAttributes)
			{
				_ModTransientAttribute(pair.Attribute, factor * pair.ValueToAdd);
			}
		}

		public override bool CanTurn
		{
			get
			{
				// A running action blocks turning unless its prototype allows it; the attribute at
				// UnitAttribute._BEGIN must also be above zero.
				return
					IsAlive &&
					(!IsActing || ExecutingAction.Action.Prototype.AllowTurning) &&
					!IsRagdolled &&
					!IsOperatingMachine &&
					GetAttributeValue(UnitAttribute._BEGIN) > 0f;
			}
		}
		public override bool CanMove
		{
			get
			{
				// Same rules as CanTurn, but the running action must allow movement instead.
				return
					IsAlive &&
					(!IsActing || ExecutingAction.Action.Prototype.AllowMovement) &&
					!IsRagdolled &&
					!IsOperatingMachine &&
					GetAttributeValue(UnitAttribute._BEGIN) > 0f;
			}
		}

		public float SpeedHackMod
		{
			// SetDefaultPlayerState starts this at 1, so MoveSpeed is unscaled by default.
			get { return GetProperty(PlayerProperties.SPEED_HACK); }
			set { SetProperty(PlayerProperties.SPEED_HACK, value); }
		}

		public override float MoveSpeed	{
			get
			{
				// 17 / 3.6 ≈ 4.72 is the base speed, also reported by MaxMoveSpeed.
				float spd = 17f / 3.6f;

				var atrVal = 100f;
				switch(Motion.Type)
				{
					case MotionType.FREE_FALL:
					case MotionType.WALK: atrVal = GetAttributeValue(PlayerAttribute.SPEED_FACTOR_WALKING); break;
					case MotionType.SWIM: atrVal = GetAttributeValue(PlayerAttribute.SPEED_FACTOR_SWIMMING); break;
					case MotionType.FLY: atrVal = GetAttributeValue(PlayerAttribute.SPEED_FACTOR_FLYING); break;
					// Motion types other than falling, walking, swimming and flying give zero
					// speed.
					default: spd = 0f; break;
				}

				// Example: walking factor 100, speed hack 1 and the UnitAttribute._BEGIN value 50
				// give 4.72 × 1 × 1 × 0.5 ≈ 2.36. That last factor never goes below zero.
				return spd * (atrVal/100f) * SpeedHackMod * Mathf.Max(0f, GetAttributeValue(UnitAttribute._BEGIN) / 100f);
			}
		}

		#region Common movable

		public void EnableGrounder(bool enable)
		{
			// Assumes the game object carries a Grounder component.
			GO.GetComponent<RootMotion.FinalIK.Grounder>().enabled = enable;
		}

		public bool IsDiving			{ get { return Motion.Type == MotionType.SWIM && Motion.SwimHeight < 0; } }
		/// <summary>
		/// Belly in water counts as swimming unless the player is controlling a vehicle.
		/// </summary>
		public bool IsSwimming			{ get { return Motion.SwimInfo.ActorBellyInWater && Motion.Type != MotionType.CONTROLLING_VEHICLE; } }
		public bool IsFlying			{ get { return Motion.Type == MotionType.FLY; } }

		public override bool CanJump
		{
			get
			{
				return IsAlive && !IsRagdolled && GetAttributeValue(UnitAttribute._BEGIN) > 0f;
			}
		}

		public override float MaxMoveSpeed
		{
			get
			{
				return 17f / 3.6f;
			}
		}

		public override CActorWaterInteraction WaterInteraction
		{
			get
			{
				return Script.WaterInteraction;
			}
		}

		public override CharacterController CharacterController
		{
			get
			{
				return Script.Controller;
			}
		}


		public override bool CanClimb
		{
			get
			{
				return true;
			}
		}

		public override float MaxClimbHeight
		{
			get
			{
				return 1.2f;
			}
		}

		#endregion

		public void _AddStatusEffect(StatusEffectInstance effect)
		{
			// The effect is listed before OnApply runs and callbacks fire after it.
			StatusEffects.Add(effect);
			effect.OnApply();
			Callbacks.OnStatusEffectGained(effect);
		}

		public void _RemoveStatusEffect(int atIndex)
		{
			var effect = StatusEffects[atIndex];
			effect.OnRemove();

			// OnRemove runs while the effect is still listed; the lost callback fires after
			// removal.
			StatusEffects.RemoveAt(atIndex);
			Callbacks.OnStatusEffectLost(effect);
		}

		public override void Update()
		{
			// do nothing if the player is not alive
			if(!IsAlive)
				return;

			// Dead players skip the base update and everything below.
			base.Update();

			if(TemporaryState != null)
			{
				TemporaryState.Update(this);
			}

			if(_tLastStateUpdateReal == 0)
				_tLastStateUpdateReal = YTime.Real;

			// Update state values
			float dtreal = YTime.Real - _tLastStateUpdateReal;
			// dtreal is the whole elapsed interval, for example 1.03 s, not a fixed step, so later
			// calls scale by the real time that passed.
			if(dtreal > STATE_UPDATE_PERIOD_REAL)
			{
				_tLastStateUpdateReal = YTime.Real;

				// the authority for states
				if(g.IsMaster)
				{
					// Only the master changes state values; other machines learn them through
					// property change handlers.
					UpdateStates(dtreal);
				}

				SimulateStatusEffects(dtreal);
			}

			// the authority for smashing animation
			if(g.IsMaster || IsLocal)
			{
				// Smash resolution runs on the master and on the owning client; only the master
				// applies damage inside SmashUpdate.
				SmashUpdate();
			}
		}

		private void SimulateStatusEffects(float dtReal)
		{
			// After a clear is fired on the master, the same index is examined again instead of
			// advancing.
			for(var i = 0; i < StatusEffects.Count;)
			{
				var effect = StatusEffects[i];
				if(effect.Simulate(dtReal) && g.IsMaster)
				{
					WuClearStatusEffect.Fire(this, i);
				}
				else
				{
					++i;
				}
			}
		}

		public CharacterBodyDescriptor		BodyDescriptor
		{
			get { return _bodyDescriptor; }
			private set { _bodyDescriptor = value; }
		}

		// Guistates

		private void DispatchStateChangeCallbacks(int state, bool silent = false)
		{
			// [0 hp, 1 hunger, 2 thirst, 3 stamina, 4 hypotermia, 5 overheat, 6 hydrophobia]
			UnitStateStage prev = _guiStateStages[state];
			UnitStateStage curr = null;

			// Definitions flagged ShowCurrentStage display the stage of the current value; the
			// others display the temperature-driven target stage.
			if(YUnitStateDefinitions.Values[state].ShowCurrentStage)
			{
				curr = _stateStages[state];
			}
			else
			{
				curr = _targetStateStages[state];
			}

			// when our computed state stage is not what is shown in GUI
			if(curr != prev)
			{
				if(IsLocal)
				{
					// Only the local player records and announces GUI stages; the very first stage
					// is announced silently because prev is null.
					_guiStateStages[state] = curr;

					Callbacks.OnGUIStateStageChange(curr, silent || prev == null);
				}
				// For states 4 and 5 the stage index is written to a property, which the static
				// constructor routes to _clientHandleOverheatAndHypotermiaVisuals.
				if(state == 4)
				{
					SetProperty(PlayerProperties.HYPOTERMIA_GUI_VISUAL, curr.Idx);
				}
				if(state == 5)
				{
					SetProperty(PlayerProperties._ATTRIBUTES_END, curr.Idx);
				}
			} // if curre<>prev
		} // DispatchStateChangeCallbacks()

		/// <summary>
		/// Cause of the last death, with the attacker and the weapon the attacker held.
		/// </summary>
		public				struct DieCause
		{
			public DamageCause	causeType;
			public Yuid			attacker;
			public Yuid			weapon;
		}

		private DieCause	_dieCause;

		public DieCause LastDieCause
		{
			get
			{
				return _dieCause;
			}
		}

		/// <summary>
		/// With a null source only the cause is updated; attacker and weapon keep their previous
		/// values.
		/// </summary>
		private void SetLastDieCause(DamageCause damageCause, Entity damageSource)
		{
			_dieCause.causeType = damageCause;
			// The weapon uid is recorded only when the source is a player holding an item; other
			// sources store an empty weapon.
			if(damageSource != null)
			{
				Yuid weaponUid = Yuid.Empty;

				Player sourcePlayer = damageSource as Player;
				if(sourcePlayer != null && sourcePlayer.ActiveItem != null)
				{
					weaponUid = sourcePlayer.ActiveItem.Uid;
				}

				_dieCause.attacker = damageSource.Uid;
				_dieCause.weapon = weaponUid;
			}
		}

		private void UpdateStateStage(int stateidx, float percentage)
		{
			_stateStages[stateidx] = YUnitStateDefinitions.GetResultStateStage(stateidx, percentage);
		}

		private void UpdateStateTargetStage(int stateidx, float percentage)
		{
			// Immunity maps the target stage as if the state were full.
			_targetStateStages[stateidx] = YUnitStateDefinitions.GetResultStateStage(stateidx, IsImmuneToLoseState(stateidx) ? 1f : percentage);
		}

		/// <summary>
		/// INVINCIBLE covers every state. State 1 is also immune when no connection controls the
		/// player. Case 2 returns true unconditionally, so UpdateStates and the U-prefixed setters
		/// always skip that state.
		/// </summary>
		private bool IsImmuneToLoseState(int state)
		{
			if(HasPassiveSkill(PlayerAttribute.INVINCIBLE)) return true;

			switch(state)
			{
				case 4: return HasPassiveSkill(PlayerAttribute.CANNOT_DIE_BY_FREEZING);
				case 5: return HasPassiveSkill(PlayerAttribute.CANNOT_DIE_BY_OVERHEATING);
				case 1: if(ControllingConnection == null) return true;
						return HasPassiveSkill(PlayerAttribute.CANNOT_DIE_BY_HUNGER);
				case 2: return true;
				case 6: return HasPassiveSkill(PlayerAttribute.CANNOT_DIE_BY_SUFFOCATION);
			}
			return false;
		}

		/// <summary>
		/// Immune states are left untouched. A stage change triggers callbacks, and any HP change
		/// is checked for death at once.
		/// </summary>
		public void						UModStateValue(int state, float mod)
		{
			if(IsImmuneToLoseState(state))
			{
				return;
			}

			// auth
			UnitStateStage before = _stateStages[state];
			UpdateStateStage(state, StatesDoMod(state, mod));
			if(_stateStages[state] != before)
			{
				DispatchStateChangeCallbacks(state);
			}

			if(state == (int) UnitState.HP)
				UCheckDeath(StatesCurrentValue((int) UnitState.HP), null);
		}

		/// <summary>
		/// Immune states ignore the call entirely, so values cannot be lowered or raised through
		/// here.
		/// </summary>
		public void						USetStateValue(int state, StatisticValue val)
		{
			if(IsImmuneToLoseState(state))
			{
				return;
			}

			SetStateValueRaw(state, val);
		}

		private void SetStateValueRaw(int state, StatisticValue val)
		{
			// hp might only be 0<=hp<=max, but other states are allowed to do anything
			val.Max = val.Max < 1f ? 1f : val.Max;
			// Max is raised to at least 1 and current is clamped into [0, max]: max 0.5 with
			// current 3 becomes 1 and 1.
			val.Current = Mathf.Clamp(val.Current, 0, val.Max);

			UnitStateStage before = _stateStages[state];
			StatesDoSetRaw(state, val.Current, val.Max);
			UpdateStateStage(state, val.Percentage);
			if(_stateStages[state] != before) DispatchStateChangeCallbacks(state);

			// Only the master checks for death after a raw set.
			if(g.IsMaster && state == (int) UnitState.HP)
				UCheckDeath(StatesCurrentValue((int) UnitState.HP), null);
		}

		/// <summary>
		/// Hit zone index order: 0 body, 1 feet, 2 head, 3 legs; a random index picks the zone for
		/// single hits.
		/// </summary>
		public static readonly EquipmentSlot[] HitZoneToEquipSlot =
		{
			EquipmentSlot.BODY,
			EquipmentSlot.FEET,
			EquipmentSlot.HEAD,
			EquipmentSlot.LEGS
		};

		private void HandleArmorMitigatedHit(DamageInstance instance)
		{
			int hitzone = UnityEngine.Random.Range(0, HitZoneToEquipSlot.Length);
			HandleHitzoneHit(instance, hitzone);
		}

		private void HandleHitzoneHit(DamageInstance instance, int hitzone)
		{
			EquipmentSlot slot = HitZoneToEquipSlot[hitzone];
			Item equip = GetEquippedItem(slot);
			if(equip != null && equip.Prototype.BlocksDamage)
			{
				// The armour's prototype resistances first reduce the damage stored in the
				// instance.
				equip.Entity.Prototype.Resistances.Mitigate(instance.Type, ref instance.Damage);
				float totalDamage = instance.Damage;
				float blockedFactor = equip.Prototype.DamageBlockFactor;
				float blockedAmount = totalDamage * blockedFactor;

				DamageType originalDamageType = instance.Type;

				// Example: damage 20 after armour resistance with block factor 0.75 sends 15 to
				// the armour as type _BEGIN and 5 of the original type to the player.
				if(blockedFactor > 0)
				{
					instance.Damage = blockedAmount;
					instance.Type = DamageType._BEGIN;
					equip.Entity.UReceiveDamage(instance);
				}

				// The same instance object is mutated and reused for the armour share and the
				// player share.
				if(blockedFactor < 1.0f)
				{
					float unblockedAmount = totalDamage - blockedAmount;
					instance.Damage = unblockedAmount;
					instance.Type = originalDamageType; //Apply rest of the damage using damage type from the weapon
					HandleDamageTakenDefault(instance, hitzone, true);
				}
			}
			else
			{
				HandleDamageTakenDefault(instance, hitzone, true);
			}
		}

		/// <summary>
		/// Resistances are flat amounts subtracted from damage; type _BEGIN, used for the armour
		/// share, has none.
		/// </summary>
		private float GetDamageMitigation(DamageType type)
		{
			switch(type)
			{
				case DamageType.Cold: return GetAttributeValue(PlayerAttribute.RESISTANCE_COLD);
				case DamageType.Fire: return GetAttributeValue(PlayerAttribute.RESISTANCE_FIRE);
				case DamageType.Energy: return GetAttributeValue(PlayerAttribute.RESISTANCE_ENERGY);
				case DamageType.Slashing: return GetAttributeValue(PlayerAttribute.RESISTANCE_SLASHING);
				case DamageType.Crushing: return GetAttributeValue(PlayerAttribute._RESISTANCES_BEGIN);
				case DamageType.Piercing: return GetAttributeValue(PlayerAttribute.RESISTANCE_PIERCING);
				case DamageType.Explosive: return GetAttributeValue(PlayerAttribute.RESISTANCE_EXPLOSIVE);
				case DamageType._BEGIN: return 0;
				default:
					CDebug.UnhandledCase(type);
					return 0;
			}
		}

		private void HandleDamageTakenDefault(DamageInstance damage, int hitzone, bool min1)
		{
			damage.Damage = damage.Damage - GetDamageMitigation(damage.Type);
			// Example: damage 8 against resistance 10 gives -2, then 1 for armour-routed hits
			// (min1) or 0 for other causes.
			damage.Damage = min1 ? Mathf.Max(1f, damage.Damage) : Mathf.Max(0f, damage.Damage);

			UnitStateStage before = _stateStages[(int) UnitState.HP];
			UpdateStateStage((int) UnitState.HP, StatesDoMod((int) UnitState.HP, -damage.Damage));

			if(_stateStages[(int) UnitState.HP] != before)
			{
				DispatchStateChangeCallbacks((int) UnitState.HP);
			}

			float curhp = StatesCurrentValue((int) UnitState.HP);
			// The event carries the final damage, the hit zone (-1 for non-zone damage) and the HP
			// left.
			EvtPlayerDamageTaken.Fire(BoltScript, damage, hitzone, curhp);

			UCheckDeath(curhp, damage);
			Touch();
		}

		private void HandleExplosiveDamage(DamageInstance damage)
		{
			int zoneCount = HitZoneToEquipSlot.Length;
			// Damage is split evenly over all four zones and rounded up: 10 damage gives ceil(2.5)
			// = 3 per zone, 12 in total before mitigation.
			int resultDamageSingleZone = Mathf.CeilToInt(damage.Damage / zoneCount);

			float original = damage.Damage;

			DamageType type = damage.Type;

			for(int zone = 0; zone < zoneCount; zone++)
			{
				// Each zone takes its own share: a zone's armour and resistances change the instance.
				damage.Damage = resultDamageSingleZone;
				damage.Type = type;
				HandleHitzoneHit(damage, zone);
			}

			// Damage and type are restored, so callers see the instance as it arrived.
			damage.Damage = original;
			damage.Type = type;
		}

		protected override void HandleDamageTaken(DamageInstance damageInstance)
		{
			if(IsDead)
				return;

			// While the trial panel is open, damage is ignored.
			if(ylands.gui.g.YCanvasGUI.IsTrialPanelActive())
				return;

			DamageCause cause = damageInstance.Cause;
			// Admin wrath bypasses the damage immunities; all other causes are blocked by them.
			if(cause != DamageCause.WRATH_OF_ADMIN)
			{
				if(HasPassiveSkill(PlayerAttribute.CANNOT_DIE_BY_DAMAGE) || HasPassiveSkill(PlayerAttribute.INVINCIBLE))
				{
					return;
				}
			}

			if(cause == DamageCause.EXPLOSION)
			{
				HandleExplosiveDamage(damageInstance);
			}
			else if(cause == DamageCause.HIT_BY_ACTOR || cause == DamageCause.HIT_BY_PROJECTILE)
			{
				HandleArmorMitigatedHit(damageInstance);
			}
			else
			{
				HandleDamageTakenDefault(damageInstance, -1, false);
			}
		}

		/// <summary>
		/// Examples: both states full gives 37; hypothermia full and overheating at half gives 41 +
		/// 0.5 × -4 = 39; overheating full and hypothermia at half gives 35 + 0.5 × 2 = 36.
		/// </summary>
		public float					GetBodyTemperature()
		{
			float maxHyp = StatesMaxValue((int) UnitState.HYPOTERMIA);
			float curHyp = StatesCurrentValue((int) UnitState.HYPOTERMIA);
			float maxOve = StatesMaxValue((int) UnitState.OVERHEATING);
			float curOve = StatesCurrentValue((int) UnitState.OVERHEATING);

			// so temeperature doesn't mess it up when nobody is losing it
			if(curHyp == maxHyp && curOve == maxOve)
				return idealBodyTemperature;

			// when the player is being overheated
			if(curHyp == maxHyp)
				return maxBodyTemperature + ((curOve/maxOve)) * overheatTemeperatureDelta;

			// when they are losing their heat
			if(curOve == maxOve)
				return minBodyTemperature + ((curHyp/maxHyp)) * hypotermiaTemeperatureDelta;

			// they cannot be both--failsafe between the two
			UnityEngine.Debug.Log("Maybe this should not happened");
			// When neither state is full, the two temperatures are averaged.
			return (maxBodyTemperature + ((curOve/maxOve)) * overheatTemeperatureDelta
			     + minBodyTemperature + ((curHyp/maxHyp)) * hypotermiaTemeperatureDelta) / 2f;

		} // GetBodyTemperature

		private void						UpdateBodyWarmth(float deltaReal)
		{
            // Ambient temperature is sampled at the player or, when anchored, at the anchor
            // entity, which also decides the water position.
            float ambient = World._heatSimulation.GetAmbientTemperature(Position, this, out var inWater);

            if (Anchor != null)
            {
                ambient = World._heatSimulation.GetAmbientTemperature(Anchor.Entity.Position, this, out inWater);
            }

			// Below -270 ambient, HP drops by half of MaxHP per second of elapsed time.
			if(ambient < -270)
			{
				StatesDoMod((int) UnitState.HP, -(MaxHP*deltaReal/2));
			}

			float mod = 0;
			// The warmth attribute and loss rate follow the water position; partial immersion
			// averages the water and air values.
			switch(inWater)
			{
				case HeatSimulation.PlayerWaterPosition.InWaterFully:
					ambient += GetAttributeValue(PlayerAttribute.WARMTH_FACTOR_WATER);
					mod = World._heatSimulation.PlayerLoosingTemperatureSpeedWater;
					break;
				case HeatSimulation.PlayerWaterPosition.InWaterPartially:
					ambient += GetAttributeValue(PlayerAttribute._BEGIN)*0.5f
						+ GetAttributeValue(PlayerAttribute.WARMTH_FACTOR_WATER)*0.5f;
					mod = (World._heatSimulation.PlayerLoosingTemperatureSpeedWater + World._heatSimulation.PlayerLoosingTemperatureSpeedAir)/2;
					break;
				case HeatSimulation.PlayerWaterPosition.OutOfWater:
					ambient += GetAttributeValue(PlayerAttribute._BEGIN);
					mod = World._heatSimulation.PlayerLoosingTemperatureSpeedAir;
					break;
			}

			float current = GetBodyTemperature();

			float min = 0;
			switch(inWater)
			{
				case HeatSimulation.PlayerWaterPosition.InWaterFully:
					min = World._heatSimulation.PlayerComfortMinTemperatureWater;
					break;
				case HeatSimulation.PlayerWaterPosition.InWaterPartially:
					min = (World._heatSimulation.PlayerComfortMinTemperatureWater + World._heatSimulation.PlayerComfortMinTemperatureAir)/2;
					break;
				case HeatSimulation.PlayerWaterPosition.OutOfWater:
					min = World._heatSimulation.PlayerComfortMinTemperatureAir;
					break;
			}
			// The cold target shifts ambient by the gap between the ideal body temperature and the
			// comfort minimum for the water position.
			float targCold = ambient + idealBodyTemperature - min;
			float maxHyp = StatesMaxValue((int) UnitState.HYPOTERMIA);
			float resCold = HeatSimulation.NewtonCooling(current, targCold, mod, deltaReal);
			// Example: max 100 and a result of 36 give (36 - 35) / 2 × 100 = 50; a result of 38
			// gives 150, capped at 100.
			float modhyp = Mathf.Min(maxHyp, ((resCold - minBodyTemperature) / hypotermiaTemeperatureDelta) * maxHyp);

			// Each update may lower the state by at most PlayerMaxHealthLoseS per second of
			// elapsed time.
			modhyp = Mathf.Max(deltaReal * -World._heatSimulation.PlayerMaxHealthLoseS, modhyp);

			// StatesDoSet raises the value to max for an immune player.
			StatesDoSet((int) UnitState.HYPOTERMIA, modhyp, maxHyp);
			// the state stage works as follow: (we get 100% in each of these two ranges)
			// cold is 35 - 37    --   -- --   37 - 39
			// hot   is 37 - 39   --   -- --   35 - 37
			float stage = Mathf.Clamp((targCold - minBodyTemperature)/hypotermiaTemeperatureDelta, 0, 1);
			// Example: a cold target of 36 gives a stage fraction of (36 - 35) / 2 = 0.5.
			UpdateStateTargetStage((int) UnitState.HYPOTERMIA, stage);
			DispatchStateChangeCallbacks((int) UnitState.HYPOTERMIA);

			switch(inWater)
			{
				case HeatSimulation.PlayerWaterPosition.InWaterFully:
					min = World._heatSimulation.PlayerComfortMaxTemperatureWater;
					break;
				case HeatSimulation.PlayerWaterPosition.InWaterPartially:
					min = (World._heatSimulation.PlayerComfortMaxTemperatureWater + World._heatSimulation.PlayerComfortMaxTemperatureAir)/2;
					break;
				case HeatSimulation.PlayerWaterPosition.OutOfWater:
					min = World._heatSimulation.PlayerComfortMaxTemperatureAir;
					break;
			}
			// The same min variable now holds the comfort maximum for the water position.
			float targWarm = ambient + idealBodyTemperature - min;
			float maxOve = StatesMaxValue((int) UnitState.OVERHEATING);
			float resWarm = HeatSimulation.NewtonCooling(current, targWarm, mod, deltaReal);
			// Example: max 100 and a result of 39 give (39 - 41) / -4 × 100 = 50; results of 41 or
			// above give zero or less.
			float modove = Mathf.Min(maxOve, ((resWarm - maxBodyTemperature) / overheatTemeperatureDelta) * maxOve);

			modove = Mathf.Max(deltaReal * -World._heatSimulation.PlayerMaxHealthLoseS, modove);

			StatesDoSet((int) UnitState.OVERHEATING, modove, maxOve);
			stage = Mathf.Clamp((targWarm - maxBodyTemperature) / overheatTemeperatureDelta, 0, 1);
			UpdateStateTargetStage((int) UnitState.OVERHEATING, stage);
			DispatchStateChangeCallbacks((int) UnitState.OVERHEATING);
		}

		// g.IsMaster -> calculate next state
		private void						UpdateStates(float dtreal)
		{
			// UpdateStates runs only on the master (see Update).
			if(IsDead)
				return;

			for(int state = (int) UnitState._BEGIN; state < (int) UnitState._COUNT; state++)
			{
				// skip hydrophobia when not diving
				if(state == (int) UnitState.HYDROPHOBIA && !IsDiving)
					continue;

				if(IsImmuneToLoseState(state))
					continue;

				//track state stage for gui
				UnitStateStage before = _stateStages[state];
				// The change per update is the current stage's StateValueImpact times elapsed
				// seconds, taken from the stage before this update.
				float newval = StatesDoMod(state, before.StateValueImpact * dtreal);
				UpdateStateStage(state, newval);

				// hypo/hyperthermia stages depend on temeprature, not on initial values
				if(state == (int) UnitState.OVERHEATING || state == (int) UnitState.HYPOTERMIA)
					continue;

				DispatchStateChangeCallbacks(state);
			}
			// Out of the water, or when immune, suffocation is refilled to max every update.
			if(!IsDiving || IsImmuneToLoseState((int) UnitState.HYDROPHOBIA))
			{
				float maxHydro = StatesMaxValue((int) UnitState.HYDROPHOBIA);
				StatesDoSet((int) UnitState.HYDROPHOBIA, maxHydro, maxHydro);
				UpdateStateStage((int) UnitState.HYDROPHOBIA, 1f);
				DispatchStateChangeCallbacks((int) UnitState.HYDROPHOBIA);
			}

			// Temperature runs after the generic pass, so its states get their stages from the
			// temperature model.
			UpdateBodyWarmth(dtreal);

			bool hpNotdepleted = false;
			for(int state = 0; state < (int) UnitState._COUNT; state++)
			{
				float val = StatesCurrentValue(state);
				if(val <= 0)
				{
					// Example: impact -2 per second, 1 s elapsed and a current value of -1 give
					// -3, so 3 damage of the state's mapped cause.
					float impact = _stateStages[state].StateValueImpact * dtreal + val;
					// punish
					float damageAmount = Mathf.Abs(impact);
					DamageCause cause = (DamageCause)_unitStateToDamageCauseIndex[state];
					DamageType dmgTypeIfApplicable = DamageType._BEGIN;

					if(damageAmount > 0)
					{
						UReceiveDamage(damageAmount, null, cause, dmgTypeIfApplicable);
					}

					// Any state at or below zero, even one that deals no damage, blocks HP
					// regeneration for this update.
					hpNotdepleted = true;
				}
			}

			if(!hpNotdepleted)
			{
				// regenerate since all states >= 0
				StatesDoMod((int) UnitState.HP, MaxHP * dtreal * 0.00083333335f);
			}

			// The HP stage and the death check are refreshed after damage and regeneration.
			UpdateStateStage((int) UnitState.HP, StatesPercentage((int) UnitState.HP));
			DispatchStateChangeCallbacks((int) UnitState.HP);
			UCheckDeath(StatesCurrentValue((int) UnitState.HP), null);
		}

		public bool				CanRespawn()
		{
			if(!_canRespawn)
			{
				return false;
			}

			return true;
		}

		public bool				AwaitingRespawn()
		{
			return IsDead && _canRespawn;
		}

		public UnityEngine.Vector3	RespawnPoint { get { return _respawnPoint; } }
		public byte				RespawnCount { get { return _respawnCount; } }

		// STATES

		private static readonly int[] _stateToPropertyIndex;

		/// <summary>
		/// Each state's current value sits at its mapped property index and its max at the next
		/// index.
		/// </summary>
		public StatisticValue	GetStateValue(int state)
		{
			int index = _stateToPropertyIndex[state];
			return new StatisticValue(_properties[index], _properties[index + 1]);
		}

		public UnitStateStage	GetStateStage(int state)
		{
			return _stateStages[state];
		}

		public void				StatesLoadDefaults()
		{
			// no nulls at this stage
			for(int state = 0; state < (int) UnitState._COUNT; state++)
			{
				//real default max value
				float defMax = YUnitStateDefinitions.Values[state].BaseMaxValue;
				float currDefVal = defMax;
				// Both current and max start at the definition's base max, so every state starts
				// full with fraction 1.
				StatesDoSet(state, defMax, currDefVal);
				UpdateStateStage(state, defMax/currDefVal);
			}
		}

		private float			StatesCurrentValue(int state)
		{
			return GetStateValue(state).Current;
		}

		private float			StatesMaxValue(int state)
		{
			return GetStateValue(state).Max;
		}

		private float			StatesPercentage(int state)
		{
			return GetStateValue(state).Percentage;
		}

		/// <summary>
		/// Modifies through StatisticValue and returns the new fraction of max, which callers pass
		/// on as the stage input.
		/// </summary>
		private float			StatesDoMod(int state, float mod)
		{
			int propIdx = _stateToPropertyIndex[state];
			StatisticValue val = new StatisticValue(_properties[propIdx], _properties[propIdx + 1]);
			val.ModCurrentValue(mod);
			StatesDoSetRaw(state, val.Current, val.Max);
			return val.Percentage;
		}

		private void			StatesDoSet(int state, float current, float max)
		{
			// For an immune state, values below max are raised to max.
			if(IsImmuneToLoseState(state) && current < max)
			{
				current = max;
			}
			StatesDoSetRaw(state, current, max);
		}

		private void StatesDoSetRaw(int state, float current, float max)
		{
			int propIdx = _stateToPropertyIndex[state];

			float prevCur = GetProperty(PlayerProperties._BEGIN);
			SetProperty(propIdx, current);
			SetProperty(propIdx + 1, max);
			// HP callbacks fire only when the compared value differs from the new current.
			if(state == (int)UnitState.HP && prevCur != current)
				Callbacks.OnHpChanged.Invoke(this);

		}
		#region Client property change notices

		// (idx%2 == 0) ? current : max
		private static readonly int[]						_propertyToState;
		private static readonly int[]						_propertyToAttribute;

		/// <summary>
		/// Indexed by property; null entries mean no client handler for that property.
		/// </summary>
		private static readonly Entity.ClientPropertyChangeHandler[]	_changeHandlers;

		public override Entity.ClientPropertyChangeHandler[]			ClientPropertyChangeHandlers
		{
			get { return _changeHandlers; }
		}

		/// <summary>
		/// Marks a reverse mapping entry as a state's max property rather than its current
		/// property.
		/// </summary>
		const int										STATE_MAX_FLAG = 0x100;

		/// <summary>
		/// Builds the state-to-property map, its reverse with STATE_MAX_FLAG, the damage cause map,
		/// the attribute reverse map and the client handler table.
		/// </summary>
		static Player()
		{
			_stateToPropertyIndex = new int[(int) UnitState._COUNT];
			ArrayUtility.Fill(_stateToPropertyIndex, -1);

			_stateToPropertyIndex[(int)UnitState.HP] = (int)PlayerProperties.HP;
			_stateToPropertyIndex[(int)UnitState.HUNGER] = (int)PlayerProperties.HUNGER;
			_stateToPropertyIndex[(int)UnitState.THIRST] = (int)PlayerProperties.THIRST;
			_stateToPropertyIndex[(int)UnitState.OVERHEATING] = (int)PlayerProperties.OVERHEAT;
			_stateToPropertyIndex[(int)UnitState.HYPOTERMIA] = (int)PlayerProperties.HYPOTHERMIA;
			_stateToPropertyIndex[(int)UnitState.HYDROPHOBIA] = (int)PlayerProperties.SUFFOCATION;
			_stateToPropertyIndex[(int)UnitState.STAMINA] = (int)PlayerProperties.DIGESTION;

			_propertyToState = new int[(int)PlayerProperties._COUNT];
			ArrayUtility.Fill(_propertyToState, -1);

			for(int i = 0; i < (int)UnitState._COUNT; ++i)
			{
				// Example: a state at property p gives _propertyToState[p] = state and
				// _propertyToState[p + 1] = state | 0x100.
				_propertyToState[_stateToPropertyIndex[i]]	   = i;
				_propertyToState[_stateToPropertyIndex[i] + 1] = i | STATE_MAX_FLAG;
			}

			_unitStateToDamageCauseIndex = new int[(int)UnitState._COUNT];
			ArrayUtility.Fill(_unitStateToDamageCauseIndex, -1);
			_unitStateToDamageCauseIndex[(int)UnitState.HP] = (int)DamageCause.STARVING;
			_unitStateToDamageCauseIndex[(int)UnitState.HUNGER] = (int)DamageCause.STARVING;
			_unitStateToDamageCauseIndex[(int)UnitState.OVERHEATING] = (int)DamageCause.OVERHEATING;
			_unitStateToDamageCauseIndex[(int)UnitState.HYPOTERMIA] = (int)DamageCause.FREEZING;
			_unitStateToDamageCauseIndex[(int)UnitState.HYDROPHOBIA] = (int)DamageCause.SUFFOCATION;

			// attributes
			_propertyToAttribute = new int[(int)PlayerProperties._COUNT];
			ArrayUtility.Fill(_propertyToAttribute, -1);
			for(PlayerAttribute attr = PlayerAttribute._BEGIN; attr < PlayerAttribute._COUNT; ++attr)
			{
				_propertyToAttribute[GetAttributePropertyIndex(attr)] = (int)attr;
			}

			_changeHandlers = new Entity.ClientPropertyChangeHandler[(int)PlayerProperties._COUNT];

			Entity.ClientPropertyChangeHandler attrProp = _clientAttributePropertyChange;
			for(PlayerAttribute attr = PlayerAttribute._BEGIN; attr < PlayerAttribute._COUNT; ++attr)
			{
				_changeHandlers[GetAttributePropertyIndex(attr)] = attrProp;
			}

			Entity.ClientPropertyChangeHandler statsProp = _clientStatePropertyChange;
			for(int state = 0; state < (int)UnitState._COUNT; ++state)
			{
				// these stages are calculated from body temperature, no need to handle property updates for them
				if(state == (int)UnitState.OVERHEATING || state == (int)UnitState.HYPOTERMIA)
					continue;

				_changeHandlers[_stateToPropertyIndex[state]]		= statsProp;
				_changeHandlers[_stateToPropertyIndex[state] + 1]	= statsProp;
			}

			// Both temperature stage properties share one handler, which turns the stored stage
			// index back into a stage.
			Entity.ClientPropertyChangeHandler hotAndColdProp = _clientHandleOverheatAndHypotermiaVisuals;
			_changeHandlers[(int) PlayerProperties.HYPOTERMIA_GUI_VISUAL] = hotAndColdProp;
			_changeHandlers[(int) PlayerProperties._ATTRIBUTES_END] = hotAndColdProp;
		} // static constructor

		private static void _clientStatePropertyChange(Entity a, int property, float newValue)
		{
			Player who = (Player)a;
			int state = _propertyToState[property];

			// The value is stored before the flag is stripped and the stage recomputed, so the
			// percentage already uses it.
			who._properties[property] = newValue;
			state &= ~STATE_MAX_FLAG;
			who.UpdateStateStage(state, who.StatesPercentage(state));
			who.DispatchStateChangeCallbacks(state);
		}

		private static void _clientAttributePropertyChange(Entity a, int property, float newValue)
		{
			Player who = (Player)a;
			PlayerAttribute attribute = (PlayerAttribute)_propertyToAttribute[property];
			float oldValue = who.GetAttributeValue(attribute);

			// The new value is stored between reading old and new values, so zero-crossing
			// reactions run on the client as well.
			who._properties[property] = newValue;
			who.AttributeValueChanged(attribute, oldValue, who.GetAttributeValue(attribute));
		}

		private static void _clientHandleOverheatAndHypotermiaVisuals(Entity a, int property, float newValue)
		{
			Player who = (Player)a;
			who._properties[property] = newValue;
			UnitState target;
			// The property holds the stage index written by DispatchStateChangeCallbacks for
			// states 4 and 5.
			int arrayidx = (int) newValue;
			if(property == (int) PlayerProperties._ATTRIBUTES_END)
			{
				target = UnitState.OVERHEATING;
			}
			else
			{
				target = UnitState.HYPOTERMIA;
			}
			who.Callbacks.OnGUIStateStageChange(YUnitStateDefinitions.Values[(int)target].Stages[arrayidx], false);
		}
		#endregion
		#region Events

		protected override void HandleDeath(DamageInstance damageInstance)
		{
			base.HandleDeath(damageInstance);

			// remove effects
			for(;StatusEffects.Count > 0;)
			{
				// Always removes the first entry until the list is empty, so each effect's
				// OnRemove and lost callback run.
				_RemoveStatusEffect(0);
			}

			if(damageInstance != null)
			{
				SetLastDieCause(damageInstance.Cause, damageInstance.Source);
			}
			else
			{
				// Without a damage instance, the death is recorded with cause _START and no
				// source.
				SetLastDieCause(DamageCause._START, null);
			}

			// call game mode implementation of death event to determine if player can respawn
			CGameModeManager.Instance.OnPlayerDeath(this);

			if(Script != null)
			{
				Script.OnUnitDeath();
			}

			// also some operation must be granted only to the local authorized game process
			if(g.MachineOperatingMode != null && g.MachineOperatingMode.IsActive && IsOperatingMachine)
			{
				// Machine operation hands the controls back; otherwise the local player stops
				// driving or interrupts, and the death is reported.
				g.MachineOperatingMode.ReturnControlsToPlayer();
			}
			else if(IsLocal)
			{
				if(IsControllingVehicle)
				{
					CmdStopControllingVehicle.Fire(this);
				}
				else
				{
					CmdInterrupt.Fire();
				}

				global::Analytics.ReportPlayerDeath(this);
			}

			Callbacks.OnAliveStateChange(false);

			Callbacks.OnAliveStateChanged.Invoke(this);

			// Pending melee state is cleared, so no swing resolves after death.
			PendingSwing = false;
			_attackPointReached = false;
			PendingMeleeWeapon = null;
			_attackTarget = Yuid.Empty;
		}
		#endregion
		#region Positioning/interaction

		/// <summary>
		/// Returns true whenever the entity is the item's entity, even if no child with that name
		/// exists and xform stays null.
		/// </summary>
		private bool TryGetNamedTransformIfEntityMatches(Item item, Entity entity, string name, out Transform xform)
		{
			xform = null;
			if(item != null && item.Entity == entity)
			{
				xform = Transform.FindChildRecursive(name);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds a delegate that swaps a stored entity for a replacement in the same place: same
		/// equipment slot, or same inventory index plus every hotbar slot that pointed at the old
		/// item.
		/// </summary>
		public override ReplaceStoredEntityDelegate	GetStoredObjectReplacer(Entity entity)
		{
			var baseDelegate = base.GetStoredObjectReplacer(entity);
			if(baseDelegate != null)
				return baseDelegate;

			var item = entity.GetModule<Item>();
			if(item != null)
			{
				if(item.Prototype.EquipSlot != EquipmentSlot.INVALID && GetEquippedItem(item.Prototype.EquipSlot) == item)
				{
					// The replacement is accepted only if it carries an Item module.
					return x =>
					{
						var xitem = x.GetModule<Item>();
						if(xitem != null)
						{
							WuEquipmentChange.Fire(this, item.Prototype.EquipSlot, xitem);
							return true;
						}
						else
						{
							return false;
						}
					};
				}
				else
				{
					var inventoryIndex = Inventory.IndexOf(item);
					if(inventoryIndex >= 0)
					{
						// Hotbar indices are captured now, because the old item may be gone by the
						// time the delegate runs.
						List<int> hotbarReferences = SimpleObjectPool<List<int>>.Global.Acquire();
						for(var i = 0; i < HOTBAR_SLOT_COUNT; ++i)
						{
							if(_hotbarSlots[i].Data != item)
								continue;

							hotbarReferences.Add(i);
						}

						// With no hotbar references, the pooled list is returned at once and the
						// delegate skips hotbar work.
						if(hotbarReferences.Count == 0)
						{
							SimpleObjectPool<List<int>>.Global.Release(hotbarReferences);
							hotbarReferences = null;
						}

						// The delegate returns the pooled list when it runs, so it is meant to be
						// invoked once.
						return x =>
						{
							var all_good = false;

							var xitem = x.GetModule<Item>();
							if(xitem != null)
							{
								WuInventoryAdd.Fire(this, xitem, inventoryIndex, InventoryChangeCause.LOOT_AUTOMATIC);
								if(hotbarReferences != null)
								{
									for(var j = 0; j < hotbarReferences.Count; ++j)
									{
										WuHotbarSlotChange.Fire(this, new HotbarSlotData(xitem), hotbarReferences[j]);
									}
								}

								all_good = true;
							}

							if(hotbarReferences != null)
							{
								hotbarReferences.Clear();
								SimpleObjectPool<List<int>>.Global.Release(hotbarReferences);
							}

							return all_good;
						};
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Indices outside the hit zone table fall back to the player's own position and transform.
		/// </summary>
		public void						GetHitZonePosition(int hitZoneIndex, out UnityEngine.Vector3 pos, out UnityEngine.Transform root)
		{
			if(hitZoneIndex < 0 || hitZoneIndex >= HitZoneToEquipSlot.Length)
			{
				pos = Position;
				root = Transform;
				return;
			}

			EquipmentSlot slot = HitZoneToEquipSlot[hitZoneIndex];
			GetEquipSlotPosition(slot, out pos, out root);
		} // GetHitZonePosition
		/// <summary>
		/// Looks up a bone under the Hips child; slots without a bone here, or missing bones, keep
		/// the player position and transform.
		/// </summary>
		public void						GetEquipSlotPosition(EquipmentSlot slot, out UnityEngine.Vector3 pos, out UnityEngine.Transform root)
		{
			pos = Position;
			root = Transform;
			Transform hips = Transform.FindChild("Hips");
			Transform bone = null;
			if(slot == EquipmentSlot.BODY)
			{
				bone = hips.FindChildRecursive("Spine1");
			}
			else if(slot == EquipmentSlot.FEET)
			{
				bone = hips.FindChildRecursive("LeftFoot");
			}
			else if(slot == EquipmentSlot.LEGS)
			{
				bone = hips.FindChildRecursive("RightLeg");
			}
			else if(slot == EquipmentSlot.HEAD)
			{
				bone = hips.FindChildRecursive("Head");
			}

			if(bone)
			{
				root = bone;
				pos = root.position;
			}
		}
		/// <summary>
		/// Equipped head and back items use the parent of their visual slot object; body, feet and
		/// legs use bones; the active item uses the active visual slot.
		/// </summary>
		public override bool			GetStoredEntityPosition(Entity entity, out UnityEngine.Vector3 position, out UnityEngine.Transform optTransform)
		{
			position = Vector3.zero;
			optTransform = null;
			if(!Transform)
			{
				// happens when creating a player, then spawning it inside an animal
				return false;
			}

			GameObject visual;
			Item item = entity.GetModule<Item>();
			if(item != null && item.Prototype.EquipSlot != EquipmentSlot.INVALID)
			{
				var slot = item.Prototype.EquipSlot;
				if(_equipment[(int)slot] == item)
				{
					switch(slot)
					{
						case EquipmentSlot.HEAD:
						visual = Script.Visuals.GetVisualSlotObject(VisualSlot.HEAD);
						if(visual)
						{
							optTransform = visual.transform.parent;
							position = optTransform.position;
							return true;
						}
						break;

						case EquipmentSlot.BACK:
						visual = Script.Visuals.GetVisualSlotObject(VisualSlot.BACK);
						if(visual)
						{
							optTransform = visual.transform.parent;
							position = optTransform.position;
							return true;
						}
						break;

						case EquipmentSlot.BODY:
						GetEquipSlotPosition(EquipmentSlot.BODY, out position, out optTransform);
						return true;

						case EquipmentSlot.FEET:
						GetEquipSlotPosition(EquipmentSlot.FEET, out position, out optTransform);
						return true;

						case EquipmentSlot.LEGS:
						GetEquipSlotPosition(EquipmentSlot.LEGS, out position, out optTransform);
						return true;
					}
				}
			}
			
			// Reached for unequipped items and equipped items whose visual is missing; only the
			// active item gets a position.
			if(item == _activeItem)
			{
				visual = Script.Visuals.GetVisualSlotObject(VisualSlot._BEGIN);
				optTransform = visual.transform.parent;
				position = optTransform.position;
				return true;
			}

			return false;
		}

		public void						EnableDoorIteractor(bool enable)
		{
			// Toggles the first Rigidbody found in children, inactive ones included.
			Rigidbody r = GO.GetComponentInChildren<Rigidbody>(true);
			r.gameObject.SetActive(enable);
		}
		#endregion
		#region External movement (cinematics)

		public void						_SetMovementHandledExternally(bool externalMovementHandling)
		{
			// A counter rather than a flag, so nested users must pair every true with a false.
			_movementHandledExternally += (externalMovementHandling ? 1 : -1);
		}

		public bool						IsMovementHandledExternally()
		{
			return _movementHandledExternally > 0;
		}

		public void						DoMaybeLongMove(Vector3 target, System.Action onDone)
		{
			Player.DoMaybeLongMove(this, target, onDone);
		}
		private static void				DoMaybeLongMove(Player player, Vector3 target, System.Action onDone)
		{
			if(player.IsRagdolled || player.Anchor != null)
			{
				UnityEngine.Debug.LogError("Long move on anchored/ragdolled player");
			}

			var previousPosition = player.Position;
			player._SetGlobalPosition(target);
			// Moves over 100 units for a connected player wait for a load-state sync before
			// onDone; shorter moves call onDone at once.
			if(Vector3.Distance(previousPosition, target) > 100 &&
			   player.ControllingConnection != null)
			{
				WuSynchronizeLoadState.Fire(player.ControllingConnection, onDone, null);
			}
			else
			{
				onDone();
			}
		}

		private int						_movementHandledExternally;
		#endregion
		#region Temporary

		private CharacterBodyDescriptor _bodyDescriptor;

		#endregion
		#region Swinginggg

		public const float				StandUpFromSittingOnLand = 1.4f;
		public const float				StandUpFromLyingOnLand = 2.0f;

		public Item						PendingMeleeWeapon
		{
			get { return _pendingMeleeWeapon; }
			private set { _pendingMeleeWeapon = value; }
		}

		public bool						PendingDigSmash
		{
			get { return _pendingDigSmash; }
			private set { _pendingDigSmash = value; }
		}

		Item							_pendingMeleeWeapon;
		bool							_pendingDigSmash;

		public bool						PendingSwing
		{
			get { return _pendingSwing; }
			private set { _pendingSwing = value; }
		}

		/// <summary>
		/// Attacking follows CanAct exactly.
		/// </summary>
		public bool						CanAttack	{ get { return CanAct; } }
		/// <summary>
		/// A swing whose animation never reports its attack point resolves after 1.5 s.
		/// </summary>
		private const float				PendingSwingMaxTime = 1.5f;

		private void					SmashUpdate()
		{
			if(PendingSwing)
			{
				// Resolves when the animation reached its attack point or the timeout passed.
				if(_attackPointReached || UnityEngine.Time.timeSinceLevelLoad > PendingSwingEndTime)
				{
					PendingSwing = false;
					_attackPointReached = false;
					Item weapon = PendingMeleeWeapon;
					if(_attackTarget.IsValid)
					{
                        Entity attackTargetEntity = World.GetEntity(_attackTarget);
                        Entity collisionInstanceEntity = attackTargetEntity;
						if(attackTargetEntity != null && collisionInstanceEntity.IsValidAttackTarget && collisionInstanceEntity.Script != null)
						{
							Vector3 cp = collisionInstanceEntity.Script.Collider.ClosestPointOnBounds(Position);
							bool building = collisionInstanceEntity.Script.Entity.Prototype.Class.Contains(KnownTags.BuildingMaterials);
							// Building materials allow four times the squared reach, so the
							// distance limit doubles from 2.5 to 5 units.
							float reachMod = building ? REACH_SQR * 4 : REACH_SQR * 1;
							if((Position - cp).sqrMagnitude <= reachMod)
							{
								// The contact point is resampled from chest height (1.1 up) and
								// 0.25 to the side of the player's facing.
								Vector3 left = Vector3.Cross(new Vector3(Transform.forward.x, 0, Transform.forward.z), Vector3.down).normalized;
								Vector3 off = left * 0.25f;
								cp = collisionInstanceEntity.Script.Collider.ClosestPointOnBounds(Position + Vector3.up * 1.1f + off);

								ItemPrototype ip = weapon != null ? weapon.Prototype : null;
								// Without a weapon the hit deals 10 crushing damage; either way
								// ATTACK_MULTIPLIER scales it.
								float damage = 10;
								DamageType dt = DamageType.Crushing;
								if(ip != null)
								{
									damage = ip.WeaponDamage;
									dt = ip.WeaponDamageType;
								}

								damage *= GetAttributeValue(PlayerAttribute.ATTACK_MULTIPLIER);

								// Only the master applies damage and wear, and only if the
								// target's version still matches the one recorded by DoMelee.
								if(g.IsMaster && _meleeTargetVersion == collisionInstanceEntity.Version)
								{
									collisionInstanceEntity.UReceiveDamage(damage, this, DamageCause.HIT_BY_ACTOR, dt);

									if(weapon != null)
										g.DB.ItemWearAndTearInfo.Apply(weapon);
								}
							}
						}
					}
					else if(PendingDigSmash)
					{
						// A bare-handed dig uses strength 1 and the BODY art category.
						ArtCategory type = ArtCategory.BODY;
						int str = 1;
						if(weapon != null)
						{
							str = weapon.Prototype.DigStrength;
							type = weapon.Object.Prototype.ArtCategory;
						}

						// Wear is applied only when the smash reports success and a weapon was
						// used.
						if(YDigAction.DoSmash(_digSmashPosition, this, str, type) && weapon != null)
						{
							g.DB.ItemWearAndTearInfo.Apply(weapon);
						}
					}
				}
			}
		}

		private float					PendingSwingEndTime;
		private byte					_meleeTargetVersion;
		public Vector3					_digSmashPosition;

		public void						Melee(Yuid target)
		{
			// Items with zero weapon damage swing as bare hands, so the default damage applies and
			// they take no wear.
			if(ActiveItem != null && ActiveItem.Prototype.WeaponDamage == 0)
			{
				DoMelee(target, null);
			}
			else
			{
				DoMelee(target, ActiveItem);
			}
		}

		private void					DoMelee(Yuid target, Item weapon)
		{
			// Ignored when CanAttack is false.
			if(!CanAttack)
				return;

			PendingDigSmash = false;
			if(!target.IsValid)
			{
				// Without a target the swing becomes a dig smash at the terrain point, valid only
				// if the raycast found one.
				Script.Digging.RaycastTerrain();
				PendingDigSmash = Script.Digging.DiggPosValid;
				_digSmashPosition = Script.Digging.DigWorldTarget;
			}
			else if(g.IsMaster)
			{
				// On the master a missing target aborts the swing; otherwise its version is
				// recorded for SmashUpdate.
				var entity = World.GetEntity(target);
				if(entity != null)
				{
					_meleeTargetVersion = entity.Version;
				}
				else
				{
					return;
				}

			}

			// Sets the timeout and the pending state that SmashUpdate polls each Update.
			PendingSwingEndTime = UnityEngine.Time.timeSinceLevelLoad + PendingSwingMaxTime;
			PendingSwing = true;
			_attackPointReached = false;
			_attackTarget = target;
			PendingMeleeWeapon = weapon;
			Script.Animations.Melee(-1); //cannot be done locally: hits can be queued for animation start
		}
		#endregion
		#region Response on melee hit

		private bool					_pendingSwing;
		private bool					_attackPointReached = false;

		// melee notification
		public	void					OnAnimationAttackPointReached()
		{
			// Called by the animation; the next SmashUpdate on the master or local machine
			// resolves the hit.
			_attackPointReached = true;
		}
		#endregion

		public sealed override void AddToWorld(WorldData world, Entity storage)
		{
			// The storage helper begin and end calls bracket the whole insertion, including
			// carried items.
			var _ = Entity.EntityStorageHelperBegin(world);
			AddEntityToWorld(world, storage);
			for(var i = 0; i < _equipment.Length; ++i)
			{
				if(_equipment[i] != null)
				{
					// Equipment, inventory and catalogue instances are added with this player as
					// storage.
					EntityUtility.ConditionalAddToWorld(_equipment[i].Object, this, world);
				}
			}

			foreach(var item in Inventory.AllItems)
			{
				EntityUtility.ConditionalAddToWorld(item.Object, this, world);
			}

			foreach(var item in _mutableCatalogInstances)
			{
				EntityUtility.ConditionalAddToWorld(item.Object, this, world);
			}

			world.AddUnit(Uid, this);
			world._addPlayer(this);

			// Know-how is notified after the player is registered as a unit and player.
			KnowHow.OnAddToWorld();

			Entity.EntityStorageHelperEnd(world, _);
		}

		public override void RemoveFromWorld()
		{
			// Only the master detaches and removes carried items; all machines unregister the
			// player.
			KnowHow.OnRemoveFromWorld();

			if(g.IsMaster)
			{
				World.PlayersWithGo.Remove(this);

				for(var i = 0; i < _equipment.Length; ++i)
				{
					if(_equipment[i] != null)
					{
						_equipment[i].Entity._storage = null;
						_equipment[i].Object.RemoveFromWorld();
					}
				}

				foreach(var item in _inventory.AllItems)
				{
					item.Entity._storage = null;
					item.Object.RemoveFromWorld();
				}

				foreach(var item in _mutableCatalogInstances)
				{
					item.Entity._storage = null;
					item.Object.RemoveFromWorld();
				}
			}

			World._deletePlayer(this);
			World.RemoveUnit(Uid);
			base.RemoveFromWorld();
		}

		/// <summary>
		/// Runs when a game object is bound: registers the player for the master, wires aim IK,
		/// resets swing and action timing, and reapplies parent, anchor, temporary state and light.
		/// </summary>
		protected override void OnGOAssigned()
		{
			base.OnGOAssigned();

			if(g.IsMaster)
				World.PlayersWithGo.Add(this);

			// Assumes the game object carries a CAimIK component.
			AimIK = Transform.GetComponent<CAimIK>();
			AimIK.player = this;

			Motion.SwimYOffset = Script.ModelSpecification.SwimOffset;

			PendingSwing = false;
			_attackPointReached = false;
			IsLooting = false;
			_nextAllowedActionTime = 0;

			if(TemporaryState != null)
			{
				TemporaryState.OnGoAssigned(this);
			}

			if(Anchor != null)
			{
				Anchor.OnPlayerGoAssigned(this);
			}

			// Reapplies a parent id stored while the player had no game object.
			_SetParentTransformId(_parentTransformId);

			TurnCubeLight(HasPassiveSkill(PlayerAttribute.LIGHT_GLOW));

			OnGoAssignedCb(this);
		}

		protected override void OnGORemoved()
		{
			// The first-person mirror is removed before the base class releases the object.
			CopyVisualToFPSBody(false);

			base.OnGORemoved();

			if(g.IsMaster)
				World.PlayersWithGo.Remove(this);

			OnGoRemovedCb(this);
		}
		#region Key skill attributes hit

		/// <summary>
		/// INVINCIBLE refills every state; a single immunity refills its own state. The raw setter
		/// is needed because the U-prefixed setters return early once the player is immune.
		/// </summary>
		private void OnAttributePositive(PlayerAttribute attribute)
		{
			int state = -1;

			switch(attribute)
			{
				case PlayerAttribute.INVINCIBLE:
					for(var i = 0; i < (int) UnitState._COUNT; ++i)
					{
						var max = GetStateValue(i).Max;
						SetStateValueRaw(i, new StatisticValue(max, max));
					}
					return;

				case PlayerAttribute.CANNOT_DIE_BY_FREEZING: state = (int) UnitState.HYPOTERMIA; break;
				case PlayerAttribute.CANNOT_DIE_BY_OVERHEATING: state = (int) UnitState.OVERHEATING; break;
				case PlayerAttribute.CANNOT_DIE_BY_SUFFOCATION: state = (int) UnitState.HYDROPHOBIA; break;
				case PlayerAttribute.CANNOT_DIE_BY_HUNGER: state = (int) UnitState.HUNGER; break;
				case PlayerAttribute.CANNOT_DIE_BY_THIRST: state = (int) UnitState.THIRST; break;

				case PlayerAttribute.LIGHT_GLOW:
					TurnCubeLight(true);
					break;
			}

			if(state != -1)
			{
				var max = GetStateValue(state).Max;
				SetStateValueRaw(state, new StatisticValue(max, max));
			}
		}

		private void TurnCubeLight(bool on)
		{
			// Assumes a child named Cube light carrying CLightIntensityModifier once a transform
			// exists.
			if(Transform)
				Transform.FindChild("Cube light").GetComponent<CLightIntensityModifier>().Active = on;
		}

		private void OnAttributeZeroOrLess(PlayerAttribute skill)
		{
			switch(skill)
			{
				// Losing CATALOGUE empties every slot holding a non-item entry or a catalogue
				// item; plain items stay.
				case PlayerAttribute.CATALOGUE:
					for(var i = 0; i < HOTBAR_SLOT_COUNT; ++i)
					{
						var item = _hotbarSlots[i];
						if(item.Type == HotbarSlotContentType.EMPTY)
							continue;

						if(item.Type == HotbarSlotContentType.ITEM && (item.Item.Flags & ItemFlags.Mask_CatalogObject) == 0)
							continue;

						// Each clear is fired through the local dispatcher, pushed and popped
						// around the call.
						WorldUpdateDispatcher.PushCurrent(LocalUpdateDispatcher.Instance);
						WuHotbarSlotChange.Fire(this, default(HotbarSlotData), i);
						WorldUpdateDispatcher.PopCurrent();
					}
					break;

				case PlayerAttribute.LIGHT_GLOW:
					TurnCubeLight(false);
					break;
			}
		}

		public bool						HasPassiveSkill(PlayerAttribute skill)
		{
			// A skill is active when its effective value, base plus transient, is above zero.
			return GetAttributeValue(skill) > 0f;
		}
        #endregion

        public PlayerKnowhow            KnowHow
        {
            get { return _knowHow; }
            private set { _knowHow = value; }
        }

        public bool IsActing
        {
            get
            {
                return ExecutingAction != null;
            }
        }

        public bool HasInputOverridden()
        {
            return IsOperatingMachine || IsControllingVehicle;
        }

        public bool IsOperatingMachine
        {
            get
            {
                return Motion.Type == MotionType.OPERATING_MACHINE;
            }
        }

        public bool IsControllingVehicle
        {
            get
            {
                return Motion.Type == MotionType.CONTROLLING_VEHICLE;
            }
        }

        public Machine                  UsedMachine
        {
            get { return _usedMachine; }
            set { _usedMachine = value; }
        }
        public Vehicle                  UsedVehicle
        {
            get { return _usedVehicle; }
            set { _usedVehicle = value; }
        }

        public bool                     IsLooting { get; set; }


        /// <summary>
        /// Dead, ragdolled, animation-locked or vehicle-driving players cannot act, nor can flying
        /// ones without FLYING.
        /// </summary>
        public bool CurrentStateAllowsActing
        {
            get
            {
                if (IsDead || IsRagdolled)
                    return false;

                if ((Motion.Type == MotionType.FLY && !HasPassiveSkill(PlayerAttribute.FLYING)))
                    return false;

                if (Motion.Type == MotionType.ANIMATION_LOCKED)
                    return false;

                if (Motion.Type == MotionType.CONTROLLING_VEHICLE)
                    return false;

                return true;
            }
        }

		public bool CanOperateMachine
		{
			get
			{
				return CanAct && Motion.Type != MotionType.SWIM;
			}
		}

        public bool CanAct
        {
            get
            {
                // Also requires the cooldown to have passed and no action, looting, ranged draw,
                // pending swing or machine operation.
                if (!CurrentStateAllowsActing || ! IsReadyToAct || IsActing || IsLooting || PreparingRanged
                    || PendingSwing || IsOperatingMachine)
                    return false;

                return true;
            }
        }

        public bool CanInitiateAction
        {
            get
            {
                return CanAct && !IsOperatingMachine;
            }
        }

        public bool CanStartAction(YAction action)
        {
            // A null action only needs CanInitiateAction; a real one, while mounted, must also
            // allow mounted use.
            return action != null
                ? CanInitiateAction && (!MountExts.IsMounted(this) || action.CanBeExecutedWhileMounted)
                : CanInitiateAction;
        }
        
        private bool IsReadyToAct
        {
            get
            {
                // Strictly before: at exactly the stored time acting is still blocked.
                return _nextAllowedActionTime < YTime.UnpausedReal;
            }
        }

        public bool CanSwapActiveItem
        {
            get
            {
                if (Motion.Type == MotionType.ANIMATION_LOCKED)
                    return false;

                if (Motion.Type == MotionType.FLY && !HasPassiveSkill(PlayerAttribute.FLYING))
                    return false;

                if (IsActing)
                    return false;

                if (IsLooting)
                    return false;

                if (IsRagdolled)
                    return false;

                if (PreparingRanged)
                    return false;

                if (PendingSwing)
                    return false;
                
                if (!IsReadyToAct)
                    return false;
                
                if(HotbarIndexFixed)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The hotbar index is fixed only while controlling a vehicle.
        /// </summary>
        public bool HotbarIndexFixed   { get { return IsControllingVehicle; } }

        public bool CanTerraform
        {
            // Operating a machine, or flying without FLYING, blocks terraforming.
            get { return (HasPassiveSkill(PlayerAttribute.FLYING) || Motion.Type != MotionType.FLY) && !IsOperatingMachine; }
        }

        #region Serialization

        private static void              DeserializeMutableCatalogInstances(Player self, BinaryDeserializer bu, ObjectReadContext context)
        {
            var numItems = bu.ReadInt();
            for(var i = 0; i < numItems; ++i)
            {
                // Formats before version 32 store an extra uint ahead of each item, which is
                // skipped.
                if(context.FormatVersion < 32)
                {
                    bu.ReadUInt();
                }

                Entity item =  ItemExt.ReadSubobject(bu, context);
                // Null subobjects are dropped, so the list may hold fewer items than the stored
                // count.
                if(item!=null) {
                    Item itemOnyOne = item.GetModule<Item>();
                    self._mutableCatalogInstances.Add(itemOnyOne);
                }
            }
        }

        /// <summary>
        /// One hotbar slot: the content type as a byte, then an item subobject, or a prototype id
        /// for the kinds that name a prototype (the variant is not stored and stays default).
        /// </summary>
        private static void              DeserializeHotbarSlot(Player self, int index, BinaryDeserializer bu, ObjectReadContext context)
        {
            var data = new HotbarSlotData();
            data.Type = (HotbarSlotContentType)bu.ReadByte();
            switch (data.Type)
            {
                case HotbarSlotContentType.EMPTY:
                    break;
                case HotbarSlotContentType.ITEM:
                    // A saved slot holds a copy of an item the player carries: the slot takes the carried one.
                    var item = ItemExt.ReadItemSubobjectLegacy(bu, context);
                    // Lookup order is inventory, then catalogue instances, then the freshly read
                    // copy; instances must already be read (DeserializePlayer reads them first).
                    data.Data = item == null ? null : Array.Find(self._inventory.Slots, x => x != null && x.Uid == item.Uid)
                        ?? self._mutableCatalogInstances.Find(x => x.Uid == item.Uid) ?? item;
                    break;
                case HotbarSlotContentType.CUBE_ANIMAL:
                case HotbarSlotContentType.CUBE_ENTITY:
                case HotbarSlotContentType.CUBE_VEHICLE:
                    data.Data = g.DB.GetEntity(new AssetID(bu.ReadInt()));
                    break;
                case HotbarSlotContentType.RECIPE:
                    data.Data = g.DB.GetRecipe(new AssetID(bu.ReadInt()));
                    break;
                case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    var entity = g.DB.GetEntity(new AssetID(bu.ReadInt()));
                    data.Data = entity != null ? entity.ParentLink : null;
                    break;
                default:
                    data.Type = HotbarSlotContentType.EMPTY;
                    break;
            }
            // Any slot whose data did not resolve, such as an unknown recipe id, becomes an empty
            // default slot.
            if (data.Data == null)
                data = new HotbarSlotData();
            self._hotbarSlots[index] = data;
        }

        private static void              DeserializeHotbar(Player self, BinaryDeserializer bu, ObjectReadContext context)
        {
            int idx =  bu.ReadInt();
            // Out-of-range indices become -1: 9 or -2 both give no active slot.
            if(idx >= HOTBAR_SLOT_COUNT || idx < -1) idx = -1;
            self._activeHotbarIndex = idx;
            for(var i = 0; i < HOTBAR_SLOT_COUNT; ++i)
            {
                DeserializeHotbarSlot(self, i, bu, context);
            }

            // Mirrors _MatchStateWithActiveHotbarSlot, but assigns the field directly, so no equip
            // bonuses, visuals or callbacks run here.
            self._activeItem = null;
            if(self._activeHotbarIndex >= 0 && self._hotbarSlots[self._activeHotbarIndex].Type == HotbarSlotContentType.ITEM)
            {
                var item = self._hotbarSlots[self._activeHotbarIndex].Item;
                if(item != null && !item.IsBroken)
                {
                    self._activeItem = item;
                }
            }
        }

        /// <summary>
        /// Know-how is rebuilt from its own versioned record; the player is attached later by
        /// DeserializePlayer.
        /// </summary>
        private static void              DeserializeRecipes(Player self, BinaryDeserializer bu, ObjectReadContext context)
        {
            self._knowHow = new PlayerKnowhow();
            int formatVer = context.GetBinaryFormatVersion(typeof(PlayerKnowhow));
            self._knowHow.DeserializeFromBinary(bu, context, formatVer);
        }

        private static void				DeserializeAttributes(Player self, BinaryDeserializer bu, ObjectReadContext context)
        {
            // The count comes from the stream, matching the _COUNT the serializer wrote; only base
            // attribute values are stored.
            var numAttrs = bu.ReadInt();
            for(int i = 0; i < numAttrs; i++)
            {
                self._properties[GetAttributePropertyIndex((PlayerAttribute)i)] = bu.ReadFloat();
            }
        }
        #endregion

        protected override void			HandleDeserializationMissmatch(int pos, int bound)
        {
            // On a mismatch, state and know-how are reset to defaults; a bound above -1 then
            // aborts as a partial read.
            SetDefaultPlayerState();

            KnowHow = new PlayerKnowhow(this);

            if (bound > -1)
            {
                throw new PartialDeserializationException(null);
            }
        }

        protected override DeserializerArray		GetDeserializers()
        {
            return DeserializerContainer<Player>.Value;
        }

        // A player travels in the world a host replicates to its clients and in a save, written as a unit with its account
        // and role (a loaded game finds its players by account), its look, inventory, equipment, catalogue instances, hotbar,
        // know-how and attributes. The know-how is given its player once read; the host data it rebuilds (from what the
        // player has met and carries) is only in a save, as its own record says.
        [BinaryDeserializerSinceVersion(26)]
        private static void              DeserializePlayer(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            var self = (Player)a;
            // The unit part comes first, mirroring base.SerializeToBinaryImpl on the write side.
            DeserializeUnit(a, bu, context);
            self.SelrovelID = bu.ReadString();
            self._scenarioRoleId = new Suid(bu.ReadUInt());
            self.BodyDescriptor = CharacterBodyDescriptor.Read(bu, context.FormatVersion);
            for(var i = 0; i < INVENTORY_SIZE; ++i)
                self._inventory.Slots[i] = ItemExt.ReadItemSubobjectLegacy(bu, context);
            for(var i = 0; i < self._equipment.Length; ++i)
            {
                // Equipping rebuilds the transient attribute bonuses, which are not stored.
                if((self._equipment[i] = ItemExt.ReadItemSubobjectLegacy(bu, context)) != null)
                    self._OnItemEquipped(self._equipment[i].Prototype);
            }
            DeserializeMutableCatalogInstances(self, bu, context);
            DeserializeHotbar(self, bu, context);
            DeserializeRecipes(self, bu, context);
            DeserializeAttributes(self, bu, context);
            self.KnowHow.AssignCharacter(self);
            // Replicated copies skip InitializeHostData.
            if(!context.IsMpReplicate)
                self.KnowHow.InitializeHostData();
        }

        /// <summary>
        /// Field order must match DeserializePlayer exactly: unit, account, role, body, inventory,
        /// equipment, catalogue instances, hotbar, know-how, attributes.
        /// </summary>
        protected override void          SerializeToBinaryImpl(BinarySerializer bu, ObjectWriteContext context)
        {
            base.SerializeToBinaryImpl(bu, context);
            bu.Write(SelrovelID);
            bu.Write(_scenarioRoleId.Value);
            BodyDescriptor.Write(bu);
            // Every inventory and equipment slot is written, empty ones as null subobjects, so the
            // reader can loop a fixed count.
            foreach(var item in _inventory.Slots)
                ItemExt.WriteSubobject(bu, item != null ? item.Object : null, context);
            foreach(var item in _equipment)
                ItemExt.WriteSubobject(bu, item != null ? item.Object : null, context);
            bu.Write(_mutableCatalogInstances.Count);
            foreach(var item in _mutableCatalogInstances)
                ItemExt.WriteSubobject(bu, item.Object, context);
            // Each hotbar slot writes a type byte, then an item subobject or an asset id; empty
            // slots write only the byte.
            bu.Write(_activeHotbarIndex);
            foreach(var slot in _hotbarSlots)
            {
                bu.Write((byte)slot.Type);
                switch(slot.Type)
                {
                    case HotbarSlotContentType.ITEM: ItemExt.WriteSubobject(bu, slot.Item.Object, context); break;
                    case HotbarSlotContentType.CUBE_ANIMAL:
                    case HotbarSlotContentType.CUBE_ENTITY:
                    case HotbarSlotContentType.CUBE_VEHICLE: bu.Write((int)slot.Entity.ID); break;
                    case HotbarSlotContentType.RECIPE: bu.Write((int)slot.Recipe.ID); break;
                    case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK: bu.Write((int)slot.Link.Prototype.ID); break;
                }
            }
            _knowHow.SerializeToBinary(bu, context);
            // Only base attribute values are written; transient bonuses come back from equipment
            // when read.
            bu.Write((int)PlayerAttribute._COUNT);
            for(var i = 0; i < (int)PlayerAttribute._COUNT; i++)
                bu.Write(_properties[GetAttributePropertyIndex((PlayerAttribute)i)]);
        }

        public CPlayerScript     Script                     { get { return (CPlayerScript) _script; } }

        public void CopyVisualToFPSBody(bool enableMirror)
        {
            // Only the local player with a camera manager mirrors its visuals onto the
            // first-person animator.
            if(g.CameraMgr != null && _zentaVioLocal)
            {
                var fpsAnimator = g.CameraMgr.FirstPersonCam.FPSAnimator;
                var otherModel = fpsAnimator.gameObject.GetComponent<CActorModelVisuals>();
                if (otherModel != null)
                {
                    if (enableMirror)
                    {
                        Script.Visuals.AddMirror(otherModel);
                    }
                    else
                    {
                        Script.Visuals.RemoveMirror(otherModel);
                    }
                }
            }
        }


        public void ToggleActiveItemParticleSystem(string anim, bool enable) {
            Script.ToggleActiveItemParticleSystem(anim, enable);
        }

        public void ToggleActiveItemAnimation(string anim, bool enable) {
            Script.ToggleActiveItemAnimation(anim, enable);
        }

        public void ToggleAnimation(string anim, bool enable)
        {
            Script.ToggleAnimationLoop(anim, enable);
        }

        public void SetAnimatorParameter(string anim, int param)
        {
            Script.Animations.SetIntParam(anim, param);
        }

        // Actor object setup
        protected override Type         GetAttachedScriptType()
        {
            return typeof(CPlayerScript);
        }

        protected override void         Initialize(EntityPrototype proto, bool beingAlreadyInWorldIsOk = false)
        {
            // Defaults are applied after the base initialization.
            base.Initialize(proto, beingAlreadyInWorldIsOk);

            SetDefaultPlayerState();
        }

        private void                    SetDefaultPlayerState()
        {
            // _state/_props arrays
            ArrayUtility.Fill(_properties, 0f);

            // Every base attribute starts at zero before the non-zero defaults below.
            ArrayUtility.Fill(_attributesTransient, 0f);

            for(PlayerAttribute attribute = PlayerAttribute._BEGIN; attribute < PlayerAttribute._COUNT; ++attribute)
            {
                _properties[GetAttributePropertyIndex(attribute)] = 0f;
            }
            // Speed factors are percentages (MoveSpeed divides by 100), while attack and crafting
            // are plain multipliers starting at 1.
            _properties[GetAttributePropertyIndex(PlayerAttribute.SPEED_FACTOR_WALKING)] = 100f;
            _properties[GetAttributePropertyIndex(PlayerAttribute.SPEED_FACTOR_SWIMMING)] = 100f;
            _properties[GetAttributePropertyIndex(PlayerAttribute.SPEED_FACTOR_FLYING)] = 100f;
            _properties[GetAttributePropertyIndex(PlayerAttribute.ATTACK_MULTIPLIER)] = 1f;
            _properties[GetAttributePropertyIndex(PlayerAttribute.CRAFTING_APTITUDE)] = 1f;
            // Resistances start from the entity prototype's own mitigation values.
            _properties[GetAttributePropertyIndex(PlayerAttribute.RESISTANCE_COLD)] = Prototype.Resistances.GetMitigation(DamageType.Cold);
            _properties[GetAttributePropertyIndex(PlayerAttribute.RESISTANCE_FIRE)] = Prototype.Resistances.GetMitigation(DamageType.Fire);
            _properties[GetAttributePropertyIndex(PlayerAttribute.RESISTANCE_ENERGY)] = Prototype.Resistances.GetMitigation(DamageType.Energy);
            _properties[GetAttributePropertyIndex(PlayerAttribute._RESISTANCES_BEGIN)] = Prototype.Resistances.GetMitigation(DamageType.Crushing);
            _properties[GetAttributePropertyIndex(PlayerAttribute.RESISTANCE_PIERCING)] = Prototype.Resistances.GetMitigation(DamageType.Piercing);
            _properties[GetAttributePropertyIndex(PlayerAttribute.RESISTANCE_SLASHING)] = Prototype.Resistances.GetMitigation(DamageType.Slashing);
            _properties[(int)PlayerProperties.SPEED_HACK] = 1f;

            // local member fields
            m_Name = "Unassigned";

            // A fresh player starts on the dynamic hotbar slot with nothing active.
            _activeHotbarIndex = HOTBAR_DYNAMIC_SLOT_INDEX;
            _activeItem = null;
            ArrayUtility.Fill(_equipment, (Item)null);
            ArrayUtility.Fill(_inventory.Slots, (Item)null);

            BodyDescriptor = default(CharacterBodyDescriptor);

            _mutableCatalogInstances.Clear();

            StatesLoadDefaults();
        } // SetDefaultPlayerState

        public static Player            Create(Vector3 position, Quaternion orientation, CharacterBodyDescriptor body, string name, Suid scenarioRoleId)
        {
            // acquire prefab
            PlayerPrototype proto = null;
            // The prototype is chosen from the gender of the body type; the prefab comes from the
            // body type itself.
            switch(CActorBodyTypes.GenderFromBodyType(body.BodyType))
            {
            case CActorBodyTypes.EGender.MALE: proto = g.DB.GetEntity(new AssetID(3)) as PlayerPrototype; break;
            case CActorBodyTypes.EGender.FEMALE: proto = g.DB.GetEntity(new AssetID(1386)) as PlayerPrototype; break;
            }

            var prefab = CActorBodyTypes.GetCharacterPrefab(g.DB.PrefabDb, body.BodyType);
            Player retval = Entity.Create(proto, position, orientation, prefab, new PrefabAdornments()) as Player;

            retval.BodyDescriptor = body;
            retval.m_Name = name;
            retval.ScenarioRoleID = scenarioRoleId;

            // Know-how gets its player here; deserialized players get theirs through
            // AssignCharacter instead.
            retval.KnowHow = new PlayerKnowhow(retval);

            return retval;
        }

        public Item             GetAmmoItem(Entity weaponEntity)
        {
            return Inventory.GetFirstOrDefaultAmmoItem(weaponEntity);
        }

        public bool             HasEnoughAmmoInInventory(Entity weaponEntity)
        {
            // Null or empty ammo stacks both count as no ammo.
            var ammoStack = GetAmmoItem(weaponEntity);
            if (ammoStack == null) return false;
            if (ammoStack.Count == 0) return false;

            return true;
        }


        /// <summary>
        /// True when the hotbar holds catalogue ammo whose type matches the weapon's ranged facet
        /// or cannon facet.
        /// </summary>
        public bool             HasCubeAmmoInHotbar(Entity weaponEntity)
        {
            foreach (var hotItem in _hotbarSlots)
            {
                if (hotItem.Type != HotbarSlotContentType.ITEM)
                    continue;
                var ammoFacet = hotItem.Item.Entity.Prototype.GetFacet<AmmoFacet>();
                if (ammoFacet != null && (hotItem.Item.Flags & ItemFlags.Mask_CatalogObject) != 0)
                {
                    var facet = weaponEntity.Prototype.GetFacet<RangedWeaponFacet>();
                    if (facet != null && ammoFacet.TypeOfAmmo == facet.AmmoType)
                        return true;

                    var cannonFacet = weaponEntity.Prototype.GetFacet<CannonFacet>();
                    if (cannonFacet != null && ammoFacet.TypeOfAmmo == cannonFacet.AmmoType)
                        return true;
                    
                }
            }

            return false;
        }
    }
} // ylands
