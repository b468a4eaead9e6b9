/*
 * Checks and applies locking of a target entity with the player's held key. CanPerform validates
 * the lock and key pair, ChangeWorldState sends a "lock" event carrying the key module to the
 * target, and OnResult_Local turns the two error codes into warnings.
 */
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class ActLock : YAction
    {
        public const int EcBadTarget = 1;
        public const int EcBadKey = 2;

        public override void ChangeWorldState(ActionExecution ae)
        {
            ae.Target.Entity.HandleEvent("lock", ae.Player.ActiveItem.Object.GetModule<KeyModule>());
        }

        /// <summary>
        /// A target without a LockModule or a held item without a KeyModule gives EcBadTarget. Two
        /// empty ids pass so the lock can pair them; otherwise the ids must already match. Lock 0
        /// with key 0 succeeds, lock 5 with key 5 succeeds, and lock 0 with key 5 returns EcBadKey.
        /// </summary>
        public override int CanPerform(Player player, ActionTarget target)
        {
            var lock1 = target.Entity.GetModule<LockModule>();
            var key = player.ActiveItem.Entity.GetModule<KeyModule>();

            if (lock1 == null || key == null)
                return EcBadTarget;
            if (lock1.KeyIsEmpty && key.LockIsEmpty)
                return EcSuccess;
            if (lock1.Key != key.Lock)
                return EcBadKey;

            return EcSuccess;
        }

        public override ActionTargetFlags AllowedTargets { get { return ActionTargetFlags.ENTITY; } }

        public static ActLock Instance { get; private set; }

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
