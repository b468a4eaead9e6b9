/*
 * Drives biome and biotope assignment for a list of pieces, then places animals. Rules are sorted
 * by descending priority and their conditions built into condition objects. Each piece goes to the
 * first rule it passes, and CascadeRulesSimpleStrategy spreads each rule's matches over that
 * rule's weighted biomes. Once biomes are set, each piece's distance to its biome border is
 * computed. The same rule pass then runs per biome with that biome's biotope rules, and leftover
 * pieces get the biome's default biotope. CreateAnimals needs biotopes set: it groups pieces by
 * biotope, turns summed area and density into animal counts, and stores spawn records keyed by
 * world block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ylands
{
    class CascadeRulesStrategy : IAssignBiomes
    {
        /// <summary>
        /// OrderBy is stable, so rules of equal priority keep their input order. Each condition is
        /// converted by GetBiomeConditionImpl.
        /// </summary>
        public static BiotopeRuleImpl[] GetRuleImplSet(BiotopeRule[] inputRules)
        {
            BiotopeRule[] rules = inputRules;

            //--Ordering of the biomes inside BiotopesImpl array is very important as for every piece 
            // we choose only once - from first fitting rule.
            rules = rules.OrderBy(rule => -rule.Priority).ToArray();

            var biotopeRuleImpls = new BiotopeRuleImpl[rules.Length];

            for (int i = 0; i < rules.Length; ++i)
            {
                BiotopeRuleImpl ruleImpl = new BiotopeRuleImpl();
                biotopeRuleImpls[i] = ruleImpl;
                var rule = rules[i];
                ruleImpl.Biotopes = rule.Biotopes;
                ruleImpl.Conditions = new IBiomeConditionImpl[rule.Conditions.Length];
                for (int j = 0; j < rule.Conditions.Length; ++j)
                {
                    ruleImpl.Conditions[j] = GetBiomeConditionImpl(rule.Conditions[j]);
                }
            }

            return biotopeRuleImpls;
        }

        /// <summary>
        /// Biome counterpart of the biotope overload above, with the same ordering and condition
        /// conversion.
        /// </summary>
        public static BiomeRuleImpl[] GetRuleImplSet(BiomeRule[] inputRules)
        {
            BiomeRule[] rules = inputRules;

            //--Ordering of the biomes inside BiotopesImpl array is very important as for every piece 
            // we choose only once - from first fitting rule.
            rules = rules.OrderBy(rule => -rule.Priority).ToArray();

            var biomeRuleImpls = new BiomeRuleImpl[rules.Length];

            for (int i = 0; i < rules.Length; ++i)
            {
                BiomeRuleImpl ruleImpl = new BiomeRuleImpl();
                biomeRuleImpls[i] = ruleImpl;
                var rule = rules[i];
                ruleImpl.Biomes = rule.Biomes;
                ruleImpl.Conditions = new IBiomeConditionImpl[rule.Conditions.Length];
                for (int j = 0; j < rule.Conditions.Length; ++j)
                {
                    ruleImpl.Conditions[j] = GetBiomeConditionImpl(rule.Conditions[j]);
                }
            }

            return biomeRuleImpls;
        }

        /// <summary>
        /// Maps a condition's type and its interval from GetValidInterval to a concrete check. For
        /// every type, equal bounds pick the Equal variant and min below max the InnerInterval
        /// variant. Min above max picks the OuterInterval variant with the bounds swapped so the
        /// smaller comes first: min 30 and max 10 give OuterInterval(10, 30).
        /// </summary>
        static BiomeConditionImpl GetBiomeConditionImpl(BiomeCondition condition)
        {
            float minValue = 0.0f;
            float maxValue = 0.0f;
            condition.GetValidInterval(ref minValue, ref maxValue);
            switch (condition.Type)
            {
                case BiomeCondition.EType.DistanceToBiomeBorder:
                    if (minValue == maxValue)
                    {
                        return new BiotopeDistanceToBiomeBorderEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiotopeDistanceToBiomeBorderInnerInterval(minValue, maxValue);
                    }
                    return new BiotopeDistanceToBiomeBorderOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.HeightAverage:
                    if (minValue == maxValue)
                    {
                        return new BiomeHeightAvgConditionEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiomeHeightAvgConditionInnerInterval(minValue, maxValue);
                    }
                    return new BiomeHeightAvgConditionOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.HeightMin:
                    if (minValue == maxValue)
                    {
                        return new BiomeHeightMinConditionEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiomeHeightMinConditionInnerInterval(minValue, maxValue);
                    }
                    return new BiomeHeightMinConditionOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.HeightMax:
                    if (minValue == maxValue)
                    {
                        return new BiomeHeightMaxConditionEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiomeHeightMaxConditionInnerInterval(minValue, maxValue);
                    }
                    return new BiomeHeightMaxConditionOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.AspectOrientation:
                    if (minValue == maxValue)
                    {
                        return new BiomeAspectOrientationConditionEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiomeAspectOrientationConditionInnerInterval(minValue, maxValue);
                    }
                    return new BiomeAspectOrientationConditionOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.Orientation:
                    if (minValue == maxValue)
                    {
                        return new BiomeOrientationConditionEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiomeOrientationConditionInnerInterval(minValue, maxValue);
                    }
                    return new BiomeOrientationConditionOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.Aspect:
                    if (minValue == maxValue)
                    {
                        return new BiomeAspectConditionEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiomeAspectConditionInnerInterval(minValue, maxValue);
                    }
                    return new BiomeAspectConditionOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.Steepness:
                    if (minValue == maxValue)
                    {
                        return new BiomeSteepnessConditionEqual(minValue);
                    }
                    else if (minValue < maxValue)
                    {
                        return new BiomeSteepnessConditionInnerInterval(minValue, maxValue);
                    }
                    return new BiomeSteepnessConditionOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.CaveBiggestRadius:
                    if (minValue == maxValue)
                        return new CaveBiotopeBiggestRadiusEqual(minValue);
                    else if (minValue < maxValue)
                        return new CaveBiotopeBiggestRadiusInnerInterval(minValue, maxValue);
                    return new CaveBiotopeBiggestRadiusOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.CaveSmallestRadius:
                    if (minValue == maxValue)
                        return new CaveBiotopeSmallestRadiusEqual(minValue);
                    else if (minValue < maxValue)
                        return new CaveBiotopeSmallestRadiusInnerInterval(minValue, maxValue);
                    return new CaveBiotopeSmallestRadiusOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.CaveEntranceDistance:
                    if (minValue == maxValue)
                        return new CaveBiotopeEntranceDistanceEqual(minValue);
                    else if (minValue < maxValue)
                        return new CaveBiotopeEntranceDistanceInnerInterval(minValue, maxValue);
                    return new CaveBiotopeEntranceDistanceOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.CaveEndDistance:
                    if (minValue == maxValue)
                        return new CaveBiotopeEndDistanceEqual(minValue);
                    else if (minValue < maxValue)
                        return new CaveBiotopeEndDistanceInnerInterval(minValue, maxValue);
                    return new CaveBiotopeEndDistanceOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.CaveRoomDistance:
                    if (minValue == maxValue)
                        return new CaveBiotopeRoomDistanceEqual(minValue);
                    else if (minValue < maxValue)
                        return new CaveBiotopeRoomDistanceInnerInterval(minValue, maxValue);
                    return new CaveBiotopeRoomDistanceOuterInterval(maxValue, minValue);
                case BiomeCondition.EType.CaveDanger:
                    if (minValue == maxValue)
                        return new CaveBiotopeDangerEqual(minValue);
                    else if (minValue < maxValue)
                        return new CaveBiotopeDangerInnerInterval(minValue, maxValue);
                    return new CaveBiotopeDangerOuterInterval(maxValue, minValue);
                default:
                    {
                        // An unhandled type logs an error and yields null, which is stored in the
                        // rule's Conditions array.
                        Debug.LogError("No suitable biome condition impl");
                        break;
                    }
            }

            return null;
        }

        /// <summary>
        /// biomeRules maps a biome to its biotope rule set; a biome without an entry gives all its
        /// pieces the default biotope. One random source from the seed is shared by every strategy
        /// call, so results depend on call order as well as the seed.
        /// </summary>
        public void AssignBiomes(List<BiomePiece> biomePieces, BiomeRule[] rules, Dictionary<Biome, BiotopeArea> biomeRules, int seed)
        {
            ICascadeRulesStrategy strategy = new CascadeRulesSimpleStrategy();
            FastRandom random = new FastRandom(seed);
            var piecesSortedToBiomes = new Dictionary<Biome, List<BiomePiece>>();
            BiomeRuleImpl[] biomRuleImplSet = GetRuleImplSet(rules);

            // Working copy: matched pieces are removed, so later, lower-priority rules only see
            // what is left.
            List<BiomePiece> suitablePieces = new List<BiomePiece>();
            foreach (var piece in biomePieces)
            {
                suitablePieces.Add(piece);
            }

            List<BiomePiece> assignedPieces = new List<BiomePiece>();
            for (int i = 0; i < biomRuleImplSet.Length; ++i)
            {
                BiomeRuleImpl ruleImpl = biomRuleImplSet[i];

                for (int j = 0; j < suitablePieces.Count; ++j)
                {
                    BiomePiece piece = suitablePieces[j];
                    if (ruleImpl.RuleCondition(piece))
                    {
                        // RemoveAt shifts the next piece into slot j, and j-- makes the loop test
                        // that piece too.
                        suitablePieces.RemoveAt(j);
                        j--;
                        assignedPieces.Add(piece);
                    }
                }

                // Called even when nothing matched; the strategy returns at once on an empty list.
                strategy.AssignBiomes(assignedPieces, ruleImpl.Biomes, piecesSortedToBiomes, random);
                assignedPieces.Clear();
            }

            // Runs after every biome rule, since border detection compares each piece's biome with
            // its neighbours' biomes.
            CountDistanceToBiomeBorder(biomePieces);

            foreach (var pair in piecesSortedToBiomes)
            {
                //--Now we have to iterate for every biome
                suitablePieces.Clear();
                foreach (var piece in pair.Value)
                {
                    suitablePieces.Add(piece);
                }

                Biome biome = pair.Key;
                BiotopeArea biotopArea = null;
                if (biomeRules.TryGetValue(biome, out biotopArea))
                {
                    // Biotope rules are sorted and built again for each biome.
                    BiotopeRuleImpl[] implRules = CascadeRulesStrategy.GetRuleImplSet(biotopArea.Rules);

                    for (int i = 0; i < implRules.Length; ++i)
                    {
                        BiotopeRuleImpl ruleImpl = implRules[i];

                        for (int j = 0; j < suitablePieces.Count; ++j)
                        {
                            BiomePiece piece = suitablePieces[j];
                            if (ruleImpl.RuleCondition(piece))
                            {
                                suitablePieces.RemoveAt(j);
                                j--;
                                assignedPieces.Add(piece);
                            }
                        }

                        strategy.AssignBiotopes(assignedPieces, ruleImpl.Biotopes, random);
                        assignedPieces.Clear();
                    }
                }

                // Pieces that no biotope rule matched fall back to the biome's default biotope.
                foreach (BiomePiece piece in suitablePieces)
                {
                    piece.biotope = pair.Key.DefaultBiotop;
                    piece.biotopID = (int)piece.biotope.ID;
                }
            }
        }

        /// <summary>
        /// Multi-source breadth-first search: border pieces get 0, and each step through neighbours
        /// adds 1. Every piece must already have a biome, because its biome ID is read without a
        /// null check.
        /// </summary>
        private void CountDistanceToBiomeBorder(List<BiomePiece> biomePieces)
        {
            if (biomePieces.Count == 0)
            {
                return;
            }

            Queue<BiomePiece> toProcess = new Queue<BiomePiece>();
            int ylandID = biomePieces[0].ylandID;

            int neightbourBiomeID;
            foreach (var biomePiece in biomePieces)
            {
                neightbourBiomeID = (int)biomePiece.biome.ID;
                foreach (var neightbour in biomePiece.neightbours)
                {
                    // A piece counts as border when a neighbour has no biome or another biome, or
                    // when its heightMin or heightMax lies within 0.5 of zero. The height test
                    // sits inside the neighbour loop, so a piece with no neighbours is never a
                    // seed.
                    if (neightbour.biome == null || (int)neightbour.biome.ID != neightbourBiomeID ||
                        UnityEngine.Mathf.Abs(biomePiece.heightMin) < 0.5f || UnityEngine.Mathf.Abs(biomePiece.heightMax) < 0.5f)
                    {
                        biomePiece.distanceToBiomeBorder = 0;
                        toProcess.Enqueue(biomePiece);
                        break;
                    }
                }
            }

            while (toProcess.Count > 0)
            {
                BiomePiece piece = toProcess.Dequeue();
                int newDistance = piece.distanceToBiomeBorder + 1;
                foreach (var neightbour in piece.neightbours)
                {
                    // A neighbour is lowered only when its stored distance exceeds the new one and
                    // it lies on the first piece's yland. A seed's neighbour becomes 1 and that
                    // neighbour's neighbours become 2, unless already lower; values not larger
                    // than the new distance stay as they are.
                    if (neightbour.distanceToBiomeBorder > newDistance && neightbour.ylandID == ylandID)
                    {
                        neightbour.distanceToBiomeBorder = newDistance;
                        toProcess.Enqueue(neightbour);
                    }
                }
            }
        }

        /// <summary>
        /// Pieces without a biotope are logged and skipped. seaPart decides whether spawn heights
        /// must lie at or below -1 or at or above 1.
        /// </summary>
        public void CreateAnimals(List<BiomePiece> biomePieces, HeightMapGenerator heightMapGenerator, Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore, int seed, bool seaPart, YlandSettings settings)
        {
            FastRandom random = new FastRandom(seed);
            Dictionary<Biotope, float> formerAreaOfBiotopes = new Dictionary<Biotope, float>();
            Dictionary<Biotope, List<BiomePiece>> piecesSortedToBiotopes = new Dictionary<Biotope, List<BiomePiece>>();
            foreach (var piece in biomePieces)
            {
                if (piece.biotope == null)
                {
                    Debug.LogError("Error");
                    continue;
                }
                float currentArea;
                if (!formerAreaOfBiotopes.TryGetValue(piece.biotope, out currentArea))
                {
                    currentArea = 0;
                }

                currentArea += piece.projectedArea;
                formerAreaOfBiotopes[piece.biotope] = currentArea;

                List<BiomePiece> piecesForTheBiotope = null;
                if (!piecesSortedToBiotopes.TryGetValue(piece.biotope, out piecesForTheBiotope))
                {
                    piecesForTheBiotope = new List<BiomePiece>();
                }

                piecesForTheBiotope.Add(piece);
                // Written back every time, so a newly created list gets stored.
                piecesSortedToBiotopes[piece.biotope] = piecesForTheBiotope;
            }

            foreach (var keyValuePair in formerAreaOfBiotopes)
            {
                // The area in piece is in square meters. 
                //
                // Biotope.AnimalOccurence - Density is in animals per square kilometer.
                // Therefore we calculate biotopeArea in square kilometers.
                float biotopeArea = keyValuePair.Value / 1000000.0f;
                if (keyValuePair.Key.AnimalOccurences == null)
                {
                    continue;
                }
                foreach (var occurence in keyValuePair.Key.AnimalOccurences)
                {
                    CreateAnimalOccurences(occurence, piecesSortedToBiotopes[keyValuePair.Key], biotopeArea, animalBlockDataToStore, random, heightMapGenerator, seaPart, settings);
                }
            }
        }

        void CreateAnimalOccurences(BiotopeAnimalOccurence occurence, List<BiomePiece> biotopes, float biotopeArea, Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore, FastRandom random, HeightMapGenerator heightMapGenerator, bool seaPart, YlandSettings settings)
        {
            // The expected count truncates: density 8 over 0.25 km² gives 2, and 0.9 animals give
            // none. Whole groups are subtracted until the count is used up, so the last group may
            // overshoot it.
            int currentCount = (int)(occurence.Density * biotopeArea);
            while (currentCount > 0) {
                var groupDef = occurence.GroupDefinitions[random.Range(0, occurence.GroupDefinitions.Length)];
                int size = random.Range(groupDef.minSize, groupDef.maxSize + 1);
                currentCount -= size;
                // Each group lands on one randomly chosen piece of the biotope.
                BiomePiece biomePiece = biotopes[random.Range(0, biotopes.Count)];

                if (groupDef.substitutions == null || groupDef.substitutions.Length == 0) {
                    CreateAnimalOccurencesOnBiomePiece(size, occurence.Animal, biomePiece, animalBlockDataToStore, random, heightMapGenerator, seaPart, settings);
                } else {
                    int usedTotal = 0;
                    // Each substitution takes a random share of the group, rounded and clamped to
                    // its sizeBounds. For example, size 6 at 0.5 gives 3, which bounds 1..2 clamp
                    // to 2. Zero results are skipped, and the loop stops once substitutions cover
                    // the size.
                    for (int i = 0; i < groupDef.substitutions.Length && usedTotal < size; ++i) {
                        float percentage = random.Range(groupDef.substitutions[i].percentage.x, groupDef.substitutions[i].percentage.y);
                        int usedForType = Mathf.RoundToInt(percentage * size);
                        usedForType = Mathf.Clamp(usedForType, groupDef.substitutions[i].sizeBounds.x, groupDef.substitutions[i].sizeBounds.y);
                        if (usedForType == 0) {
                            continue;
                        }

                        CreateAnimalOccurencesOnBiomePiece(usedForType, groupDef.substitutions[i].animal, biomePiece, animalBlockDataToStore, random, heightMapGenerator, seaPart, settings);

                        usedTotal += usedForType;
                    }

                    // The rest, if any, uses the occurrence's main animal. Clamping can push
                    // usedTotal past size, which leaves nothing for it.
                    size -= usedTotal;
                    if (size > 0) {
                        CreateAnimalOccurencesOnBiomePiece(size, occurence.Animal, biomePiece, animalBlockDataToStore, random, heightMapGenerator, seaPart, settings);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one AnimalBlockData per placed animal to the list for its block, creating the
        /// list when absent. A surface animal is dropped when no valid height is found.
        /// </summary>
        void CreateAnimalOccurencesOnBiomePiece(int animalCount, EntityPrototype animal, BiomePiece biomePiece, Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore, FastRandom random, HeightMapGenerator heightMapGenerator, bool seaPart, YlandSettings settings) {
            if (animal == null) {
                Debug.LogError("Animal definition is missing. There cannot be generated animals in " + biomePiece.biotope.Name);
                return;
            }

            // One-element buffers for the batch GetHeight call, returned to the Allocator at the
            // end.
            Vector3[] pos = Allocator.MallocArray<Vector3>(1);
            float[] outHeight = Allocator.MallocArray<float>(1);

            for (int i = 0; i < animalCount; ++i) {
                // For a cave biome piece the spawn point comes from the cave shape, not from the height map
                if (biomePiece is CaveBiomePiece) {
                    CaveBiomePiece caveBiomePiece = biomePiece as CaveBiomePiece;
                    pos[0] = caveBiomePiece.shape.Shape.GetRandomAnimalSpawnPoint(random);
                } else {
                    int attemptCounter = 0;
                    do {
                        // Random offset of radius 5 to 12.5 around the piece center. Center.y
                        // serves as world z, and y is replaced by the sampled height.
                        pos[0] = random.OnUnitSphere() * random.Range(5, 12.5f);
                        pos[0].x += biomePiece.Center.x;
                        pos[0].z += biomePiece.Center.y;

                        heightMapGenerator.GetHeight(pos, outHeight, 0, 1);
                        pos[0].y = outHeight[0];

                        // A success breaks before the counter increments, so attemptCounter stays
                        // below 10 and only ten failures reach the skip below.
                        if ((pos[0].y >= 1.0f && !seaPart) || (pos[0].y <= -1.0f && seaPart)) {
                            break;
                        }
                    } while (++attemptCounter < 10);

                    // Invalid height position -> skip this animal
                    if (attemptCounter >= 10) {
                        continue;
                    }

                    // Temporary alignment because of YlandSettings not giving interface about Height alignment
                    pos[0].y += settings.mSeaWaterLevel + 1.0f;

                }

                // So we can store animals to proper blocks
                VectorI3 blockIndex = settings.GetBlockFromWorldPosition(pos[0]);

                // The block index was taken from the position before y is scaled by 0.75.
                AnimalBlockData animalBlockData = new AnimalBlockData();
                animalBlockData.id = animal.ID;
                animalBlockData.position = pos[0];
                animalBlockData.position.y *= 0.75f;  // This is proper formula for animal position which also works on cave biomes.
                // Random yaw about the up axis only.
                animalBlockData.eulerRotation = Quaternion.AngleAxis(random.Range(0.0f, 360.0f), Vector3.up).eulerAngles;
                List<AnimalBlockData> blockData;
                if (!animalBlockDataToStore.TryGetValue(blockIndex, out blockData)) {
                    blockData = new List<AnimalBlockData>();
                    animalBlockDataToStore[blockIndex] = blockData;
                }

                blockData.Add(animalBlockData);
            }

            Allocator.FreeArray<Vector3>(pos);
            Allocator.FreeArray<float>(outHeight);
        }
    }
}
