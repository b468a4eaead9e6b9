using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Per-mode hooks that the play manager calls for lifecycle, input, placing and rendering.
    /// </summary>
    public interface IGameMode
    {
        /// <summary>
        /// Processes the given world lifecycle event.
        /// </summary>
        /// <param name="evt">The lifecycle event.</param>
        /// <param name="data">Optional data associated with the event.</param>
        IEnumerator ProcessLifecycleEventCoro(GameModeLifecycleEvent evt, object data);

        /// <summary>
        /// Called when the gamemode [deactivation] is completed.
        /// </summary>
        void OnEnd();

        /// <summary>
        /// Called every Update for the PlayManager
        /// </summary>
        void Update();

        /// <summary>
        /// Gets whether the camera can be used to emit raycast into the world
        ///
        /// If the camera is bound to a game object and usually message when
        /// the raycast is not possible.
        /// </summary>
        /// <returns>True when raycast should be used from the camera</returns>
        bool IsValidFreeCameraRaycast();

        /// <summary>
        /// Get radius of player's reach
        /// </summary>
        float GetPlayerReachRadius();

        /// <summary>
        /// Gets whether the player has a character form.
        /// </summary>
        bool HasPlayerCharacterForm();

        /// <summary>
        /// If player instances can control movement
        /// </summary>
        bool HasPlayerControlMovement();

        /// <summary>
        /// Gets whether the given player is flying.
        /// </summary>
        bool IsPlayerFlying(Player player);

        /// <summary>
        /// Called when the given player dies.
        /// </summary>
        void OnPlayerDeath(Player player);

        /// <summary>
        /// When true, the player may hang in the air in this mode without any further condition.
        /// </summary>
        bool IsHangingInTheAirAlwaysPossible();

        /// <summary>
        /// Maximum placing distances for snapping and common objects, plus the physics layer mask
        /// used for snapping.
        /// </summary>
        float GetPlacingMaxDistSnappingObject();
        float GetPlacingMaxDistCommonObject();
        int GetPlacingSnappingLayerMask();

        /// <summary>
        /// When either returns true, the mode takes control of the cursor or camera away from the
        /// player.
        /// </summary>
        bool IsCursorForced();
        bool IsCameraMovementBlocked();

        /// <summary>
        /// Screen position of the reticle, used for aiming and placing.
        /// </summary>
        Vector3 GetScreenReticlePosition();

        /// <summary>
        /// Runs the mode's simulation step. It is declared separately from Update.
        /// </summary>
        void Simulate();

        /// <summary>
        /// Returns whether the item is listed in the catalogue for this mode.
        /// </summary>
        bool ShowInCatalog(Item item);

        /// <summary>
        /// OnGUIRender is called only when NeedsOnGUIRender is true.
        /// </summary>
        void OnGUIRender();
        bool NeedsOnGUIRender { get; }
    }
}
