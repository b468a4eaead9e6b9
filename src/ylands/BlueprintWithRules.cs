/*
 * Describes one blueprint an encounter can place, together with its placement rules: the base
 * location kind, a vertical offset, terrain handling flags, items that mark the surface under
 * water, and a preferred spot when the blueprint is placed in a cave.
 */
namespace ylands
{
	[DataVersion(0)]
	public sealed class BlueprintWithRules
	{
		public enum BaseLocation
		{
			Land,
			Sea,
			Cave
		}

		public enum CaveLocation
		{
			NearEntrance,
			NearEnd,
			Room,
			Passages
		}

		public BaseLocation LocationBase;
		public BlueprintReference Blueprint;
		public float YOffset;

		[Editor(Group = "Terrain")]
		public bool RemoveTerrain;

		[Editor(Group = "Terrain")]
		public bool AddTerrain;

		[Editor(Group = "Terrain")]
		public bool ChangeTerrainType;

		[Editor(Group = "Under water"), SerializeAsReference(Target = RAT.BiomeArea), ReferenceEditor(Target = RAT.BiomeArea)]
		public ItemPrototype[] SurfaceMarkItems;

		[Editor(Group = "In caves")]
		public CaveLocation LocationCave;
	}
}
