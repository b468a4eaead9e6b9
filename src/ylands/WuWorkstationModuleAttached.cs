/*
 * Sends a whole WorkstationModule with its state to clients and attaches it there to an existing
 * entity.
 */
namespace ylands
{
	class WuWorkstationModuleAttached : WorldUpdate
	{
		public WuWorkstationModuleAttached() : base() {}

		public Yuid TargetEntity { get; private set; }
		public WorkstationModule WorkstationModule { get; private set; }

		// Use only on master!
		public static void FireCreateAndAttach( WorkstationModule workstation, Entity target )
		{
			WorldUpdate.Dispatch(new WuWorkstationModuleAttached 
			{
				TargetEntity = target.Uid,
				WorkstationModule = workstation
			} );
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(TargetEntity);
		    // The full module is sent, not a UID, because clients do not have it yet.
		    s.Write(WorkstationModule, g.World.MpReplicateWriteContext);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    TargetEntity = new Yuid(d.ReadUInt());
		    WorkstationModule = (WorkstationModule) d.ReadBinarySerializable(g.World.MpReplicateReadContext);
		}

		public override bool UpdateClientState( ClientGameState state )
		{
			// With an invalid target nothing is attached, but listeners are still notified.
			if( this.TargetEntity.IsValid )
			{
				var m = g.World.GetEntity( this.TargetEntity );
				var wm = WorkstationModule;
				m.AddModule( wm );
				// Registers the module in InWorldModules, and in ModulesWithJob if it has jobs;
				// OnGoAttached then builds the upgrade visuals.
				wm.OnAddedToWorld();
				wm.OnGoAttached();
			}
			
			NotifyLocalListeners( state );

			return false;
		}
	}
}
