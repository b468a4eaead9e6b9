/*
 * Tells clients that an item left a workstation's stash. The master sends the workstation and item
 * UIDs; each client finds the item in the stash by UID and removes it.
 */
namespace ylands
{
	class WuWorkstationStashItemRemoved : WorldUpdate
	{
		public WuWorkstationStashItemRemoved() : base() {}

		public Yuid WorkstationModule { get; private set; }
		public Yuid Item { get; private set; }

		// Use only on master!
		public static void Fire( WorkstationModule module, Item item )
		{
			WorldUpdate.Dispatch( new WuWorkstationStashItemRemoved
			{
				WorkstationModule = module.Uid,
				Item = item.Uid
			} );
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(WorkstationModule);
		    s.Write(Item);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    WorkstationModule = new Yuid(d.ReadUInt());
		    Item = new Yuid(d.ReadUInt());
		}

		public override bool UpdateClientState( ClientGameState state )
		{
			WorkstationModule workstation = g.World._workstationSimulation.InWorldModules[this.WorkstationModule];
			// Lookup is by UID, so it does not depend on stash order.
			int index = workstation.Stash.FindIndex( x => x.Uid == this.Item );
			// Only removes the list entry; the item entity itself is left alone.
			workstation.RemoveStashItemUnchecked( index );

			NotifyLocalListeners( state );

			return false;
		}
	}
}
