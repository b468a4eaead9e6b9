/*
 * Drives per-frame work for a running session. Each Update simulates the current world when a game
 * state exists. On a server it then processes incoming messages, sends world updates and refreshes
 * replication scopes. It then drains the local state's pending messages and runs budgeted updates.
 * LateUpdate dispatches world visibility events after all of that.
 */
using System;
using ylands.mp;
using g = ylands.g;
using UnityEngine;
using Random = UnityEngine.Random;



namespace ylands
{
  public class UpdateLoop : MonoBehaviour {
    WorldSimulation _worldSimulation = new WorldSimulation();

    void Awake()
    {
      BudgetedFrameUpdate.Startup();
    }

    void OnDestroy()
    {
      BudgetedFrameUpdate.Teardown();
    }

    void FixedUpdate()
    {
    }

    void Update() {
      GameState state = g.GameState;
      if (state != null)
        _worldSimulation.Simulate(state.World);

      Server server = Server.Instance;
      if (server) {
        server.ProcessIncomingMessages();
        server.SendWorldUpdatesToClients();
        server.RefreshUnitReplicationScopes();
      }

      if (g.LocalState != null)
        g.LocalState.ProcessPendingMessages();

      // Runs after the simulation and message handling of the same frame, between the startup in
      // Awake and the teardown in OnDestroy.
      BudgetedFrameUpdate.ProcessUpdates();
    }

    void LateUpdate() {
      GameState state = g.GameState;
      if (state != null)
      {
        TerrainEngine.WorldEngine engine = state.World.Engine;
        if (engine != null)
        {
          engine.GetWorldVisibility().DispatchEvents();
        }
      }
    }
  }
}
