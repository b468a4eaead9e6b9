/*
 * Item gives an entity the inventory traits of a stack count, pickup and stacking flags,
 * durability and colour. Flags live in module property slot 0, durability is the entity's HP, and
 * count is a plain field. Count changes go through SetCount, which clamps to the prototype's
 * MaxStackCount, removes the entity from the world at zero and otherwise fires a change event.
 * Items flagged by Mask_CatalogObject ignore count and durability writes. ItemArrayWrapper treats
 * an Item array as slots, with null meaning empty, and answers counts, lookups and space checks
 * and merges added items into stacks. ItemExt applies and tests use costs and reads and writes
 * nested entities in binary records.
 */
using System;
using System.Linq;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    [Script(Name = "Item", Description = "")]
    public sealed class Item : PermanentModuleBase
    {
        #region Item Logics

        /// <summary>
        /// Stored as an int in property index 0, the single property this module reserves in
        /// OnAttach. The setter is private, so outside code changes bits through SetFlags or the
        /// bool properties.
        /// </summary>
        public ItemFlags Flags
        {
            get { return (ItemFlags)(int)GetProperty(0); }
            private set { SetProperty(0, (int)value); }
        }

        [Script(Name = "Pickable", Description = "")]
        public bool CanPickup
        {
            get { return (Flags & ItemFlags.CanPickup) != 0; }
            set { SetFlags(ItemFlags.CanPickup, value); }
        }

        /// <summary>
        /// Touches only the bits in flags and keeps the rest. For example, with CanPickup and
        /// RejectsInWorldStacking both set, SetFlags(CanPickup, false) leaves only
        /// RejectsInWorldStacking.
        /// </summary>
        public void SetFlags(ItemFlags flags, bool bSet)
        {
            var f = this.Flags;
            if (bSet)
            {
                f |= flags;
            }
            else
            {
                f &= ~flags;
            }

            this.Flags = f;
        }

        /// <summary>
        /// Replaces the whole flag set, so any bit not in flags is cleared. The two-argument
        /// overload does not do this.
        /// </summary>
        public void SetFlags(ItemFlags flags)
        {
            this.Flags = flags;
        }

        public bool RejectsInWorldStacking
        {
            get { return (Flags & ItemFlags.RejectsInWorldStacking) != 0; }
            set { SetFlags(ItemFlags.RejectsInWorldStacking, value); }
        }

        [Script(Name = "Stack", Description = "")]
        public int Count
        {
            // Reads the raw field. Writes go through SetCount with an Unspecified cause, so they
            // are clamped and fire events.
            get { return _count; }
            set { SetCount(value, ItemCountChangeCause.Unspecified); }
        }

        public void SetCount(int value, ItemCountChangeCause cause)
        {
            // Catalog objects keep their count fixed; the write is dropped without a log and
            // _count is unchanged.
            if (InfiniteUse)
            {
                return;
            }

            // Out-of-range values are logged and clamped. With MaxStackCount 20, -3 becomes 0 and
            // 25 becomes 20.
            if (value < 0 || value > Prototype.MaxStackCount)
            {
                UnityEngine.Debug.LogError("setting invalid count on " + Name + " : " + value);
                value = value < 0 ? 0 : Prototype.MaxStackCount;
            }

            var oldValue = Count;
            // Only an item that is in a world and really changes reacts. An item with no World
            // just stores the new value.
            if (World != null && oldValue != value)
            {
                if (value == 0)
                {
                    // Sanity, non-existing entities should not be 'active' or visible
                    Entity.RemoveFromWorld();
                }
                else
                {
                    // Fired before _count is assigned, so anything reading Count during the event
                    // still sees oldValue.
                    WuItemCountChange.Fire(this, value, oldValue, (uint)cause);
                }
            }
            // Assigned even after RemoveFromWorld, so a removed stack reports 0.
            _count = value;
        }

        /// <summary>
        /// Backed by the entity's HP. Writes are clamped to 0..MaxDurability without logging,
        /// unlike SetCount.
        /// </summary>
        public int Durability
        {
            get { return Entity.HP; }
            set
            {
                if (InfiniteUse)
                {
                    return;
                }

                if (value < 0 || value > Prototype.MaxDurability)
                {
                    value = value < 0 ? 0 : Prototype.MaxDurability;
                }

                var oldValue = Durability;
                // A drop is dealt to the entity as WEAR_AND_TEAR damage rather than written, so
                // the entity's damage handling runs. For example, 50 to 30 deals 20 damage. A
                // rise, or the same value, is written straight to entity property 0.
                if (value < oldValue)
                {
                    Entity.UReceiveDamage(oldValue - value, null, DamageCause.WEAR_AND_TEAR, DamageType._BEGIN);
                }
                else
                {
                    Entity._SetProperty(0, value);
                }
            }
        }
        #endregion

        #region module overrides

        /// <summary>
        /// Returns true only when a zero-HP report was absorbed by shrinking a stack or breaking a
        /// held item. Every other path, including spawn setup, returns false.
        /// </summary>
        public override bool HandleEvent(string type, object data)
        {
            if (type == "_int.zeroHp")
            { // Item zero-hp report
                // If this item was stackable, reduce stack count
                if (Count > 1)
                {
                    // Goes through SetCount, so the count-change event fires for the lost unit.
                    Count--;
                    // For this event type, data is cast to DamageInstance without a check. The
                    // loot's source is passed only when the damage source is a Player.
                    var dmg = (DamageInstance)data;
                    EntityUtility.DropAssociatedLoot(Entity.Prototype.SourceElements, Entity, dmg.Source as Player, true, dmg.Cause);
                    return true;
                }
                else
                {
                    // otherwise if item can break, break it and we're done
                    if (Prototype.CanBreak)
                    {
                        // Breaking needs the item to sit in a Player's storage. A single breakable
                        // item lying elsewhere falls through to return false.
                        var p = Entity._storage as Player;
                        if (p != null)
                        {
                            WuBreakItem.Fire(this, p);
                            return true;
                        }
                    }
                }
            }
            else if (type == "_int.spawned")
            {
                // The GetModule check keeps a repeated spawn event from adding a second
                // HeatReactorModule.
                var mod = g.DB.GetHeatInteractionForItem(Prototype);
                if (mod != null && Entity.GetModule<HeatReactorModule>() == null)
                {
                    Entity.AddModule(new HeatReactorModule()
                    {
                        Model = mod
                    });
                }
            }
            return false;
        }

        public bool IsBroken
        {
            get
            {
                // Stackable items never count as broken, even at 0 durability, because CanBreak
                // needs MaxStackCount 1 and MaxDurability above 0.
                return Durability == 0 && Prototype.CanBreak;
            }
        }
        #endregion

        public Entity Object
        {
            get { return Entity; }
        }

        public ETextureColors CustomColor
        {
            get
            {
                return Object.Adornments.Color;
            }
            // Ignored for prototypes without colour variants. Otherwise the entity's adornments
            // are replaced by new ones built from the colour.
            set
            {
                if (Prototype.HasColorVariants)
                {
                    Object.Adornments = new PrefabAdornments(value);
                }
            }
        }

        /// <summary>
        /// Get adornments to use when rendering. Might differ from the true Adornments
        /// which represent the actual state of the item.
        /// </summary>
        public PrefabAdornments GetVisualAdornments()
        {
            // Items without colour variants render with default adornments, even when their stored
            // adornments hold a colour, for example from a legacy load.
            return Prototype.HasColorVariants ?  Object.Adornments : new PrefabAdornments();
        }

        /// <summary>
        /// Set by ItemPrototype.SetupInstance. Most members here dereference it, so it must be set
        /// before they are used.
        /// </summary>
        public ItemPrototype Prototype { get; set; }

        private void AttachItem(global::ylands.Entity parent, ref int propertyBufferOffset, int propertyCount)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, propertyCount);
        }

        /// <summary>
        /// Passes a property count of 1, which matches ItemPrototype.ReservedPropertyCount and the
        /// index 0 that Flags uses.
        /// </summary>
        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            AttachItem(parent, ref propertyBufferOffset, 1);
        }

        public override void OnAddedToWorld()
        {
            // There's a bug in v15 where building blocks could still be picked up after placing them.
            // Population code was also using such unpickable items. Thus, we now need new code to
            // spawn items which were spawned before with v15 or older.
            if (World.WorldDataVersion < 16 &&
                Prototype.EntityPrototype.Class.Contains(KnownTags.BuildingMaterials)) {
                // Grid placement is inferred only from rotation. Blocks whose three Euler angles
                // are all near multiples of 90 become unpickable, reject in-world stacking and get
                // the InGrid entity flag.
                if (WasLikelyPlacedInGrid(Entity.EulerAngles)) {
                    SetFlags(ItemFlags.CanPickup, false);
                    SetFlags(ItemFlags.RejectsInWorldStacking, true);
                    Entity._SetFlag(EntityFlags.InGrid, true);
                }

                // There's also a v15 bug where building blocks have got a new LootModule somehow.
                // This prevents them from getting "automatic" rotation. Remove it then.
                var loot = Entity.GetModule<LootModule>();
                // Runs for all building materials from old data, whether or not they passed the
                // rotation test.
                if (loot != null) {
                    Entity.RemoveModule(loot);
                }
            }

            // Runs after the legacy fixups. It is paired with the unregister in
            // OnRemovedFromWorld.
            World._registerRuntimeItem(this);
        }

        public override void OnRemovedFromWorld()
        {
            World._unregisterRuntimeItem(this);
        }

        /// <summary>
        /// The tolerance is 0.01 of a quarter turn, about 0.9 degrees. 179.5 scales to 1.994, off
        /// by 0.006, so it passes. 45 scales to 0.5, off by 0.5, so it fails. -90 scales to -1 and
        /// passes.
        /// </summary>
        private static bool IsProbably90DegreesRotation(float angle)
        {
            float angleScaled = angle / 90.0f;
            float roundedToWholeNumber = Mathf.Round(angleScaled);
            return Mathf.Abs(angleScaled - roundedToWholeNumber) <= 0.01;
        }

        private static bool WasLikelyPlacedInGrid(Vector3 euler)
        {
            return IsProbably90DegreesRotation(euler.x) &&
                   IsProbably90DegreesRotation(euler.y) &&
                   IsProbably90DegreesRotation(euler.z);
        }

        #region helper properties 2 object
        public Yuid Uid
        {
            get { return Object.Uid; }
        }

        /// <summary>
        /// Comes from the prototype, while NameTr comes from the entity.
        /// </summary>
        public string Name
        {
            get { return Prototype.Name; }
        }

        public string NameTr
        {
            get { return Entity.NameTr; }
        }
        #endregion

        // Serialization
        #region serialization

        private const int BinaryFormatVersion = 0;

        /// <summary>
        /// Count is written as an int and Flags is narrowed to one byte, so only the low eight flag
        /// bits are stored. DeserializeFromBinary reads them back in this order.
        /// </summary>
        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            s.Write(Count);
            s.Write((byte)Flags);
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            // Assigns _count directly, skipping SetCount's clamp, catalog check and event.
            _count = s.ReadInt();
            Flags = (ItemFlags)s.ReadByte();
            // Only on save loads: if RemoveModuleIfObsolete, called with 1, reports a removal, it
            // is logged against the entity.
            if (context.IsSaveLoad && RemoveModuleIfObsolete<ItemPrototype>(1))
            {
                context.LogVersionUpdateInfo("update: removed Item from {0}", Object);
            }
        }

        /// <summary>
        /// Any bit of Mask_CatalogObject counts. SetCount and the Durability setter return early on
        /// it, and ApplyChargeLoss tests the same mask.
        /// </summary>
        public bool InfiniteUse
        {
            get { return (Flags & ItemFlags.Mask_CatalogObject) != 0; }
        }
        /// <summary>
        /// Raw write with no clamp, catalog check or event.
        /// </summary>
        public void _SetCountClient(int count)
        {
            _count = count;
        }
        public int _count;

        /// <summary>
        /// The read order is the base entity record, count int, HP int, colour int, and then a
        /// flags byte only when FormatVersion is at least 9. Older data gets no flags.
        /// </summary>
        public static void DeserializeItemLegacy(Entity a, BinaryDeserializer bu, ObjectReadContext context)
        {
            Entity.DeserializeObjectLegacy(a, bu, context);

            // GetOrAddModule gives entities from old data an Item module if they lack one.
            // Prototype is not set here.
            var item = a.GetOrAddModule<Item>();
            item._count = bu.ReadInt();
            int hp = bu.ReadInt();
            item.Object._SetProperty(0, hp);
            // Goes through the CustomColor setter, so the colour is dropped unless the prototype
            // has colour variants.
            item.CustomColor = (ETextureColors)bu.ReadInt();
            if (context.FormatVersion >= 9)
            {
                item.Flags = (ItemFlags)bu.ReadByte();
            }
            else
            {
                item.Flags = ItemFlags.None;
            }

        }

        public static Item Create(ItemPrototype proto, int count)
        {
            // Builds the entity at the origin with identity rotation, using the first entry of the
            // prototype's WorldPrefabs.
            Entity entity = Entity.Create(proto.EntityPrototype, Vector3.zero, Quaternion.identity, proto.EntityPrototype.WorldPrefabs[0], new PrefabAdornments(), null, null, 1.0f);
            Item item = entity.GetModule<Item>();
            // Written directly, so a count above MaxStackCount is kept and no event fires.
            item._count = count;
            return item;
        }

        public static Item CreateMutableCatalogInstance(Item catalogItem)
        {
            // The copy starts as a full stack, takes the catalog item's colour and prefab, and
            // adds MutableCatalogInstance to the flags that creation set.
            var copy = Item.Create(catalogItem.Prototype, catalogItem.Prototype.MaxStackCount);
            copy.CustomColor = catalogItem.CustomColor;
            copy.Entity.Prefab = catalogItem.Entity.Prefab;
            copy.Flags |= ItemFlags.MutableCatalogInstance;
            return copy;
        }

        #region rechargeable

        public bool IsRechargeable
        {
            // Decided by the entity prototype having a RechargeableFacet, not by a module on this
            // instance.
            get { return Entity.Prototype.GetFacet<RechargeableFacet>() != null; }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Holds only the array reference, so copies of this struct share slots and a write through any
    /// copy is seen by all.
    /// </summary>
    public struct ItemArrayWrapper
    {
        public readonly Item[] Slots;

        public ItemArrayWrapper(Item[] slots)
        {
            Slots = slots;
        }

        /// <summary>
        /// Counts occupied slots, not units. CountStacks sums units.
        /// </summary>
        public int Count
        {
            get
            {
                int c = 0;
                for (int i = 0; i < Slots.Length; i++)
                    if (Slots[i] != null) c++;
                return c;
            }
        }

        /// <summary>
        /// Returns -1 when every slot is filled, the same result FindFreeSlot gives.
        /// </summary>
        public int FirstEmptySlot
        {
            get
            {
                int slot = -1;
                for (int i = 0; i < Slots.Length; i++)
                {
                    if (Slots[i] == null)
                    {
                        return i;
                    }
                }

                return slot;
            }
        }

        /// <summary>
        /// Scans from the end and returns -1 when every slot is empty.
        /// </summary>
        public int LastOccupiedSlot
        {
            get
            {
                int slot = Slots.Length - 1;

                while (slot >= 0)
                {
                    if (Slots[slot] == null)
                    {
                        --slot;
                    }
                    else
                    {
                        return slot;
                    }
                }

                return slot;
            }
        }

        public bool Contains(AssetID itemID)
        {
            foreach (var i in Slots)
            {
                if (i != null && i.Prototype.ID == itemID)
                {
                    return true;
                }
            }
            return false;
        }


        public int FreeSlotCount
        {
            get
            {
                return Capacity - Count;
            }
        }

        public int Capacity
        {
            get
            {
                return this.Slots.Length;
            }
        }


        public int IndexOf(Item item)
        {
            return Array.IndexOf(Slots, item);
        }

        public int IndexOf(ItemPrototype item)
        {
            // The first occupied slot whose prototype is this one, or -1.
            return Array.FindIndex(Slots, (x) => x != null && x.Prototype == item);
        }

        public bool Contains(Item item)
        {
            return (IndexOf(item) >= 0);
        }

        /// <summary>
        /// Lazy, so slots are read as the sequence is enumerated, not when the property is read.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Item> AllItems
        {
            get
            {
                for (int i = 0; i < Capacity; ++i)
                {
                    if (Slots[i] != null)
                    {
                        yield return Slots[i];
                    }
                }
            }
        }

        public System.Collections.Generic.List<ylands.RechargerModule> AllChargersFromInventory
        {
            get
            {
                var res = new System.Collections.Generic.List<RechargerModule>();
                for (int i = 0; i < Capacity; ++i)
                {
                    if (Slots[i] != null)
                    {
                        var m = Slots[i].Entity.GetModule<RechargerModule>();
                        if (m != null)
                        {
                            res.Add(m);
                        }
                    }
                }
                return res;
            }
        }

        public System.Collections.Generic.IEnumerable<Item> GetAllInstances(ItemPrototype proto)
        {
            for (int i = 0; i < Slots.Length; ++i)
            {
                if (Slots[i] != null && Slots[i].Prototype == proto)
                {
                    yield return Slots[i];
                }
            }
        }

        public Item GetSomeInstance(ItemPrototype proto)
        {
            for (int i = 0; i < Slots.Length; ++i)
            {
                if (Slots[i] != null && Slots[i].Prototype == proto)
                {
                    return Slots[i];
                }
            }
            return null;
        }

        public int CountInstances(ItemPrototype proto)
        {
            int c = 0;
            for (int i = 0; i < Slots.Length; ++i)
            {
                if (Slots[i] != null && Slots[i].Prototype == proto)
                {
                    ++c;
                }
            }
            return c;
        }

        /// <summary>
        /// Sums units across matching stacks. Stacks of 5 and 3 give 8, while CountInstances gives
        /// 2.
        /// </summary>
        public int CountStacks(ItemPrototype proto)
        {
            int c = 0;
            for (int i = 0; i < Slots.Length; ++i)
            {
                if (Slots[i] != null && Slots[i].Prototype == proto)
                {
                    c += Slots[i].Count;
                }
            }
            return c;
        }

        public void SwapPositions(int idx1, int idx2)
        {
            Item i = Slots[idx1];
            Slots[idx1] = Slots[idx2];
            Slots[idx2] = i;
        }

        /// <summary>
        /// Stops scanning once x empty slots are found. An x of 0 or less returns true.
        /// </summary>
        public bool HasAtLeastXFreeSlots(int x)
        {
            int c = 0;
            for (int i = 0; i < Slots.Length && c < x; ++i)
            {
                if (Slots[i] == null)
                {
                    ++c;
                }
            }
            return c >= x;
        }

        public int FindFreeSlot()
        {
            for (int i = 0; i < Slots.Length; ++i)
            {
                if (Slots[i] == null)
                {
                    return i;
                }
            }
            return -1;
        }

        public int CountItemsWithClass(Tag clazz)
        {

            int ret = 0;
            for (int i = 0; i < Slots.Length; ++i)
            {
                if (Slots[i] != null && Slots[i].Prototype.Class.Contains(clazz))
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// The merge path first fills matching stacks and then needs whole empty slots for the
        /// rest. With MaxStackCount 10, slots [7 of it, empty, 10 of it, empty] and count 15, the
        /// first stack absorbs 3, leaving 12, and the full stack absorbs 0. ceil(12/10) = 2 slots
        /// are needed and 2 are free, so the result is true.
        /// </summary>
        public bool HasSpaceFor(ItemPrototype item, int count, bool nomerge = false)
        {
            if (count <= 0) return true;

            if (!item.IsStackable)
            {
                return this.HasAtLeastXFreeSlots(count);
            }

            if (nomerge)
            {
                // Every unit goes into new slots. For example, 25 units with MaxStackCount 10 need
                // 3 empty slots.
                return this.HasAtLeastXFreeSlots(Mathf.CeilToInt(((float)count) / item.MaxStackCount));
            }
            else
            {
                var maxCount = item.MaxStackCount;
                int freeSlots = 0;

                // The loop stops once count reaches 0, so freeSlots can be undercounted, but that
                // path returns true anyway.
                for (int i = 0; i < Slots.Length && count > 0; ++i)
                {
                    if (Slots[i] == null)
                    {
                        ++freeSlots;
                    }
                    else if (Slots[i].Prototype == item)
                    {
                        count -= (maxCount - Slots[i].Count);
                    }
                }

                if (count <= 0)
                {
                    return true;
                }

                var freeSlotsNeeded = (int)Mathf.Ceil(((float)count) / maxCount);
                return freeSlotsNeeded <= freeSlots;
            }
        }

        public bool HasSpaceFor(System.Collections.Generic.IEnumerable<ItemCountPair> items, int extraSlots = 0)
        {
            // Starts as the slot budget, free slots plus extraSlots, and each pair spends from it.
            // The check fails as soon as it goes negative.
            int slotsNeeded = this.FreeSlotCount + extraSlots;
            foreach (var itemCountPair in items)
            {
                var proto = itemCountPair.Item;
                int count = itemCountPair.Count;
                if (count <= 0) continue;

                if (proto.IsStackable)
                {
                    for (int i = 0; i < Slots.Length && count > 0; ++i)
                    {
                        if (Slots[i] != null && Slots[i].Prototype == proto)
                        {
                            count -= Math.Min(count, Slots[i].GetRemainingStackCapacity());
                        }
                    }
                }

                // For non-stackable prototypes, MaxStackCount is 1, so each unit takes one slot.
                var slotsForAdd = (int)UnityEngine.Mathf.Ceil(((float)count) / proto.MaxStackCount);
                slotsNeeded -= slotsForAdd;
                if (slotsNeeded < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public Item this[int i]
        {
            get
            {
                return Slots[i];
            }
            set
            {
                Slots[i] = value;
            }
        }

        /// <summary>
        /// Merges only into a stack that can take the whole count; counts are never split. A merge
        /// returns ~i, which is negative, so callers recover the slot as ~result. For example, slot
        /// 2 returns -3. The merged-away item loses its game object and leaves the world.
        /// </summary>
        public int MergeOrAddUnchecked(Item item, ItemCountChangeCause cause)
        {
            if (item.Prototype.IsStackable)
            {
                for (int i = 0; i < Slots.Length; ++i)
                {
                    if (Slots[i] != null && Slots[i].Prototype == item.Prototype && Slots[i].CanFitStacks(item.Count))
                    {
                        Slots[i].SetCount(Slots[i].Count + item.Count, cause);

                        if (item.Object.GO != null)
                        {
                            item.Object.URemoveGO();
                        }
                        item.Object.RemoveFromWorld();

                        return ~i; // indicate merge
                    }
                }
            }

            // When no merge happened, a free slot must exist. With none, FirstEmptySlot is -1 and
            // the array write throws IndexOutOfRangeException.
            int index = FirstEmptySlot;
            Slots[index] = item;
            return index;
        }

        public void DoRemoveUnsafe(Item item)
        {
            // Throws when item is not in the slots, because IndexOf gives -1. DoRemoveSafe reports
            // that case instead.
            Slots[Array.IndexOf(Slots, item)] = null;
        }

        public bool DoRemoveSafe(Item item)
        {
            int idx = IndexOf(item);
            if (idx >= 0)
            {
                Slots[idx] = null;
            }
            return idx >= 0;
        }

        /// <summary>
        /// Each list keeps slot order. Empty slots are skipped.
        /// </summary>
        public System.Collections.Generic.Dictionary<ItemPrototype, System.Collections.Generic.List<Item>> ItemsGroupedByPrototype
        {
            get
            {
                var ret = new System.Collections.Generic.Dictionary<ItemPrototype, System.Collections.Generic.List<Item>>();
                for (int i = 0; i < Slots.Length; ++i)
                {
                    var item = Slots[i];
                    if (item == null)
                    {
                        continue;
                    }
                    System.Collections.Generic.List<Item> items;
                    if (!ret.TryGetValue(item.Prototype, out items))
                    {
                        ret[item.Prototype] = items = new System.Collections.Generic.List<Item>();
                    }
                    items.Add(item);
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the first ammo item in slot order whose ammo type matches the entity's
        /// ranged-weapon facet and cannon facet, where present. If the entity has neither, any item
        /// with an AmmoFacet matches. Returns null when nothing matches.
        /// </summary>
        public Item GetFirstOrDefaultAmmoItem(Entity entity)
        {
            var itemMatchingAmmofacet = this
                .AllItems
                .Where((x) => {


                    var ammoFacet = x.Entity.Prototype.GetFacet<AmmoFacet>();
                    if (ammoFacet == null) {
                        return false;
                    }

                    var rangedWeaponFacet = entity.Prototype.GetFacet<RangedWeaponFacet>();
                    if (rangedWeaponFacet != null) {
                        if (ammoFacet.TypeOfAmmo != rangedWeaponFacet.AmmoType) {
                            return false;
                        }
                    }

                    var cannon = entity.Prototype.GetFacet<CannonFacet>();
                    if (cannon != null) {
                        if (ammoFacet.TypeOfAmmo != cannon.AmmoType) {
                            return false;
                        }
                    }

                    return true;

                })
                .FirstOrDefault();

            return itemMatchingAmmofacet;
        }

        
    }

    /// <summary>
    /// Percentage is Current / Maximum, for example 30/120 = 0.25. With Maximum 0 the float
    /// division gives NaN or infinity, so check IsValid first.
    /// </summary>
    public struct DurabilityInfo
    {
        public int Maximum;
        public int Current;

        public DurabilityInfo(int max, int curr)
        {
            Maximum = max;
            Current = curr;
        }

        public float Percentage
        {
            get { return ((float)Current) / ((float)Maximum); }
        }

        public bool IsValid
        {
            get { return Maximum > 0; }
        }
    }

    public static class ItemExt
    {
        /// <summary>
        /// An entity held inside another record. When the context writes subobjects as
        /// references only the uid is written (0 for none); otherwise a presence flag and the
        /// whole entity record follow.
        /// </summary>
        public static void WriteSubobject(ylands.persistence.BinarySerializer bu, Entity obj, ObjectWriteContext context)
        {
            if (context.bSubobjectsAsReferences)
            {
                bu.Write(obj != null ? obj.Uid.Value : 0u);
                return;
            }

            // A presence bool precedes the record, and ReadSubobject reads it back in the same
            // order.
            bu.Write(obj != null);
            if (obj != null)
                obj.SerializeToBinary(bu, context);
        }

        /// <summary>
        /// Reads what WriteSubobject wrote; a reference is looked up in the context's world, and
        /// an unknown one gives null.
        /// </summary>
        public static Entity ReadSubobject(ylands.persistence.BinaryDeserializer bu, ObjectReadContext context)
        {
            if (context.bSubobjectsAsReferences)
            {
                var uid = bu.ReadUInt();
                if (uid == 0 || context.SubobjectContext == null)
                    return null;
                return context.SubobjectContext.GetEntity(new Yuid(uid));
            }

            if (!bu.ReadBool())
                return null;
            return Entity.Deserialize(bu, context);
        }

        /// <summary>
        /// A subobject that must be an item; null when absent or when the entity has no item
        /// module.
        /// </summary>
        public static Item ReadItemSubobjectLegacy(ylands.persistence.BinaryDeserializer bu, ObjectReadContext context)
        {
            var entity = ReadSubobject(bu, context);
            return entity != null ? entity.GetModule<Item>() : null;
        }

        /// <summary>
        /// Remaining capacity is MaxStackCount minus Count. With max 20 and count 15, 5 more fit
        /// but 6 do not.
        /// </summary>
        public static bool CanFitStacks(this Item obj, int stacks)
        {
            return obj.GetRemainingStackCapacity() >= stacks;
        }

        public static int GetRemainingStackCapacity(this Item item)
        {
            return item.Prototype.MaxStackCount - item.Count;
        }

        public static DurabilityInfo GetDurabilityInfo(this Item item)
        {
            return new DurabilityInfo(item.Prototype.MaxDurability, item.Durability);
        }

        public static void ApplyDurabilityLoss(this Item item, DurabilityLoss loss)
        {
            // Only non-stackable prototypes lose durability. Zero or negative losses are ignored.
            if (!item.Prototype.IsMutable || loss.Value <= 0)
            {
                return;
            }

            int decrement = 0;
            if (loss.Type == DurabilityLossType.ABSOLUTE)
            {
                decrement = loss.Value;
            }
            else
            {
                // The value is a percent of MaxDurability, truncated but never below 1. 10 of 250
                // gives 25, and 1 of 50 gives 0.5, which truncates to 0 and is raised to 1.
                decrement = Math.Max((int)(loss.Value * 0.01 * item.Prototype.MaxDurability), 1);
            }
            // The Durability setter then applies the drop as wear damage and ignores it for
            // catalog items.
            item.Durability = Math.Max(0, item.Durability - decrement);
        }

        public static void ApplyChargeLoss(this Item item, ChargeLoss loss)
        {
            var item_catalog = (item.Flags & ItemFlags.Mask_CatalogObject) != 0;
            if (!item.IsRechargeable || loss.Value <= 0 || item_catalog)
            {
                return;
            }

            // Assumes a RechargeableModule exists whenever the prototype has the facet.
            var recharge = item.Object.GetModule<RechargeableModule>();

            float decrement = 0;
            if (loss.Type == ChargeLossType.FULL)
            {
                // FULL drains the full max charge; otherwise the loss value is divided by ten, so
                // 25 removes 2.5 charge.
                decrement = (int)recharge.Facet.MaxCharge;
            }
            else
            {
                decrement = loss.Value / 10f;
            }
            // Charge is floored at 0.
            recharge.SetCharge(Math.Max(0, recharge.CurrentCharge - decrement));

        }

        public static void ApplyActionUseCost(this Item item, ItemActionUseCost cost)
        {
            if (cost.Type == ItemActionUseCostType.CONSUME)
            {
                // Goes through SetCount. Consuming 5 from a stack of 3 logs an error, clamps to 0
                // and removes the entity from the world. Other cost types are ignored.
                item.Count -= cost.ConsumeCount;
            }
            else if (cost.Type == ItemActionUseCostType.DURABILITY_LOSS)
            {
                item.ApplyDurabilityLoss(cost.DurablityLoss);
            }
            else if (cost.Type == ItemActionUseCostType.CHARGE_LOSS)
            {
                item.ApplyChargeLoss(cost.ChargeLoss);
            }
        }

        public static bool SatifiesUseCost(Player player, Item item, ItemActionUseCost cost)
        {
            // Only CONSUME tolerates a null item here, and its branch reports false for it.
            if (item == null && cost.Type != ItemActionUseCostType.CONSUME)
            {
                return false;
            }
            if (cost.Type == ItemActionUseCostType.CONSUME)
            {
                // Passes when this stack alone, or the player's whole inventory total for the
                // prototype, covers the cost. A stack of 2 with a cost of 5 passes if the
                // inventory holds 6 in total.
                return item != null && (item.Count >= cost.ConsumeCount || player.Inventory.CountStacks(item.Prototype) >= cost.ConsumeCount);
            }
            else if (cost.Type == ItemActionUseCostType.DURABILITY_LOSS)
            {
                return item.Durability > 0;
            }
            else if (cost.Type == ItemActionUseCostType.CHARGE_LOSS)
            {
                var rec = item.Object.GetModule<RechargeableModule>();
                // CurrentCharge is compared with the raw loss value. Cost types not handled above
                // fall through to true.
                return item.IsRechargeable && rec.CurrentCharge >= cost.ChargeLoss.Value;
            }
            return true;
        }
    }
}
