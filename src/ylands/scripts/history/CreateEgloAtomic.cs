/*
 * Records the creation of a game logic object as its uid plus a byte snapshot taken at
 * construction. Undo removes it from the selection and deletes it by uid. Redo rebuilds it from
 * the snapshot.
 */
using ylands.persistence;

namespace ylands.scripts.history
{
	public class CreateEgloAtomic : HistoryAtomic
	{
		private Suid _eglo;
		private byte[] _egloMemory;

		public CreateEgloAtomic( EditGameLogicObject eglo )
		{
			_eglo = eglo.Uid;

			BinarySerializer bs = new BinarySerializer();
			bs.Write( 9 );
			eglo.Serialize( bs );

			_egloMemory = bs.Bytes;
		}

		public override void Undo()
		{
			// Undo selection...
			g.Editor.RemoveFromSelection( g.EditScripts.GetEditGameLogicObject( _eglo ) );

			g.EditScripts.Delete( _eglo );
		}

		public override void Redo()
		{
			g.EditScripts.RestoreEditGameLogicObject( _egloMemory );
		}
	}
}
