/*
 * Holds tree prototype data: TreeTops gives the falling-trunk prefab for each prototype prefab
 * index, and SourceElements lists the drops when a fallen trunk breaks. Each instance gets a
 * TreeModule.
 */
namespace ylands
{
	public class TreeFacet : EntityPrototypeFacet
	{
		public PrefabReference[] TreeTops;
		public ItemCountPair[] SourceElements;

		public override void SetupInstance(Entity newObject)
		{
			TreeModule module = new TreeModule();
			newObject.AddModule(module);
		}
	}
}
