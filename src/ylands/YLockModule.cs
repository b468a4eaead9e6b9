/*
 * Key-based locking: LockFacet adds a LockModule, which registers itself with the entity's
 * lockable module when added to the world. With a key in hand, SelectInteraction offers ActUnlock
 * on a locked entity, or ActLock on an unlocked one whose lockable allows it. Those actions send
 * "lock" and "unlock" events, which HandleEvent turns into the locked flag. The first lock with a
 * blank key and a blank lock allocates a fresh world-wide id for both and asks the key's holder to
 * name the key.
 */
using LitJson;
using ylands.persistence;
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class LockFacet : EntityPrototypeFacet
    {
        public LockFacet()
        {
        }

        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new LockModule());
        }

        /// <summary>
        /// Two slots, one each for LOCKED and KEY in LockModule.Properties.
        /// </summary>
        public override int ReservedPropertyCount { get { return 2; } }

        public override System.Collections.Generic.IEnumerable<EntityEvent> EventsListenedInEditor()
        {
            yield return g.DB.GetEntityEvent(new AssetID(14));
            yield return g.DB.GetEntityEvent(new AssetID(15));
        }

        /// <summary>
        /// ActLock.Instance and ActUnlock.Instance are set in their OnBeginPlay, so before that
        /// runs this yields nulls.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<YAction> ActionsListenedInEditor()
        {
            yield return ActLock.Instance;
            yield return ActUnlock.Instance;
        }
    }

    [Script(Name = "Lock")]
    public class LockModule : PermanentModuleBase, ILockModule
    {
        const int BinaryFormatVersion = 2;

        public enum Properties { _BEGIN, LOCKED = _BEGIN, KEY, _END, _COUNT = _END }

        public ILockableModule LockedObject { get; private set; }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
        }

        public override void OnAddedToWorld()
        {
            LockedObject = Entity.GetModuleWithInterface<ILockableModule>();
            if (LockedObject == null)
            {
                Debug.LogErrorFormat("no lockable module present on {0}", Entity);
                return;
            }

            LockedObject.AssignLock(this);
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            s.Write(Key);
            s.Write(IsLocked);
        }

        /// <summary>
        /// Reads Key then IsLocked, the order SerializeToBinary writes them; swapping either side
        /// would mix up the two values.
        /// </summary>
        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int formatVersion)
        {
            Key = s.ReadUInt();
            IsLocked = s.ReadBool();
        }

        [Script(Name = "Is Locked")]
        public bool IsLocked
        {
            get { return GetProperty((int)Properties.LOCKED) != Constants.FALSE; }
            private set { SetProperty((int)Properties.LOCKED, value ? Constants.TRUE : Constants.FALSE); }
        }

        [Script(Name = "Cylinder ID")]
        public uint Key
        {
            get { return (uint)GetProperty((int)Properties.KEY); }
            set { SetProperty((int)Properties.KEY, (float)value); }
        }

        public static bool IsKey(Item item)
        {
            return item != null && item.Entity.GetModule<KeyModule>() != null;
        }

        /// <summary>
        /// Returns false with an empty selection unless the active item carries a KeyModule. An
        /// unlocked lock whose lockable refuses locking offers nothing.
        /// </summary>
        public override bool SelectInteraction(TagSet categorySet, Player context, out Interaction selection)
        {
            selection = default(Interaction);

            if (IsKey(context.ActiveItem))
            {
                if (IsLocked)
                {
                    selection.Action = ActUnlock.Instance;
                    return true;
                }

                if (!IsLocked && LockedObject.CanLock)
                {
                    selection.Action = ActLock.Instance;
                    return true;
                }
            }

            return false;
        }

        public override bool HandleEvent(string type, object data)
        {
            switch (type)
            {
                case "lock":
                {
                    // A "lock" event without a KeyModule still locks; only a key triggers pairing.
                    var key = data as KeyModule;
                    if (key != null)
                        AssignKeyToLock(key);

                    IsLocked = true;
                    return true;
                }

                case "unlock":
                    IsLocked = false;
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Pairs only when both ids are 0: a blank lock and a blank key both get the newly
        /// allocated id, say 12, and that id is broadcast with WuSyncNextLockId. If the lock
        /// already has an id, nothing changes here, since ActLock has already required a match.
        /// </summary>
        private void AssignKeyToLock(KeyModule key)
        {
            if (KeyIsEmpty && key.LockIsEmpty)
            {
                Key = g.World._AllocateLockId();
                WuSyncNextLockId.Fire(Key);

                key.Lock = Key;

                // The naming prompt appears only when the key is stored on a player; keys held
                // elsewhere stay unnamed.
                var player = key.Entity._storage as Player;
                if (player != null)
                {
                    var query = new KeyNameQuery { UidPayload = key.Entity.Uid, Target = player };
                    QueryUserInput.SubmitQuery(query);
                }
            }
        }

        public bool KeyIsEmpty { get { return Key == 0; } }


        /// <summary>
        /// Rename prompt for a freshly paired key. The local side shows the key's current
        /// translated name for editing, and the master applies the submitted text to the entity
        /// found by UidPayload; both do nothing if that entity no longer exists.
        /// </summary>
        class KeyNameQuery : QueryUserInput.TextInputQueryWithYuid
        {
            public override void OnSubmit_Master(string text)
            {
                var entity = g.World.GetEntity(UidPayload);
                if (entity != null)
                    entity.SetName(text);
            }

            protected override void ShowPrompt_Local()
            {
                var entity = g.World.GetEntity(UidPayload);
                if (entity != null)
                {
                    var initialText = entity.NameTr;
                    var message = LocalizeExt.LocalizeBase("key.rename", false);
                    DoShowPrompt(initialText, message, string.Empty, false, 50);
                }
            }
        }
    }
}
