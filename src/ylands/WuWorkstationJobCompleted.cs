/*
 * Replicates a finished job from the master to clients. It sends the workstation UID, the job's
 * index at removal and the product UID; each client removes that job and stashes the product.
 */
namespace ylands
{
	public class WuWorkstationJobCompleted : WorldUpdate
	{
		public WuWorkstationJobCompleted() : base() {}

		public Yuid WorkstationModule { get; private set; }
		public int CompletedJobIndex { get; private set; }
		public Yuid Product { get; private set; }

		// Use only on master!
		public static void Fire( WorkstationModule workstation, int jobIndex, Item product )
		{
			WorldUpdate.Dispatch( new WuWorkstationJobCompleted
			                      {
				                      WorkstationModule = workstation.Uid,
				                      CompletedJobIndex = jobIndex,
				                      Product = product.Uid
			                      } );
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    // Write order must match DoDeserialize, where each Yuid is read back as a uint.
		    s.Write(WorkstationModule);
		    s.Write(CompletedJobIndex);
		    s.Write(Product);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    WorkstationModule = new Yuid(d.ReadUInt());
		    CompletedJobIndex = d.ReadInt();
		    Product = new Yuid(d.ReadUInt());
		}

		public override bool UpdateClientState( ClientGameState state )
		{
			// The indexer throws if the workstation is not in InWorldModules.
			WorkstationModule workstation = g.World._workstationSimulation.InWorldModules[this.WorkstationModule];
			Item item = g.World.GetItem( this.Product );
			// The index only picks the right job if the client's PendingJobs holds jobs in the
			// master's order.
			workstation.FinishJobAtIndexUnchecked( CompletedJobIndex, item );

			NotifyLocalListeners( state );

			return false;
		}
	}
}
