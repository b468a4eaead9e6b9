/*
 * Carries a newly started job, component items included, from the master to clients. Clients add
 * it to the workstation's pending jobs so their simulation advances it too.
 */
namespace ylands
{
	class WuWorkstationJobStarted : WorldUpdate
	{
		public WuWorkstationJobStarted() : base() {}

		public PendingWorkstationJob Job { get; private set; }
		public Yuid WorkstationModule { get; private set; }

		// Use only on master!
		public static void Fire( WorkstationModule workstation, PendingWorkstationJob job )
		{
			WorldUpdate.Dispatch( new WuWorkstationJobStarted
			                      {
				                      Job = job,
				                      WorkstationModule = workstation.Uid
			                      } );
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(WorkstationModule);
		    // The replication write context is used so component items are written as subobjects.
		    Job.SerializeToBinary(s, g.World.MpReplicateWriteContext);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    WorkstationModule = new Yuid(d.ReadUInt());
		    Job = new PendingWorkstationJob();
		    // Reads in DoSerialize order: module UID, then the job.
		    Job.DeserializeFromBinary(d, g.World.MpReplicateReadContext);
		}

		public override bool UpdateClientState( ClientGameState state )
		{
			WorkstationModule workstation = g.World._workstationSimulation.InWorldModules[this.WorkstationModule];
			// Also puts the module into ModulesWithJob.
			workstation.RegisterJobUnchecked( this.Job );

			NotifyLocalListeners( state );

			return false;
		}
	}
}
