/*
 * Holds resource locations as constant relative paths, most of them built by prefixing
 * Definitions/, plus an absolute base under the Unity data folder that InFS prepends. The static
 * constructor fills a table from definition types to their path constants once, before the class
 * is first used. GetDataDefinitionPath reads that table, so callers can find where a given
 * definition type lives without hard-coding the string. The constants are compile-time
 * concatenations, so changing Definitions changes every path derived from it.
 */
using System;
using System.Collections.Generic;

using ylands;

public static class ResourcePath
{
	/// <summary>
	/// Absolute base for file-system access, computed at type initialization from
	/// Application.dataPath. It ends in a slash so relative constants can be appended directly:
	/// Items gives dataPath + "/Resources/Definitions/Items/".
	/// </summary>
	public static string ResourcesFS = UnityEngine.Application.dataPath + "/Resources/";
	public const string Definitions = "Definitions/";
	public const string Materials = "Materials/";
	public const string Prefabs = "Prefabs/";
	public const string Blueprints = "Yprints/";
	public const string Audio = "Audio/";
	public const string Textures = "Textures/";
	public const string Scenes = "Scenes/";
	/// <summary>
	/// Nested under Prefabs, so it resolves to "Prefabs/Particles/".
	/// </summary>
	public const string Particles = Prefabs + "Particles/";

	public const string GameLogics = Definitions + "GameLogics/";
	/// <summary>
	/// This constant, like the others without a trailing slash, names a single resource, so
	/// appending a name to it would not form a subfolder path.
	/// </summary>
	public const string AIWT = Definitions + "ActiveItemWearAndTear";
	public const string ArtPresets = Definitions + "ArtPresets";
	public const string ArtKits = Definitions + "ArtKits/";
	public const string ArtKitBundles = Definitions + "ArtKitBundles/";
	public const string Recipes = Definitions + "Recipes/";
	public const string Workstations = Definitions + "Workstations/";
	public const string Voxels = Definitions + "Voxels/";
	public const string Veins = Definitions + "Veins/";
	public const string YlandThemes = Definitions + "YlandThemes/";

	public const string AmbientAudios = Definitions + "AmbientAudio/";
	public const string SoundEffects = Definitions + "SoundEffects/";
	public const string ParticleEffects = Definitions + "ParticleEffects/";

	public const string Biomes = Definitions + "Biomes/";
	public const string Biotopes = Definitions + "Biotopes/";
	public const string BiomeAreas = Definitions + "BiomeAreas/";
	public const string Landscapes = Definitions + "Landscapes/";
	public const string Caves = Definitions + "Caves/";
	public const string CaveStructures = Definitions + "CaveStructures/";
	public const string CaveRules = Definitions + "CaveRules/";
	public const string CaveParts = Definitions + "CaveParts/";
	public const string CaveShapes = Definitions + "CaveShapes/";
	public const string SpawnDefinition = Definitions + "SpawnDefinitions/";
	public const string RandomEncounter = Definitions + "RandomEncounters/";
	public const string RandomEncounterSettings = Definitions + "RandomEncounterSettings";
	public const string Noises = Definitions + "Noises/";
	public const string GlobalHeatDefinition = Definitions + "GlobalHeatDefinitions/";
	public const string GlobalAIDefinition = Definitions + "GlobalAIDefinitions/";
	public const string Items = Definitions + "Items/";
	public const string Actions = Definitions + "Actions/";
	/// <summary>
	/// Not under Definitions; it is relative to the resource root and equals Textures + "Item
	/// Icons/".
	/// </summary>
	public const string Icons = "Textures/Item Icons/";
	public const string EntityEvents = Definitions + "EntityEvents/";
	public const string SpawnChains = Definitions + "SpawnChains/";
	public const string Entities = Definitions + "InteractiveContexts/";
	public const string DummyIcon = "dummy_icon";
	public const string DummyPrefab = "DummyPrefab";
	public const string Manifest = Definitions + "manifest";
	public const string ObjectHierarchy = Definitions + "object_hierarchy";
	public const string HeatTransitions = Definitions + "HeatTransitions/";
	public const string CatalogItemGroups = Definitions + "CatalogItemGroups/";
	public const string StatusEffects = Definitions + "StatusEffects/";
	public const string TerrainNoises = Definitions + "TerrainNoises/";
	/// <summary>
	/// A bare file name with no folder prefix; InFS(ConfigFile) gives a path directly under the
	/// Resources folder.
	/// </summary>
	public const string ConfigFile = "settings.bytes";
	public const string VeinOldGenerators = Definitions + "VeinGenerators/";
	public const string Tags = Definitions + "ObjectTags/";
	public const string Loadouts = Definitions + "Loadouts/";

	/// <summary>
	/// Maps an exact definition type to its path constant. It is filled only by the static
	/// constructor and read only by GetDataDefinitionPath, so adding a definition type means adding
	/// a line there.
	/// </summary>
	private static readonly Dictionary<Type, string> _dataDefinitionPaths = new Dictionary<Type, string>();

	/// <summary>
	/// Each registration pairs a type with one constant above. Constants such as Veins, Loadouts
	/// and VeinOldGenerators have no entry, so no type resolves to them here.
	/// </summary>
	static ResourcePath()
	{
		_dataDefinitionPaths[typeof(ItemPrototype)] = Items;
		_dataDefinitionPaths[typeof(EntityPrototype)] = Entities;
		_dataDefinitionPaths[typeof(Recipe)] = Recipes;
		_dataDefinitionPaths[typeof(YAction)] = Actions;
		_dataDefinitionPaths[typeof(SpawnChain)] = SpawnChains;
		_dataDefinitionPaths[typeof(ArtKit)] = ArtKits;
		_dataDefinitionPaths[typeof(ArtKitBundle)] = ArtKitBundles;
		_dataDefinitionPaths[typeof(HeatInteraction)] = HeatTransitions;
		_dataDefinitionPaths[typeof(GlobalHeatDefinition)] = GlobalHeatDefinition;
		_dataDefinitionPaths[typeof(GlobalAIDefinition)] = GlobalAIDefinition;
		_dataDefinitionPaths[typeof(SpawnDefinition)] = SpawnDefinition;
		_dataDefinitionPaths[typeof(YNoise)] = Noises;
		_dataDefinitionPaths[typeof(BiomeArea)] = BiomeAreas;
		_dataDefinitionPaths[typeof(Biome)] = Biomes;
		_dataDefinitionPaths[typeof(Biotope)] = Biotopes;
		_dataDefinitionPaths[typeof(LandscapeDefinition)] = Landscapes;
		_dataDefinitionPaths[typeof(Voxel)] = Voxels;
		_dataDefinitionPaths[typeof(AmbientAudio)] = AmbientAudios;
		_dataDefinitionPaths[typeof(SoundEffect)] = SoundEffects;
		_dataDefinitionPaths[typeof(ParticleEffect)] = ParticleEffects;
		_dataDefinitionPaths[typeof(Workstation)] = Workstations;
		_dataDefinitionPaths[typeof(CatalogItemGroup)] = CatalogItemGroups;
		_dataDefinitionPaths[typeof(ArtPresets)] = ArtPresets;
		_dataDefinitionPaths[typeof(ActiveItemWearAndTear)] = AIWT;
		_dataDefinitionPaths[typeof(StatusEffect)] = StatusEffects;
		_dataDefinitionPaths[typeof(TagInfo)] = Tags;
		_dataDefinitionPaths[typeof(RandomEncounter)] = RandomEncounter;
		_dataDefinitionPaths[typeof(RandomEncounterSettings)] = RandomEncounterSettings;
	}

	/// <summary>
	/// Plain string concatenation onto ResourcesFS with no separator handling, so path should be
	/// relative and not begin with a slash; InFS(Recipes) yields dataPath +
	/// "/Resources/Definitions/Recipes/".
	/// </summary>
	public static string InFS(string path)
	{
		return ResourcesFS + path;
	}

	public static string GetDataDefinitionPath(Type type)
	{
		string ret;
		// Lookup is by exact Type equality, so a subclass of a registered type is not found and
		// throws here; a null type makes TryGetValue throw ArgumentNullException instead.
		if (!_dataDefinitionPaths.TryGetValue(type, out ret)) {
			throw new ArgumentException("{0} is not a DataDefinition type".Format(type));
		}
		return ret;
	}
}
