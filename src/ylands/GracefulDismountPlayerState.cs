/*
 * A timed player state that takes the player off the animal whose id is in MountId. Enter detaches
 * the player from that animal's MountModule, makes the mount unmountable and places the player at
 * the animal's "DismountPoint" child, or at the animal itself if there is none. On the master,
 * Enter also hands the animal to external control, locks the player's motion to animation and
 * listens for animation events. Update then counts RemainingTime down and fires WuSetPlayerState
 * with null when it reaches zero. Leave reverses these steps and pauses the animal's AI for 10
 * seconds.
 */
using UnityEngine;
using ylands.mp;

namespace ylands {
    public class GracefulDismountPlayerState : ATemporaryPlayerState {
        const int BinaryFormatVersion = 0;
        public Yuid MountId;   // new yuid (player),  old yuid (animal) 
        /// <summary>
        /// Fallback length in seconds: if no "DismountEnd" animation event arrives, the master ends
        /// the state after 6.5 s of Update ticks.
        /// </summary>
        public float RemainingTime = 6.5f;

        public
        GracefulDismountPlayerState() {
        }

        public override void
        Enter( Player player ) {
            Animal mountAnimal = player.World.GetEntity( MountId ) as Animal;

            var mount = mountAnimal != null ? mountAnimal.GetModule<MountModule>() : null;
            // test: mount may be null if the player quickly sequenced GracefulDismount and the entity was destroyed
            if( mount != null && player.Anchor == mount ) {
                player.Anchor.Leave( player );
                mount._SetCurrentlyMountable(false);
            }

            if( mountAnimal != null && player != null ) {
                Transform dismount = mountAnimal.GO.transform.FindChildRecursive("DismountPoint");
                if (!dismount)
                    dismount = mountAnimal.GO.transform;

                player._SetParentTransformId(0);
                player.Transform.position = dismount.transform.position;
                player.Transform.rotation = dismount.transform.rotation;
            }

            if ( g.IsMaster ) {
                if( mountAnimal != null )
                    mountAnimal.ExternallyControlled = true;
                player.Motion.Type = MotionType.ANIMATION_LOCKED;
                player.OnAnimationEvent += OnAnimationEvent;
            }
        }

        public override void
        Leave( Player player ) {
            Animal mountAnimal = player.World.GetEntity( MountId ) as Animal;

            var mount = mountAnimal != null ? mountAnimal.GetModule<MountModule>() : null;
            // If the animal is gone there is no mount to make mountable again.
            if( mount != null )
                mount._SetCurrentlyMountable(true);

            if ( g.IsMaster ) {
                player.Motion.Type = MotionType.FREE_FALL;

                if (mountAnimal != null) {
                    mountAnimal.ExternallyControlled = false;
                    mountAnimal.DisableAIForSeconds(true, 10f);
                }

                player.OnAnimationEvent -= OnAnimationEvent;
            }
        }

        public override void
        Update( Player player ) {
            if ( g.IsMaster ) {
                RemainingTime -= Time.deltaTime;

                if( RemainingTime <= 0 )
                    WuSetPlayerState.Fire( player, null );
            }
        }


        void
        OnAnimationEvent( Unit source, string name ) {
            if( name == "DismountEnd" ) {
                // Shortens the countdown: with, say, 4 s left, the event cuts it to 0.25 s, so
                // Update ends the state a quarter second after the animation reports its end.
                RemainingTime = 0.25f;
            }
        }
    }
}
