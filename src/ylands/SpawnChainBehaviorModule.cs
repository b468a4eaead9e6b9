/*
 * Entity module that binds an entity to one link of a spawn chain. Events whose name matches a
 * transition on the link are handed to WuSpawnChainEntityChange. A link with a duration gets a
 * timer on the master that raises the timed-out event when it ends. State is saved either in a
 * compact multiplayer layout or in a fuller layout keyed by chain and link ID, with any duration
 * stored as time left.
 */
using System;
using ylands;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class SpawnChainBehaviorModule : EntityModule
    {
        public Entity Object;
        public int VisualIndex;
        public SpawnChainLink Link;
        public float? Duration;

        public bool IsEmpty
        {
            get { return this.Link == null; }
        }

        private float _tDurationExpires;
        private TimerHandle _expirationTimerHandle;

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            this.Object = parent;
        }

        public override bool HandleEvent(String type, object data)
        {
            // Unknown events return false so that other handlers can see them.
            var transitionIndex = Link.FindTransition(type);
            if (transitionIndex >= 0)
            {
                // The timer that raised this event has already fired, so its handle is dropped
                // instead of cancelled.
                if (type == "_int.timed_out")
                {
                    // Handle case where we pushed event from the handler
                    _expirationTimerHandle = TimerHandle.Empty;
                }

                EnsureExpirationTimerCanceled();

                WuSpawnChainEntityChange.Fire(this, transitionIndex, data);
                return true;
            }

            return false;
        }

        public override void OnAddedToWorld()
        {
            if (Duration.HasValue)
            {
                var item = Object.GetModule<Item>();
                if (item != null && (item.Flags & ItemFlags.Mask_CatalogObject) != 0)
                {
                    // Do not replicate timers for catalog objects
                    return;
                }
                // Expiry is in world real time: a Duration of 30 at time 100 expires at 130. Only
                // the master owns the timer that acts on it.
                _tDurationExpires = Object.World.RealTimeSeconds + Duration.Value;
                if (g.IsMaster)
                {
                    _expirationTimerHandle = Object.World.StartTimer(Duration.Value, TimeUnit.RealSeconds, TimerCompletionData.FromEventAndTarget(Object.Uid, "_int.timed_out"));
                }
            }
        }

        public override void OnRemovedFromWorld()
        {
            // The timer exists only on the master; in scenario editor mode it is left alone.
            if (g.IsMaster && !g.IsScenarioEditorMode)
            {
                EnsureExpirationTimerCanceled();
            }
        }

        private const int BinaryFormatVersion = 1;

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            if (context.IsMpReplicate) // Special case for MP call
            {
                // Entity 
                s.Write((int)Link.Prototype.ID);

                // The low seven bits hold VisualIndex and the top bit flags a duration, so index 3
                // with a duration gives 0x83.
                byte flags = (byte)VisualIndex;

                if (Duration.HasValue)
                    flags |= 0x80; // 1000 0000

                s.Write(flags);
            }
            else
            {
                // Full layout: chain ID, link ID, visual index and a duration flag.
                s.Write((int)Link.Chain.ID);
                s.Write(Link.ID);
                s.Write((byte)VisualIndex);
                s.Write(Duration.HasValue);
            }

            if (Duration.HasValue)
            {
                // Writes the time left, so expiry 130 at time 110 gives 20; outside a world the
                // full duration is written.
                var rt = Object.World != null
                    ? _tDurationExpires - Object.World.RealTimeSeconds
                    : Duration.Value;

                s.Write(rt);
            }
        }

        /// <summary>
        /// Reads either layout of SerializeToBinary; a stored duration is the time that was left.
        /// </summary>
        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int formatVersion)
        {
            bool hasDuration;
            if (context.IsMpReplicate)
            {
                // The prototype's ParentLink, set when the chain was loaded, leads back to the
                // link.
                Link = g.DB.GetEntity(new AssetID(s.ReadInt())).ParentLink;
                byte flags = s.ReadByte();
                VisualIndex = flags & 0x7f;
                hasDuration = (flags & 0x80) != 0;
            }
            else
            {
                SpawnChain chain = g.DB.GetSC(new AssetID(s.ReadInt()));
                string linkId = s.ReadString();
                // Link is null if the chain has no link with that ID.
                Link = Array.Find(chain.Links, x => x.ID == linkId);
                VisualIndex = s.ReadByte();
                hasDuration = s.ReadBool();
            }

            // The value read is time left, which OnAddedToWorld counts from when the entity is
            // next added.
            Duration = hasDuration ? s.ReadFloat() : (float?)null;
        }

        //
        // Private
        //

        private void EnsureExpirationTimerCanceled()
        {
            // Clears the handle after cancelling, so a second call does nothing.
            if (_expirationTimerHandle.IsValid)
            {
                Object.World.CancelTimer(_expirationTimerHandle);
                _expirationTimerHandle = TimerHandle.Empty;
            }
        }
    }
}
