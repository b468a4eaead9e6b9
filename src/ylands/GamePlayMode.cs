/*
 * Shared base for play sessions. The start lifecycle is routed to virtual hooks that subclasses
 * override, each returning a coroutine to wait on or null. Fixed answers give a walking player
 * with 2.5 reach and 5.5 placing range, apply a death penalty on death, hide game-logic items from
 * the catalog, and run the play scripts on each simulation step.
 */
using System.Collections;
using System.Diagnostics.Contracts;
using ylands;
using ylands.persistence;
using ylands.scripts;
using Debug = UnityEngine.Debug;
using UnityEngine;
using System;

namespace ylands
{
    public abstract class GamePlayMode : IGameMode
    {
        /// <summary>
        /// Placing range while playing, returned by both GetPlacing distance methods below.
        /// </summary>
        public const float MaxDistCommonObject = 5.5f;
        public const float MaxDistSnappingObject = 5.5f;


        /// <summary>
        /// Start_RetrieveLocalPlayer fills the Box directly, and the other start events return the
        /// matching hook's coroutine. Start_OnLocalPlayerAssigned first starts an automatic save,
        /// then returns its hook.
        /// </summary>
        public IEnumerator ProcessLifecycleEventCoro(GameModeLifecycleEvent evt, object data)
        {
            switch (evt)
            {
                case GameModeLifecycleEvent.Start_RetrieveGameState:
                    return Starter_PrepareGameStateCoro((Box<GameState>)data);

                case GameModeLifecycleEvent.Start_RetrieveLocalPlayer:
                    ((Box<Player>)data).value = Starter_GetLocalPlayer(g.GameState);
                    break;

                case GameModeLifecycleEvent.Start_OnWorldEngineStarted:
                    return Starter_OnWorldEngineStartedCoro();

                case GameModeLifecycleEvent.Start_OnLocalPlayerAssigned:
                    CSingleton<GameSaver>.Instance.Save(true, SaveGameCause.AutoOnStart, false);
                    return Starter_OnLocalPlayerAssignedCoro();

                case GameModeLifecycleEvent.Start_BeginSimulation:
                    return Starter_BeginSimumationCoro();
            }

            return null;
        }

        protected abstract Player Starter_GetLocalPlayer(GameState state);

        /// <summary>
        /// The default hooks return null, meaning there is nothing to wait for.
        /// </summary>
        protected virtual IEnumerator Starter_OnWorldEngineStartedCoro()
        {
            return null;
        }

        protected virtual IEnumerator Starter_OnLocalPlayerAssignedCoro()
        {
            return null;
        }

        protected virtual IEnumerator Starter_BeginSimumationCoro()
        {
            return null;
        }

        protected virtual IEnumerator Starter_PrepareGameStateCoro(Box<GameState> outState)
        {
            return null;
        }

        public bool IsValidFreeCameraRaycast()
        {
            return false;
        }

        public float GetPlayerReachRadius()
        {
            return 2.5f;
        }

        public bool HasPlayerCharacterForm()
        {
            return true;
        }

        public void OnPlayerDeath(Player player)
        {
            DeathPenalty.Apply(player);
        }

        public bool IsPlayerFlying(Player player)
        {
            return player.IsFlying;
        }

        public void OnEnd()
        {
            // Passes the game's save data to QaUtility when play ends.
            QaUtility.GameEnd(g.Saves.GetSaveData(g.GameState.Settings));
        }

        public void Update()
        {
        }

        public float GetPlacingMaxDistSnappingObject()
        {
            return MaxDistSnappingObject;
        }

        public float GetPlacingMaxDistCommonObject()
        {
            return MaxDistCommonObject;
        }

        public int GetPlacingSnappingLayerMask()
        {
            return g.Constant.LayerTerrainOrBuildingMask;
        }

        public bool IsCursorForced()
        {
            return false;
        }

        public bool IsCameraMovementBlocked()
        {
            return false;
        }

        public Vector3 GetScreenReticlePosition()
        {
            return new Vector3(0.5f, 0.5f);
        }

        public void Simulate()
        {
            g.PlayScripts.Simulate();
        }

        public bool ShowInCatalog(Item item)
        {
            // Items whose prototype class carries the GameLogic tag are hidden while playing; all
            // other items show.
            if (item.Prototype.Class.Contains(KnownTags.GameLogic))
            {
                return false;
            }
            return true;
        }

        public bool IsHangingInTheAirAlwaysPossible()
        {
            return false;
        }

        public void OnGUIRender()
        {
        }

        public bool NeedsOnGUIRender
        {
            get { return false; }
        }

        public bool HasPlayerControlMovement()
        {
            return true;
        }
    }
}
