/*
 * Unlock counterpart to ActLock: the held key must carry the same id as the target's lock, and on
 * success the target entity receives an "unlock" event with that key module.
 */
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class ActUnlock : YAction
    {
        public const int EcBadTarget = 1;
        public const int EcBadKey = 2;

        public override void ChangeWorldState(ActionExecution ae)
        {
            ae.Target.Entity.HandleEvent("unlock", ae.Player.ActiveItem.Object.GetModule<KeyModule>());
        }

        /// <summary>
        /// Unlike locking there is no pairing step, so the ids are compared directly. Lock 5 with
        /// key 5 succeeds, lock 5 with key 6 yields EcBadKey, and two empty ids (0 and 0) also
        /// match.
        /// </summary>
        public override int CanPerform(Player player, ActionTarget target)
        {
            var lock1 = target.Entity.GetModule<LockModule>();
            var key = player.ActiveItem.Entity.GetModule<KeyModule>();

            if (lock1 == null || key == null)
                return EcBadTarget;

            return lock1.Key == key.Lock ? EcSuccess : EcBadKey;
        }

        public override ActionTargetFlags AllowedTargets { get { return ActionTargetFlags.ENTITY; } }

        public static ActUnlock Instance { get; private set; }

        public override void OnBeginPlay()
        {
            Instance = this;
        }

        public override void OnResult_Local(int errorCode, Player player, ActionTarget target)
        {
            if (errorCode == EcBadTarget)
            {
                gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.messages.invalidTarget", false));
            }
            else if (errorCode == EcBadKey)
            {
                gui.g.ShowWarning(LocalizeExt.LocalizeBase("lock.invalidKey", false));
            }
        }
    }
}
