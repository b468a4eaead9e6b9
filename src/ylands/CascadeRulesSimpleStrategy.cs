/*
 * Splits a set of pieces among weighted biomes or biotopes and assigns them in contiguous patches,
 * using flood fill over neighbour links. Each method first turns percentages into piece counts,
 * then cuts large counts into random-size chunks and shuffles the chunks with the shared random
 * source. It then grows one patch per chunk, starting from a piece still in the candidate set. The
 * last chunk in shuffled order keeps starting patches until the candidate set is empty.
 * AssignBiomes also records each piece it assigns in piecesSortedToBiomes, for the later biotope
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ylands
{
    public class CascadeRulesSimpleStrategy : ICascadeRulesStrategy
    {
        public void AssignBiomes(List<BiomePiece> piecesToAssign, BiomePercentagePair[] biomePercentagePair, Dictionary<Biome, List<BiomePiece>> piecesSortedToBiomes, FastRandom random)
        {
            if (piecesToAssign.Count == 0)
            {
                return;
            }

            List<Tuple<Biome, int>> biomeCountCascades = new List<Tuple<Biome, int>>();
            int assignedSum = 0;

            //First break the biomes into cascades
            for (int i = 0; i < biomePercentagePair.Length; ++i)
            {
                // Counts round up, except the last entry, which takes the remainder plus one.
                // Example: 10 pieces at 0.33, 0.33, 0.34 give 4, 4, then 10 - 8 + 1 = 3.
                int count =
                    (int)Math.Ceiling(piecesToAssign.Count * biomePercentagePair[i].Percentage);
                if (i == biomePercentagePair.Length - 1)
                    count = piecesToAssign.Count - assignedSum + 1;
                assignedSum += count;

                // Only counts of 16 or more (count / 8 >= 2) are cut up. Each chunk gets a random
                // size between the connectivity minimum and maximum, until what is left is no more
                // than the maximum; that remainder becomes the final chunk.
                int smallestCluster = count / 8;
                if (smallestCluster >= 2)
                {

                    while (count > BiomePercentagePair.GetConectivityMax(biomePercentagePair[i].Conectivity))
                    {
                        int maxValue =
                            random.Range(
                                BiomePercentagePair.GetConectivityMin(biomePercentagePair[i].Conectivity),
                                BiomePercentagePair.GetConectivityMax(biomePercentagePair[i].Conectivity));
                        biomeCountCascades.Add(new Tuple<Biome, int>(biomePercentagePair[i].Biome, maxValue));
                        count -= maxValue;
                    }
                }

                biomeCountCascades.Add(new Tuple<Biome, int>(biomePercentagePair[i].Biome, count));
            }
            // Shuffling mixes chunks of different biomes, so patches are not grown in percentage
            // order.
            biomeCountCascades.Shuffle(random);

            //Create a set of land piece we will be picking from
            HashSet<BiomePiece> pieceCandidates = new HashSet<BiomePiece>();
            foreach (var piece in piecesToAssign)
            {
                pieceCandidates.Add(piece);
            }

            // Flood fill stays on the yland of the first piece.
            int ylandID = piecesToAssign[0].ylandID;

            //Now we have to iterate for every biome
            Queue<BiomePiece> biomeQueue = new Queue<BiomePiece>();
            for (int i = 0; i < biomeCountCascades.Count; ++i)
            {
                // currentCount is this chunk's size. The last chunk ignores it and keeps seeding
                // patches while candidates remain, so every candidate ends up with a biome.
                int currentCount = biomeCountCascades[i].second;
                List<BiomePiece> biomePieces = null;
                // Creates the output list for a biome seen for the first time, so later rules
                // append to the same list.
                if (!piecesSortedToBiomes.TryGetValue(biomeCountCascades[i].first, out biomePieces))
                {
                    biomePieces = new List<BiomePiece>();
                    piecesSortedToBiomes[biomeCountCascades[i].first] = biomePieces;
                }

                //We iterate until we've got to the last biome or until we have no other selected pieces left
                while ((currentCount > 0 || i == biomeCountCascades.Count - 1) && pieceCandidates.Count > 0)
                {
                    //Select the first one (it is the easist ) - after the first selection we will begin floodfill
                    BiomePiece addedPiece = pieceCandidates.First();
                    // The seed is whatever piece the candidate set yields first, so consecutive
                    // patches of one chunk need not touch.
                    biomeQueue.Enqueue(addedPiece);
                    addedPiece.biome = biomeCountCascades[i].first;
                    biomePieces.Add(addedPiece);
                    currentCount--;

                    //-- Commence floodfill to create a consecutive set of pieces for the biome
                    while (biomeQueue.Count > 0)
                    {
                        // The queue is drained even after the count runs out, so every enqueued
                        // piece leaves the candidate set; only the expansion stops.
                        addedPiece = biomeQueue.Dequeue();
                        pieceCandidates.Remove(addedPiece);
                        if (currentCount > 0)
                        {
                            foreach (BiomePiece neighbour in addedPiece.neightbours)
                            {
                                // A neighbour qualifies when it has no biome yet and shares the
                                // yland. It is counted when enqueued, so a chunk of 5 takes the
                                // seed plus 4 neighbours.
                                if (neighbour.biome == null && currentCount > 0 && ylandID == neighbour.ylandID)
                                {
                                    neighbour.biome = biomeCountCascades[i].first;
                                    biomePieces.Add(neighbour);
                                    biomeQueue.Enqueue(neighbour);
                                    currentCount--;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same chunking and flood fill as AssignBiomes, but for biotopes within one
        /// biome, and without collecting output lists.
        /// </summary>
        public void AssignBiotopes(List<BiomePiece> piecesToAssign, BiotopePercentagePair[] biotopePercentagePair, FastRandom random)
        {
            if (piecesToAssign.Count == 0)
            {
                return;
            }

            List<Tuple<Biotope, int>> biomeCountCascades = new List<Tuple<Biotope, int>>();
            int assignedSum = 0;

            //First break the biomes into cascades
            for (int i = 0; i < biotopePercentagePair.Length; ++i)
            {
                int count =
                    (int)Math.Ceiling(piecesToAssign.Count * biotopePercentagePair[i].Percentage);
                if (i == biotopePercentagePair.Length - 1)
                    count = piecesToAssign.Count - assignedSum + 1;
                assignedSum += count;

                // Biotopes split sooner: any count of 6 or more (count / 3 >= 2) is cut into
                // chunks.
                int smallestCluster = count / 3;
                if (smallestCluster >= 2)
                {
                    while(count > BiotopePercentagePair.GetConectivityMax(biotopePercentagePair[i].Conectivity))
                    {
                        int maxValue = random.Range(BiotopePercentagePair.GetConectivityMin(biotopePercentagePair[i].Conectivity),
                                                    BiotopePercentagePair.GetConectivityMax(biotopePercentagePair[i].Conectivity));
                        biomeCountCascades.Add(new Tuple<Biotope, int>(biotopePercentagePair[i].Biotope, maxValue));
                        count -= maxValue;
                    }
                }

                biomeCountCascades.Add(new Tuple<Biotope, int>(biotopePercentagePair[i].Biotope, count));
            }

            biomeCountCascades.Shuffle(random);

            //Create a set of land piece we will be picking from
            HashSet<BiomePiece> pieceCandidates = new HashSet<BiomePiece>();
            foreach (var piece in piecesToAssign)
            {
                pieceCandidates.Add(piece);
            }

            // Flood fill stays within pieces of the first piece's biome, which must already be
            // set.
            AssetID biomeId = piecesToAssign[0].biome.ID;

            //Now we have to iterate for every biome
            Queue<BiomePiece> biomeQueue = new Queue<BiomePiece>();
            for (int i = 0; i < biomeCountCascades.Count; ++i)
            {
                int currentCount = biomeCountCascades[i].second;

                //We iterate until we've got to the last biome or until we have no other selected pieces left
                while ((currentCount > 0 || i == biomeCountCascades.Count - 1) && pieceCandidates.Count > 0)
                {
                    //Select the first one (it is the easist ) - after the first selection we will begin floodfill
                    BiomePiece addedPiece = pieceCandidates.First();
                    biomeQueue.Enqueue(addedPiece);
                    addedPiece.biotope = biomeCountCascades[i].first;
                    addedPiece.biotopID = (int)addedPiece.biotope.ID;
                    currentCount--;

                    //-- Commence floodfill to create a consecutive set of pieces for the biome
                    while (biomeQueue.Count > 0)
                    {
                        addedPiece = biomeQueue.Dequeue();
                        pieceCandidates.Remove(addedPiece);
                        if (currentCount > 0)
                        {
                            foreach (BiomePiece neighbour in addedPiece.neightbours)
                            {
                                // A neighbour qualifies when it has a biome with the same ID as
                                // the first piece and no biotope yet.
                                if (neighbour.biome != null && neighbour.biotope == null && currentCount > 0 &&
                                    biomeId == neighbour.biome.ID)
                                {
                                    neighbour.biotope = biomeCountCascades[i].first;
                                    neighbour.biotopID = (int) neighbour.biotope.ID;
                                    biomeQueue.Enqueue(neighbour);
                                    currentCount--;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
