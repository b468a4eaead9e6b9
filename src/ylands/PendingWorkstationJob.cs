/*
 * One crafting job in progress: the items consumed into it, its recipe, the time crafted so far
 * and the crafter's aptitude, with binary read and write used to replicate it.
 */
using ylands.persistence;

namespace ylands
{
	public class PendingWorkstationJob
	{
		/// <summary>
		/// Item references that are in workstation's inner state (not processed).
		/// </summary>
		public Item[] Components = EmptyArray<Item>.Instance;
		public Recipe Recipe;
		/// <summary>
		/// Compared against Recipe.Duration by WorkstationSimulation to decide completion.
		/// </summary>
		public float ElapsedTime;
		/// <summary>
		/// Multiplies crafting progress; at PEAK_CRAFTER_APTITUDE or above, the job finishes on the
		/// next simulation pass.
		/// </summary>
		public float CrafterAptitude;

		public PendingWorkstationJob() {}

		public PendingWorkstationJob( Item[] components, Recipe recipe, float elapsedTime, float crafterAptitude )
		{
			this.Components = components;
			this.Recipe = recipe;
			this.ElapsedTime = elapsedTime;
			this.CrafterAptitude = crafterAptitude;
		}

		public void SerializeToBinary( BinarySerializer bu, ObjectWriteContext context )
		{
			// Count comes first so the reader can size the array.
			bu.Write( Components.Length );
			for( int j = 0; j < Components.Length; ++j )
				ItemExt.WriteSubobject( bu, Components[j].Object, context );
			bu.Write( (int)Recipe.ID );
			bu.Write( ElapsedTime );
			bu.Write( CrafterAptitude );
		}

		/// <summary>
		/// Returns false if any component or the recipe could not be resolved; all fields are still
		/// read.
		/// </summary>
		public bool DeserializeFromBinary( BinaryDeserializer bu, ObjectReadContext context )
		{
			bool bOk = true;
			int length = bu.ReadInt();
			Components = new Item[length];
			for( int j = 0; j < length; ++j )
			{
				if( ( Components[j] = ItemExt.ReadItemSubobjectLegacy( bu, context ) ) == null )
					bOk = false;
			}
			Recipe = g.DB.GetRecipe( new AssetID( bu.ReadInt() ) );
			ElapsedTime = bu.ReadFloat();

			// Data older than format 21 has no aptitude field, so the neutral multiplier 1 is
			// used.
			if( context.FormatVersion >= 21 )
				CrafterAptitude = bu.ReadFloat();
			else
				CrafterAptitude = 1f; // Default crafter aptitude in the previous version

			return bOk && Recipe != null;
		}
	}
}
