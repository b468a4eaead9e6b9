/*
 * Mirrors the create record for game logic objects. The snapshot is serialized at construction, so
 * the record must be built while the object still exists. Undo restores the object from the
 * snapshot, and redo deselects and deletes it by uid.
 */
using ylands.persistence;

namespace ylands.scripts.history
{
	public class DeleteEgloAtomic : HistoryAtomic
	{
		private Suid _eglo;
		private byte[] _egloMemory;

		public DeleteEgloAtomic( EditGameLogicObject eglo )
		{
			_eglo = eglo.Uid;

			BinarySerializer bs = new BinarySerializer();
			bs.Write( 9 );
			eglo.Serialize( bs );

			_egloMemory = bs.Bytes;
		}

		public override void Undo()
		{
			g.EditScripts.RestoreEditGameLogicObject( _egloMemory );
		}

		public override void Redo()
		{
			// Undo selection...
			g.Editor.RemoveFromSelection( g.EditScripts.GetEditGameLogicObject( _eglo ) );

			g.EditScripts.Delete( _eglo );
		}

	}
}
