/*
 * Advances workstation crafting jobs, at most once per real-time second. Modules enter
 * ModulesWithJob when a job is registered or when they enter the world with pending jobs. Each
 * pass adds time to their jobs; on the master it also turns finished jobs into products, and only
 * modules that still have jobs are kept. InWorldModules lets commands and world updates find a
 * workstation by UID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class WorkstationSimulation
	{
		/// <summary>
		/// At or above this aptitude a job completes on the next pass, whatever its duration.
		/// </summary>
		public const float PEAK_CRAFTER_APTITUDE = 100.0f;

		private const float REAL_TIME_UPDATE_PERIOD = 1f;

		/// <summary>
		/// Active workstations are the ones known by the clients.
		/// </summary>
		public readonly Dictionary<Yuid, WorkstationModule> InWorldModules = new Dictionary<Yuid, WorkstationModule>();

		public readonly WorldData World;

		/// <summary>
		/// <see cref="WorkstationModule"/>s which have <see cref="WorkstationModule.PendingJobs"/>
		/// non-zero count.
		/// </summary>
		public HashSet<WorkstationModule> ModulesWithJob = new HashSet<WorkstationModule>();

		/// <summary>
		/// Set by StartSimulation; before that, the first step would be measured from 0.
		/// </summary>
		private float _tLastUpdate;

		/// <summary>
		/// Spare set swapped with ModulesWithJob each pass so no new set is allocated.
		/// </summary>
		private HashSet<WorkstationModule> _activeWorkstationsNext = new HashSet<WorkstationModule>();

		public WorkstationSimulation( WorldData world )
		{
			World = world;
		}

		public void StartSimulation()
		{
			_tLastUpdate = World.RealTimeSeconds;
		}

		public void StopSimulation()
		{
		}

		public void Simulate()
		{
			// The step is all the time since the last pass, so a 1.4 s gap gives a 1.4 s step.
			float dtf = World.RealTimeSeconds - _tLastUpdate;

			if( dtf < REAL_TIME_UPDATE_PERIOD )
				return;

			if( ModulesWithJob.Count > 0 )
			{
				foreach( WorkstationModule module in ModulesWithJob )
				{
					// Such modules are not copied to the next set and so drop out.
					if( module.Entity == null || module.Entity.World == null )
						continue;

					UpdateElapsedTimes( module, dtf );

					// Only the master completes jobs; clients keep them until
					// WuWorkstationJobCompleted arrives.
					if( g.IsMaster )
						CompleteFinishedJobs( module );

					// Carry to the next collection if there are pending jobs
					if( module.PendingJobs.Count == 0 )
						continue;

					_activeWorkstationsNext.Add( module );
				}
			}

			// swap
			var tmp = ModulesWithJob;
			ModulesWithJob = _activeWorkstationsNext;
			_activeWorkstationsNext = tmp;

			// reuse next list
			_activeWorkstationsNext.Clear();

			_tLastUpdate = World.RealTimeSeconds;
		}

		private void UpdateElapsedTimes( WorkstationModule module, float dt )
		{
			float craftingMultiplier = module.CraftingTimeMultiplier;
			for( int i = 0; i < module.PendingJobs.Count; ++i )
			{
				PendingWorkstationJob job = module.PendingJobs[i];
				// Example: dt 1.2, multiplier 0.5, aptitude 2 adds 1.2 s of progress.
				if( job.CrafterAptitude >= PEAK_CRAFTER_APTITUDE && craftingMultiplier > 0.01f )
					job.ElapsedTime = job.Recipe.Duration + 1.0f; // Set a flag indicating it has completed
				else
					job.ElapsedTime += dt * craftingMultiplier * module.PendingJobs[i].CrafterAptitude;
			}
		}

		private void CompleteFinishedJobs( WorkstationModule module )
		{
			// i advances only for kept jobs, because finishing removes the job at i.
			for( int i = 0; i < module.PendingJobs.Count; )
			{
				PendingWorkstationJob job = module.PendingJobs[i];
				if( job.ElapsedTime > job.Recipe.Duration )
				{
					foreach( var z in job.Components )
					{
						z.Object._storage = null;
						z.Object.RemoveFromWorld();
					}
					Item newItem = Item.Create( job.Recipe.ItemProduct.Item, job.Recipe.ItemProduct.Count );
					newItem.Object.AddToWorld( World, module.Entity );
					module.FinishJobAtIndexUnchecked( i, newItem );

					// The index is the job's position at removal, which clients use to remove the
					// same job.
					WuWorkstationJobCompleted.Fire( module, i, newItem );
				}
				else ++i;
			}
		}
	}
}
