/*
 * Places an item or an entity prototype into the world, optionally relative to an anchor entity.
 * The two Fire overloads convert the pose to anchor-local space, pack the source into PayloadType
 * plus two uint payloads, and queue the command. On the server, ExecuteMaster calls Place, which
 * unpacks the payload with ExtractPayload, builds the entity, applies loose and grid state, spawns
 * it and fixes hotbars. The new entity's uid returns in Response and becomes the player's
 * take-back entity on both sides. CmdPlaceCraft reuses Place.
 */
using System;
using UnityEngine;
using UdpKit;
using ylands.persistence;

namespace ylands
{
    public sealed class CmdPlace :
        PlaceCommandBase<CmdPlace>
    {
        public CmdPlace() { }

        /// <summary>
        /// Sent as one byte; it decides whether Payload1 holds an asset id or an item instance uid.
        /// </summary>
        public enum PlaceSourceType : byte
        {
            EntityVariantId = 0,
            ItemInstanceUid = 1
        };

        //these are dirty reads, move the palyer by now, ..
        public static void Fire(
            PlacingMode mode,
            Item item,
            int count,
            Vector3 pos,
            Quaternion rot,
            Entity anchor)
        {
            // The unconverted world position is kept alongside the anchor-local pos and rot that
            // GlobalToLocal writes back.
            Vector3 worldPos = pos;
            GlobalToLocal(ref pos, ref rot, anchor);
            //~ error case
            if (count > 1 && mode == PlacingMode.Grid)
            {
                Debug.LogErrorFormat(
                    "trying to place {0} {1} at a time in grid mode",
                    count, item);
                return;
            }

            //..
            CmdPlace cmdPlace = new CmdPlace {
                Position = pos,
                WorldPosition = worldPos,
                Orientation = rot,
                Anchor = anchor,
                Mode = mode,
                Count = count,
                Payload1 = item.Uid.Value,
                PayloadType = PlaceSourceType.ItemInstanceUid
            };

            // Only items already in the world have a uid to send. Payload2 is left at its default
            // in this overload.
            if (item.Uid.IsEmpty)
            {
                Debug.LogError("trying to place non-in world item instance via wrong call");
                return;
            }
            // The client remembers the item for take-back before queuing the command. The master
            // records its own copy in ExecuteMaster.
            g.Player._takeback.StorePlacedItem(item);
            EnqueueLocal(cmdPlace);
        }

        public static void Fire(
            PlacingMode mode,
            EntityPrototype entity,
            EntityVariantDescriptor variant,
            int count,
            Vector3 pos,
            Quaternion rot,
            Entity anchor)
        {
            Vector3 worldPos = pos;
            GlobalToLocal(ref pos, ref rot, anchor);
            EnqueueLocal(new CmdPlace {
                Position = pos,
                WorldPosition = worldPos,
                Orientation = rot,
                Anchor = anchor,
                Payload1 = (uint) entity.ID.m_Id,
                Payload2 = VariantToPayload(variant),
                PayloadType = PlaceSourceType.EntityVariantId,
                Mode = mode,
                Count = count
            });
        }


        //Server
        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportPlaceItem_PreExecute(this);
        }

        /// <summary>
        /// Packs the prefab index into the high 16 bits and the colors, truncated to one byte, into
        /// the low bits. For example, prefab 3 with colors 5 gives (3 &lt;&lt; 16) | 5 = 196613.
        /// PayloadToVariant reverses this: 196613 &gt;&gt; 16 = 3 and 196613 &amp; 0xffff = 5.
        /// </summary>
        public static uint VariantToPayload(EntityVariantDescriptor desc)
        {
            return (uint)((desc.PrefabIndex << 16) | (byte)desc.Colors);
        }

        public static EntityVariantDescriptor PayloadToVariant(uint payload)
        {
            return new EntityVariantDescriptor(
                (int)payload >> 16,
                (ylands.ETextureColors)(byte)(payload & 0xffff));
        }

        /// <summary>
        /// The variant is decoded from payload2 on every call, then randomized against the building
        /// material of the resolved prototype. An unknown PayloadType yields null proto and item,
        /// and the variant stays as decoded.
        /// </summary>
        public static void ExtractPayload(
            PlaceSourceType payloadType,
            uint payload1,
            uint payload2,
            out EntityPrototype proto,
            out Item item,
            out EntityVariantDescriptor variant)
        {
            variant = PayloadToVariant(payload2);
            switch (payloadType)
            {
                case PlaceSourceType.EntityVariantId:
                    // EntityVariantId resolves both the prototype and the item variant instance
                    // from the DB. ItemInstanceUid looks up the live item and takes the prototype
                    // from item.Object.
                    proto = g.DB.GetEntity(new AssetID((int)payload1));
                    item = g.DB.GetItemVariantInstance(
                        new EntityVariantId(new AssetID((int)payload1), variant));
                    break;
                case PlaceSourceType.ItemInstanceUid:
                    item = g.World.GetItem(new Yuid(payload1));
                    proto = item != null ? item.Object.Prototype : null;
                    break;
                default:
                    proto = null;
                    item = null;
                    break;
            }

            //randomize by default
            if (proto != null)
                variant = EntityUtility.RandomizeBuildingMaterialDescriptor(proto, variant);
        }

        public static Entity Place(
            PlacingMode mode,
            PlaceSourceType payloadType,
            uint payload1,
            uint payload2,
            int count,
            Vector3 pos,
            Quaternion rot,
            Entity anchor)
        {
            EntityPrototype proto;
            Item itemInstance;
            EntityVariantDescriptor variant;
            ExtractPayload(payloadType, payload1, payload2, out proto, out itemInstance, out variant);

            Entity entity = null;
            Item item = null;
            Item itemToBeCheckedForMP = null;
            bool splitStack = false;
            //..

            if (itemInstance != null)
            {
                //~ check if memory can be saved by placing item directly
                if (itemInstance.Prototype.IsMutable ||
                    count == itemInstance.Count)
                {
                    // A stackable item taken out of some storage is noted, so that a hotbar slot
                    // replacement can be looked up for it after the entity is built.
                    if (itemInstance.Prototype.MaxStackCount > 1 &&
                        itemInstance.Entity.Storage != null)
                    {
                        itemToBeCheckedForMP = itemInstance;
                    }

                    item = ItemUtils.SanitizePlacedItem(itemInstance);
                    entity = EntityUtility.CreateItemWorldRep(item, pos, rot);
                }
                else
                {
                    // Splitting keeps the original instance in storage, and a count below 0 or
                    // above the stack size throws. For a stack of 10 and a count of 3, a new world
                    // item of 3 is created here and the source drops to 7 further down.
                    if (count < 0 || count > itemInstance.Count)
                        throw new ArgumentOutOfRangeException("count");
                    splitStack = true;
                    entity = EntityUtility.CreateItemWorldRep(
                        itemInstance.Prototype, variant, count,
                        pos, rot);
                    item = entity.GetModule<Item>();
                }
            }
            else
            {
                entity = EntityUtility.CreateVariant(proto, variant, pos, rot);
                item = entity.GetModule<Item>();
            }

            //set loose state if we're in grid placing mode
            if (mode == PlacingMode.Grid || LooseStateModule.ShouldApplyLooseState(proto))
            {
                bool wasCrafted = false;
                MinimalCraftInfo minimalCraftInfo = new MinimalCraftInfo();

                if (item != null)
                {
                    wasCrafted = true;
                }
                else
                {
                    Recipe recipe = Crafting.GetRecipeFor(entity.Prototype);
                    if (recipe != null)
                    {
                        wasCrafted = true;
                        minimalCraftInfo = Crafting.GetDefaultMinimalCraftInfo(recipe);
                    }
                }

                LooseStateModule.Setup(entity, wasCrafted, minimalCraftInfo, item);
            }

            //~ setup grid position if we're in grid placing mode
            if (mode == PlacingMode.Grid)
                entity._SetFlag(EntityFlags.InGrid, true);

            //~ substract from stack if needed
            if (splitStack)
                itemInstance.Count -= count;

            //~ check in special case of split stack if item got moved
            Player hotbarOwner = null;
            Item hotbarItem = null;
            int hotbarItemIndex = -1;
            if (itemToBeCheckedForMP != null)
            {
                ItemUtils.FindHotbarReplacement(itemToBeCheckedForMP, out hotbarItem, out hotbarItemIndex);
                if (hotbarItem != null)
                    hotbarOwner = (Player) hotbarItem.Entity.Storage;
            }

            // Regular placements get the full contact-effect mask. FreeWithFall placements are
            // spawned as a world update with contact particles only.
            EntityActivationFlags flags = EntityActivationFlags.Mask_ContactEffect;
            if (mode == PlacingMode.FreeWithFall)
                flags = EntityActivationFlags.IsSpawnedAsWU | EntityActivationFlags.ContactParticles;

            //..
            g.SpawnStaticEntity(new SpawnJob {
                Entity = entity,
                Flags = flags
            }, true, anchor);

            // When the anchor is a Vehicle, the new entity is also stored with it.
            if (anchor != null) {
                Vehicle neo = anchor as Vehicle;
                if (neo != null) {
                    neo.StoreEntity(entity);
                }
            }

            // Applies the replacement found before spawning to the owner's hotbar at the same slot
            // index.
            if (hotbarItem != null)
            {
                CmdHotbarSet.Apply(
                    hotbarOwner, new HotbarSlotData(hotbarItem), hotbarItemIndex,
                    false);
            }

            return entity;
        }

        public override void ExecuteMaster(Player player)
        {
            // Stays empty if placement throws, so Response then carries Yuid.Empty.
            Yuid ruid = new Yuid();

            try
            {
                Entity entity = Place(Mode, PayloadType, Payload1, Payload2, Count, Position, Orientation,
                    Anchor);
                ruid = entity.Uid;
                // The master keeps what the player may take back (CmdTakeback checks it there).
                Item placed = entity.GetModule<Item>();
                // Only placements that produce an Item module are recorded for take-back on the
                // master. The client copies the uid from Response.
                if (placed != null) { player._takeback.StorePlacedItem(placed); player._takeback.EntityUid = ruid; }
            }
            catch (Exception e)
            {
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this, ruid);
        }

        //-- Packet el framework
        public override void Read(UdpPacket packet)
        {
            // After the base fields, Read must follow Write's order: the two uint payloads, the
            // count, then the source type as one byte.
            base.Read(packet);
            Payload1 = packet.ReadUInt();
            Payload2 = packet.ReadUInt();
            Count = packet.ReadInt();
            PayloadType = (PlaceSourceType)packet.ReadByte();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteUInt(Payload1);
            packet.WriteUInt(Payload2);
            packet.WriteInt(Count);
            packet.WriteByte((byte)PayloadType);
        }

        public sealed class Response : YuidResponseBase<Response, CmdPlace>
        {
            public override bool UpdateClientState(ClientGameState state)
            {
                // Stores the returned uid on the client, which is Yuid.Empty when placement failed
                // on the server.
                g.Player._takeback.EntityUid = Uid;
                return base.UpdateClientState(state);
            }
        }

        //payload1 = item id, 
        //payload2 = item variant
        public uint Payload1;
        //variant
        public uint Payload2;
        public PlaceSourceType PayloadType;
        /// <summary>
        /// Fire rejects more than one item at a time in grid mode. CmdPlaceCraft passes 0 here.
        /// </summary>
        public int Count;
    }
}
