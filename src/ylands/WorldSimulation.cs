/*
 * Advances one frame of a simulating world. Unless game time is paused, it adds the frame delta to
 * real time and scaled game time, and then runs workstations, energy, heat, explosives, timers and
 * the game mode. The clock, time of day and animals update even while paused. The master also
 * broadcasts game time every 10 seconds, and entities and units queued during the frame are passed
 * to the world's handlers and then cleared.
 */
using UnityEngine;
using ylands;

namespace ylands
{
	public class WorldSimulation
	{
        float _lastTimeSync = 0;
        public WorldSimulation()
		{
		}
		
		public void Simulate(WorldData World)
		{
			if (World == null || !World.bSimulating)
				return;
			
			float deltaTime = 0;
			float gameDeltaTime = 0;
			float rawDeltaTime = Time.deltaTime;
			float now = Time.time;
			
			if (!World.Time.PauseGameTime)
			{
				deltaTime = rawDeltaTime;
				gameDeltaTime = deltaTime * World.GameTimeScale;

				World.GameTimeSeconds += gameDeltaTime;
				World.RealTimeSeconds += deltaTime;
			}

			// Game time goes to YTime in hours, so 7200 seconds becomes 2.
			YTime.Update(now, rawDeltaTime, World.RealTimeSeconds, deltaTime, World.GameTimeSeconds / 3600, gameDeltaTime / 3600);
			
			if (CSingleton<CGameTimeManager>.Instance)
				CSingleton<CGameTimeManager>.Instance._ForceDayTimeSeconds(World.GameTimeSeconds % (24 * 3600));
			
			if (!World.Time.PauseGameTime)
			{
				// workstations update
				World._workstationSimulation.Simulate();
			
				// energy update
				World._energySimulation.Simulate(null);
				
				// heat and fires
				World._heatSimulation.Simulate();
				
				// explosives
				World._explosiveSimulation.Simulate();
				
				if (g.IsMaster)
					World._CompleteTimers();

				CGameModeManager.Instance.Simulate();
				
				World._CompleteTransientTimers();
			}
			
			World._animalSimulation.Simulate(World.Time.FreezeAnimals);
			
			if (g.IsMaster)
			{
				float unscaledNow = Time.realtimeSinceStartup;

				// Uses unscaled time since startup, so the sync interval ignores pausing and the
				// game time scale.
				if (_lastTimeSync + 10f < unscaledNow)
				{
					_lastTimeSync = unscaledNow;
					WuSyncGameTime.Fire(g.World.GameTimeSeconds, g.World.GameTimeScale, g.World.RealTimeSeconds);
				}
			}
			
			if (World._newEntities.Count > 0)
			{
				World.OnProcessNewEntities(World._newEntities);
				World._newEntities.Clear();
			}
			
			if (World._newUnits.Count > 0)
			{
				World.OnProcessNewUnits(World._newUnits);
				World._newUnits.Clear();
			}
		}
	}
}
