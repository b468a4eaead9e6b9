/*
 * Implementers take generated biome pieces, assign biomes from rules, and create animals, each
 * call taking an integer seed. CreateAnimals also receives a dictionary keyed by block for animal
 * data to store.
 */
using System.Collections.Generic;

namespace ylands {
	public interface IAssignBiomes {
		void AssignBiomes(List<BiomePiece> biomePieces, BiomeRule[] rules, Dictionary<Biome, BiotopeArea> biomeRules, int seed);
		void CreateAnimals(List<BiomePiece> biomePieces, HeightMapGenerator heightMapGenerator, Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore, int seed, bool seaPart, YlandSettings settings);
	}

} // namespace ylands
