/*
 * Two player commands that each take an amount from a stack the player refers to. One only lowers
 * the stack count. The other puts the item into the world next to the player. For mutable items,
 * dropping places the whole item entity. Other items are merged into nearby loot or spawned as a
 * new stack entity, and the count is then subtracted. SelectDropPosition searches angles fanning
 * out from the player's heading for clear ground. If none is found, it falls back to a point
 * straight ahead.
 */
using System;
using UdpKit;
using UnityEngine;

namespace ylands {
    public sealed class CmdDestroyItem : ControlCommandBase<CmdDestroyItem> {
        #region Enums

        public enum RC {
            INTERNAL_ERROR = -1,
            OK = 0,
            ILLEGAL_AMOUNT = 1
        }

        #endregion Enums

        #region Classes

        public sealed class Response : CommandResponseBase<Response, CmdDestroyItem, RC> {}

        #endregion Classes

        #region Instance methods

        public static void Fire( Item item, int count ) {
            var command = new CmdDestroyItem {
                Count = count,
                Item = new YItemReference(item)
            };
            IControlCommand.EnqueueLocal(command);
        }

        public override void OnBeforeLocalProcessing() {
        }

        public override void ExecuteMaster( Player player ) {
            var error = RC.INTERNAL_ERROR;
            try {
                var yItem = Item.GetYItem(player.World);
                // Accepts 0 to the stack's count. For example, a stack of 5 with Count 3 leaves 2;
                // Count 6 or -1 gives ILLEGAL_AMOUNT and leaves the stack unchanged.
                if (Count < 0 || yItem.Count < Count) {
                    error = RC.ILLEGAL_AMOUNT;
                } else {
                    yItem.Count -= Count;
                    error = RC.OK;
                }
            } catch (Exception e) {
                error = RC.INTERNAL_ERROR;
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this, error);
        }

        #endregion Instance methods

        #region Instance properties

        public YItemReference Item {get; private set;}
        public int Count {
            get; private set;
        }
        #endregion Instance properties

        #region Packet serialization

        public override void Read( UdpPacket d ) {
            base.Read(d);
            Item = d.ReadItemReference();
            Count = d.ReadInt();
        }

        public override void Write( UdpPacket s ) {
            base.Write(s);
            s.WriteItemReference(Item);
            s.WriteInt(Count);
        }
        #endregion Packet serialization
    }

    public sealed class CmdDrop : ControlCommandBase<CmdDrop> {
        #region Enums

        public enum RC {
            INTERNAL_ERROR = -1,
            OK = 0,
            ILLEGAL_AMOUNT = 1
        }

        #endregion Enums

        #region Classes

        public sealed class Response : CommandResponseBase<Response, CmdDrop, RC> {}

        #endregion Classes

        #region Instance methods

        public static void Fire( Item item, int count ) {
            var command = new CmdDrop {
                Count = count,
                ItemRef = new YItemReference(item)
            };
            IControlCommand.EnqueueLocal(command);
        }

        /// <summary>
        /// Reports the drop to analytics before local processing of the command.
        /// </summary>
        public override void OnBeforeLocalProcessing() {
            Analytics.ReportItemDropped_PreExecute(this);
        }

        public override void ExecuteMaster( Player player ) {
            var error = RC.INTERNAL_ERROR;
            try {
                var item = ItemRef.GetYItem(player.World);
                if (Count < 0 || item.Count < Count) {
                    error = RC.ILLEGAL_AMOUNT;
                } else {
                    // A mutable item is placed as the whole item entity and Count is not
                    // subtracted from it. Other items go through the merge-or-spawn path below.
                    if (item.Prototype.IsMutable) {
                        Vector3 dropPosition;
                        Quaternion dropRotation;
                        SelectDropPosition(item.Object.Prototype.WorldPrefabs[0], player.Position, player.EulerAngles.y, out dropPosition, out dropRotation);

                        item = ItemUtils.SanitizePlacedItem(item);

                        ItemUtils.DropItemEntity(item, dropRotation, dropPosition, true, EntityActivationFlags.DropToGround);
                    } else {
                        // Tries to add the amount to loot of the same prototype within 1.5 units
                        // first. A new entity is only spawned when that fails, and either way the
                        // stack is reduced. For example, a stack of 10 dropping 4 keeps 6.
                        if (!ItemUtils.TryMergeLoot(item.Prototype, Count, player.Position, 1.5f)) {
                            Vector3 dropPosition;
                            Quaternion dropRotation;
                            SelectDropPosition(item.Object.Prototype.WorldPrefabs[0], player.Position, player.EulerAngles.y, out dropPosition, out dropRotation);

                            var config = EntityUtility.GetVariantDescriptor(item.Entity);
                            ItemUtils.DropItemEntity(item.Prototype, config, Count, dropRotation, dropPosition, true, EntityActivationFlags.DropToGround);
                        }
                        item.Count -= Count;
                    }

                    error = RC.OK;
                }
            } catch (Exception e) {
                error = RC.INTERNAL_ERROR;
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this, error);
        }

        /// <summary>
        /// The candidate angle offsets run 0, -23, +23, -46, +46 and so on, using ceil(i/2) steps
        /// of 23 degrees with the sign set by parity. The loop stops at i = 15, where 8 × 23 = 184
        /// exceeds 180, so 15 directions are tried, up to ±161 degrees. Each candidate lies 1.2 to
        /// 1.575 units out plus the prefab's bounds extent.
        /// </summary>
        public static void SelectDropPosition(PrefabReference prefab, Vector3 playerPosition, float playerHeading, out Vector3 pos, out Quaternion rot ) {
            var mask = (Constants.Instance.LayerTerrainMask | Constants.Instance.LayerBuildingsMask);
            // Despite its name, this is a one-bit layer mask for the static-interactive layer,
            // used as the layer filter of the overlap check.
            var radius = 1 << Constants.Instance.LayerStaticInteractive;

            const float distanceAway = 1.5f;
            const float angleStep = 23;
            var turningAway = playerHeading;
            Bounds localBounds;
            Vector3 pivotInModelSpace;

            var valid = ItemUtils.GetTransformRelativeRenderBounds(prefab.Prefab, out localBounds, out pivotInModelSpace);
            var radiusBound = valid ? localBounds.extents.magnitude : 0f;
            // Without valid bounds, distance gets no extra padding and the overlap check uses a
            // 0.1 sphere.
            var checkRadius = valid ? radiusBound : 0.1f;

            RaycastHit hit;
            for (int i = 0; ; i++) {
                var angle = angleStep * Mathf.Ceil((float)i / 2);
                if (angle > 180) {
                    break;
                }
                var sign = (i % 2 == 0) ? angle : -angle;
                var direction = Quaternion.Euler(0, turningAway + sign, 0) * Vector3.forward;
                var scaleRand = UnityEngine.Random.Range(0.8f, 1.05f);
                direction *= distanceAway * scaleRand + radiusBound;
                var position = direction + playerPosition;
                // Casts down 3 units from 1.5 above the candidate, so ground from 1.5 above to 1.5
                // below it counts. Only terrain and buildings are hit.
                if (Physics.Raycast(position + Vector3.up * 1.5f /*not playerPosition!*/, -Vector3.up, out hit, 3f /*height of the character + height when force jumped*/, mask)) {
                    // A candidate whose hit point touches a static-interactive collider, trigger
                    // or not, is skipped in favour of the next angle.
                    if (Physics.CheckSphere(hit.point, checkRadius, radius, QueryTriggerInteraction.Collide)) {
                        continue;
                    }
                    pos = hit.point;
                    if (valid) {
                        ItemUtils.SnapToSurface(localBounds, pivotInModelSpace, hit.normal, ref pos, out rot);
                    } else {
                        rot = Quaternion.LookRotation(hit.normal);
                    }

                    return;
                }
            }
            Debug.LogError("falling back to fixed drop position");
            // The fallback is 1 unit ahead of the player. If the downward cast of 20 units misses,
            // it is kept as is with identity rotation.
            pos = playerPosition + Quaternion.Euler(0, playerHeading, 0) * Vector3.forward;
            rot = Quaternion.identity;
            if (Physics.Raycast(pos + Vector3.up, Vector3.down, out hit, 20, mask)) {
                pos = hit.point;
                if (valid) {
                    ItemUtils.SnapToSurface(localBounds, pivotInModelSpace, hit.normal, ref pos, out rot);
                } else {
                    rot = Quaternion.LookRotation(hit.normal);
                }
            }
        }

        #endregion Instance methods

        #region Instance properties

        public YItemReference ItemRef {get; private set;}
        public int Count {
            get; private set;
        }
        #endregion Instance properties

        #region Packet serialization

        /// <summary>
        /// Reads the item reference, then the count, matching Write.
        /// </summary>
        public override void Read( UdpPacket d ) {
            base.Read(d);
            ItemRef = d.ReadItemReference();
            Count = d.ReadInt();
        }

        public override void Write( UdpPacket s ) {
            base.Write(s);
            s.WriteItemReference(ItemRef);
            s.WriteInt(Count);
        }

        #endregion Packet serialization
    }
}
