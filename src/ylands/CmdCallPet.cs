/*
 * A player command to call pets. It is checked and started on the master and predicted on the
 * client. Starting a call plays the call animation and subscribes OnCallPetAnimationEnd to the
 * player's animation events. While that handler is subscribed, another call is refused. When the
 * "OnCallHorseEnd" event fires, the handler unsubscribes itself and clears the animation flag. On
 * the master only, it then gathers every active animal that can be called, moves far ones near the
 * player and sets them to follow. The spawn point comes from layered terrain and physics raycasts,
 * with a coast search when the first cast lands in fluid.
 */
using System;
using TerrainEngine;
using UdpKit;
using UnityEngine;

namespace ylands {
    public class CmdCallPet : ControlCommandBase<CmdCallPet> {

        #region Enums

        public enum RC {
            INTERNAL_ERROR = -1,
            OK = 0,
            CANT_DO_THAT_NOW = 1
        }

        #endregion Enums

        #region Classes

        public class Response : CommandResponseBase<Response, CmdCallPet, RC> {
        }

        #endregion Response

        #region Instance methods

        public static void Fire() {
            var command = new CmdCallPet();
            IControlCommand.EnqueueLocal(command);
        }

        /// <summary>
        /// Starts at INTERNAL_ERROR so an exception leaves that code. Exactly one Response is fired
        /// whatever path runs.
        /// </summary>
        public override void ExecuteMaster(Player player) {
            var error = RC.INTERNAL_ERROR;
            try {
                error = CanCallPetNow(player);
                if (error == RC.OK) {
                    CallPets(player);
                }
            } catch (Exception e) {
                error = RC.INTERNAL_ERROR;
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this, error);
        }

        /// <summary>
        /// The subscribed handler acts as an "already calling" flag. It stays in the invocation
        /// list from CallPets until the end animation event removes it. Array.IndexOf finds it
        /// because the static field always holds the same delegate instance.
        /// </summary>
        private static RC CanCallPetNow(Player player) {
            if (!player.CanInitiateAction) {
                return RC.CANT_DO_THAT_NOW;
            }

            //If the animation event has already been registered it will be found in the invocation list
            var currentAnimationEventList = player.OnAnimationEvent.GetInvocationList();
            if (Array.IndexOf(currentAnimationEventList, OnCallPetAnimationEnd) >= 0) {
                return RC.CANT_DO_THAT_NOW;
            }

            return RC.OK;
        }

        /// <summary>
        /// Runs the same check and start on the client so the call animation plays at once.
        /// Summoning is still left to the master through the g.IsMaster check in the handler.
        /// </summary>
        public override void PredictClient(Player player) {
            if (CanCallPetNow(player) == RC.OK) {
                CallPets(player);
            }
        }

        /// <summary>
        /// Subscribing must stay paired with setting the animator bool. The end-of-animation event
        /// that clears both is only raised while the call animation plays.
        /// </summary>
        private static void CallPets(Player player) {
            player.OnAnimationEvent += OnCallPetAnimationEnd;
            player.Script.Animations.Animator.SetBool(AnimatorNameHash.LocalActionCallPet, true);
        }

        private static bool AnimalIsDomesticated(Animal animal, Player player) {
            var domesticationLevel = animal.DomesticationLevel(player.Uid);
            return domesticationLevel >= animal.Prototype.Behaviour.Domestication.MinimalLevelToTame;
        }

        /// <summary>
        /// Puts the base spawn point 6 units behind the player along the flattened aim direction.
        /// For example, aim (0.6, 0.5, 0.8) flattens to (0.6, 0, 0.8), which already has length 1,
        /// so the point is the player position minus (3.6, 0, 4.8). A straight-up aim flattens to
        /// zero, Unity's Normalize keeps it zero, and the point stays at the player.
        /// </summary>
        private static void SummonFriendlyAnimalsMaster(Player player) {
            var spawnPosition = player.Position;

            Vector3 aimDirectionXZ = player.AimDirection;
            aimDirectionXZ.y = 0;
            aimDirectionXZ.Normalize();
            spawnPosition -= aimDirectionXZ * 6;

            //Flat position right onto where the player is facing
            Vector3 foundPosition = spawnPosition;

            var allAnimals = g.World._animalSimulation._activeAnimals;
            foreach (var animal in allAnimals) {
                // Each callable animal is stopped and given its reaction animation.
                // OnAnimalCallReactionEnd marks when that reaction has finished. Follow state is
                // set even when no relocation happens or no position is found.
                if (animal.CanBeCalledNow(player)) {
                    animal.StopAnimal();
                    animal.DisableAI = false;
                    animal.Script.Animation.PlayCallReacAnim();
                    animal.OnAnimationEvent += OnAnimalCallReactionEnd;

                    //Find the position to spawn the animal so that it is spawned/ starts its follow behaviour
                    //when the animal is outside its follow range relative to the player.
                    var sqrDistance = (player.Position - animal.Position).sqrMagnitude;
                    // Compares squared lengths, which avoids a square root. Only animals beyond
                    // the follow distance are moved; nearer ones just start following from where
                    // they stand.
                    if (sqrDistance > Animal.ANIMAL_FOLLOW_DISTANCE_SQR) {
                        var randomizedPosition = spawnPosition;
                        // Adds an offset of up to 1 unit in X and Z so several animals called
                        // together do not all land on the same point.
                        var randomizedVector = UnityEngine.Random.insideUnitCircle;
                        randomizedPosition.x += randomizedVector.x;
                        randomizedPosition.z += randomizedVector.y;

                        //Cast down on first pass
                        var ray = new Ray(randomizedPosition, Vector3.down);
                        var positionFound = FindPositionToSpawn(ray, out foundPosition, player);

                        //Cast up on second pass
                        if (!positionFound) {
                            ray = new Ray(randomizedPosition, Vector3.up);
                            positionFound = FindPositionToSpawn(ray, out foundPosition, player);
                            // The upward pass also rejects Vector3.zero. FindPositionToSpawn can
                            // report success while leaving that value, when a physics hit on
                            // terrain has no block. If both passes fail, the animal stays where it
                            // is.
                            if (positionFound && foundPosition != Vector3.zero) {
                                animal.Relocate(foundPosition, true);
                            }
                        } else {
                            animal.Relocate(foundPosition, true);
                        }
                    }

                    animal.HasCallReactionEnded = false;
                    animal.ShouldFollowPlayer = true;
                    animal.PlayerToFollow = player;
                }
            }
        }

        /// <summary>
        /// The angle is in degrees, measured from +Z toward +X on the XZ plane at the center's
        /// height. For example, center (0,0,0), radius 5, a = 90 gives (5, 0, 0), and a = 0 gives
        /// (0, 0, 5).
        /// </summary>
        private static Vector3 CaclPositionInCircle(Vector3 center, float radius, int a) {
            // Convert degree to radians
            float rad = a * Mathf.Deg2Rad;

            Vector3 pos;
            pos.x = center.x + (radius * Mathf.Sin(rad));
            pos.z = center.z + (radius * Mathf.Cos(rad));
            pos.y = center.y;

            return pos;
        }

        /// <summary>
        /// Searches rings around the player's transform, not around the spawn ray: ranges 0 to 95
        /// in steps of 5 and angles every 15 degrees, 480 samples in all. Each sample casts down
        /// from 20 units above, and the first OPAQUE voxel hit wins. Inner rings come first, so the
        /// smallest range with solid ground is used. On failure it returns false with Vector3.zero.
        /// </summary>
        private static bool FindNearestCoast(Player player, out Vector3 newPosition) {
            newPosition = Vector3.zero;

            Debug.DrawLine(player.Position + Vector3.up * 20, player.Position, Color.cyan, 5);

            var engine = player.World.Engine;
            var point = player.Transform.position;

            VoxelRaycastHit hit = new VoxelRaycastHit();
            Ray ray = new Ray();

            // find grid postitions in circle
            for (int range = 0; range < 100; range = range + 5) {
                for (int angle = 0; angle < 360; angle = angle + 15) {
                    var circlePos = CaclPositionInCircle(point, range, angle);

                    // The direction is the vector from 20 above to 3 below the sample, which is
                    // straight down. Unity's Ray normalizes it.
                    ray = new Ray(circlePos + Vector3.up * 20, (circlePos + Vector3.down * 3) - (circlePos + Vector3.up * 20));
                    if (TerrainRaycaster.Raycast(engine, ray, 100, ref hit, 1.9f, true)) {
                        if ((byte) hit.VoxelType == (byte) VoxelTypes.OPAQUE) {
                            newPosition = TerrainSurfaceUtility.GetWorldPosition(hit.Block, hit.x, hit.y, hit.z, true);
                            Debug.Log("Found stable position! : " + newPosition);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tries three sources in order. A short terrain cast that meets fluid hands over to the
        /// coast search. A physics hit on the terrain layer snaps to that voxel's surface position;
        /// a hit on any other layer is raised 1 unit. Otherwise an unlimited terrain cast snaps to
        /// its voxel's surface. A physics hit returns true even when no block is found, leaving
        /// newPosition at Vector3.zero.
        /// </summary>
        private static bool FindPositionToSpawn( Ray ray, out Vector3 newPosition, Player player) {
            newPosition = Vector3.zero;
            var engine = player.World.Engine;
            var hit = new VoxelRaycastHit();
            if (TerrainRaycaster.Raycast(engine, ray, 40, ref hit, 1.5f, true) &&
                hit.VoxelType == VoxelTypes.FLUID) {
                return FindNearestCoast(player, out newPosition);
            }

            if (Physics.Raycast(ray, out var rayHit, Mathf.Infinity, g.Constant.MaskAllStaticInteractive)) {
                if (rayHit.transform.gameObject.layer == g.Constant.LayerTerrain) {
                    var block = engine.GetBlockFromWorldPosition(rayHit.point);
                    if (block != null) {
                        var voxel = block.GetVoxelFromWorldPosition(rayHit.point);
                        var localPos = TerrainSurfaceUtility.GetWorldPosition(block, voxel.x, voxel.y, voxel.z, true);
                        newPosition = localPos;
                    }
                } else {
                    newPosition = rayHit.point + Vector3.up;
                }
                return true;
            } else if (TerrainRaycaster.Raycast(engine, ray, Mathf.Infinity, ref hit, 0.5f, false)) {
                var voxel = hit.GetVoxel();
                var localPos = TerrainSurfaceUtility.GetWorldPosition(hit.Block, voxel, true);
                newPosition = localPos;
                return true;
            }

            return false;
        }

        #endregion Instance methods

        #region Instance properties

        /// <summary>
        /// Ignores every other animation event name, so it stays subscribed until the call
        /// animation's end event arrives. It runs on both master and client; only the master
        /// summons.
        /// </summary>
        static Action<Unit,string> OnCallPetAnimationEnd = ( Unit playerUnit, string eventName ) => {
            if (eventName == "OnCallHorseEnd") {
                var player = playerUnit as Player;
                player.OnAnimationEvent -= OnCallPetAnimationEnd;
                player.Script.Animations.Animator.SetBool(AnimatorNameHash.LocalActionCallPet, false);
                if (g.IsMaster) {
                    SummonFriendlyAnimalsMaster(player);
                }
            }
        };

        static Action<Unit, string> OnAnimalCallReactionEnd = (Unit animalUnit, string eventName) => {
            var animal = animalUnit as Animal;
            animal.HasCallReactionEnded = true;
        };

        #endregion Static properties
    }
}
