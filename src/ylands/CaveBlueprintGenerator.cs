/*
 * Grows cave and vein geometry from joints, then gives the new cave pieces biotopes and animals
 * and registers their shapes in CaveData. GenerateCaves picks, for each land area, up to five
 * steep pieces that face rising ground. It grows a cave from each through the static
 * GenerateShapes, then runs GenerateBiotopes and LimitBiotopes on only the shapes added since the
 * previous cave. _caveStructure is one list that every cave and vein appends to, and a start index
 * marks each cave's slice of it. OverrideEntranceSurroundings needs the pieces GenerateCaves
 * returns, because it reads the caveDefinition set there, and GenerateVeins draws from the same
 * _rnd, so the order of these calls changes the output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public class CaveBlueprintGenerator
    {
		/// <summary>
		/// Asset ID of the one synthetic biome that GenerateBiotopes builds for every cave.
		/// </summary>
		private const int ArtificialCaveBiomeId = 16128;
		/// <summary>
		/// Converts height-map and piece coordinates to world space by multiplying, for both
		/// horizontal position and height; a piece center x of 100 becomes world x 75, and
		/// AddBiotope divides by it to go back.
		/// </summary>
		private const float LandScaleXZ = 0.75f;
		/// <summary>
		/// Distance a cave vein's start is pushed along its random direction, away from the piece's
		/// stored position.
		/// </summary>
		private const float CaveVeinStartOffset = 0.5f;

		CaveData _caveData;
		/// <summary>
		/// Append-only list shared with every CaveGenerationData built here; each cave and vein is
		/// known only by the index range it added.
		/// </summary>
		List<CaveBlueprintShape> _caveStructure;

		YlandSettings _settings;
		YlandNoiseBuildContext _noiseBuilder;
		/// <summary>
		/// Seeded from the settings, so a seed reproduces the same caves only if every draw happens
		/// in the same order.
		/// </summary>
		FastRandom _rnd;

		public CaveBlueprintGenerator(YlandSettings settings)
		{
			_settings = settings;
			_caveData = new CaveData(settings);
			_noiseBuilder = new YlandNoiseBuildContext(settings);
			_caveStructure = new List<CaveBlueprintShape>();
			_rnd = new FastRandom(settings.GetIntSeed());
		}

		public CaveData CaveData {
			get { return _caveData; }
		}

		/// <summary>
		/// Returns the cave biome pieces of all land areas. Each area in sortedPiecesLand gets up
		/// to five caves, and biomeGenerator gets a progress value after each area.
		/// </summary>
		public List<BiomePiece> GenerateCaves(
			Tuple<List<BiomePiece>, BiomeArea>[] sortedPiecesLand,
			HeightMapGenerator heightMapGenerator,
			Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore,
			BiomeGenerator biomeGenerator)
		{
			var result = new List<BiomePiece>();

			biomeGenerator.CavesProgress(0.0f);

			// Index of the first shape in _caveStructure that has not yet been given biotopes; it
			// moves to the list's end after each cave.
			int fromIndexDistanceCaling = 0;

			for (int i = 0; i < sortedPiecesLand.Length; i++) {
				var pieces = sortedPiecesLand[i].first;
				int structureCount = 0;
				int caveBiomeCount = 0;
				int caveCount = 0;
				int dangerousCaveCount = 0;
				// Up to five cave attempts per land area; a successful attempt removes its chosen
				// piece, so the next pass picks another one.
				for (int j = 0; j < 5; j++) {
					int bestIndex = -1;
					float bestSeapeness = -1.0f;
					for (int k = 0; k < pieces.Count; k++) {
						// Takes the steepest piece, but only if the ground 20 and 40 map units
						// along its flattened normal is no lower than the center; center 30 with
						// heights 35 and 28 is rejected because 30 > 28.
						if (pieces[k].steepness > bestSeapeness) {
							var center = pieces[k].Center;
							float centerHeightFiltered = heightMapGenerator.GetRealHeight(center.x, center.y) * LandScaleXZ;
							Vector3 normal = pieces[k].normal;
							// Dropping y and normalizing gives a horizontal unit direction; Unity
							// turns a near-zero vector into zero, so a flat-up normal samples the
							// center itself and passes.
							normal.y = 0f;
							normal.Normalize();
							float groundBehindPieceHeightFiltered = heightMapGenerator.GetRealHeight(center.x + normal.x * 20, center.y + normal.z * 20) * LandScaleXZ;
							float groundBehindBehindPieceHeightFiltered = heightMapGenerator.GetRealHeight(center.x + normal.x * 40, center.y + normal.z * 40) * LandScaleXZ;
							if (centerHeightFiltered > groundBehindPieceHeightFiltered || centerHeightFiltered > groundBehindBehindPieceHeightFiltered) {
								continue;
							}
							bestSeapeness = pieces[k].steepness;
							bestIndex = k;
						}
					}
					if (bestIndex < 0) {
						continue;
					}
					var area = g.DB.GetBiomeArea(pieces[bestIndex].biomeAreaID);
					CaveDefinition currentCave = null;
					if (area.Caves == null || area.Caves.Length == 0) {
						continue;
					}
					// The cave definition is drawn uniformly from the area's caves, and the
					// structure is drawn by weighted roulette over the definition's structures.
					currentCave = area.Caves[_rnd.Range(0, area.Caves.Length)];
					var caveStructure = _rnd.RouletteWheelSelection(currentCave.Structures) as CaveStructure;

					var position = pieces[bestIndex].Center;
					var caveStartPosition = 
						new Vector3(position.x * LandScaleXZ, heightMapGenerator.GetRealHeight(position.x, position.y) * LandScaleXZ,
						position.y * LandScaleXZ);
					var orientation = pieces[bestIndex].normal;
					// Dividing y by 3 before normalizing flattens the entry direction: a normal of
					// (0.6, 0.8, 0) becomes (0.6, 0.267, 0), which is about (0.914, 0.406, 0)
					// after normalizing.
					orientation.y = orientation.y / 3;
					orientation.Normalize();
					var startJoint = new CaveJoint(caveStartPosition, orientation, null, null);

					// A fresh CaveGenerationData per cave resets part, rule and block counters,
					// while shapes still go to the shared _caveStructure.
					var caveGenerationData = new CaveGenerationData(heightMapGenerator, _caveStructure, _noiseBuilder, caveStructure.JointDataStructureType, _rnd);
					var startRuleRandomPart = caveStructure.StartRule.GetRandomJointRule(startJoint, _rnd, caveGenerationData);
					if (startRuleRandomPart == null) {
						UnityEngine.Debug.LogError("THERE SHOULD NOT BE EMPTY CAVE");
						continue;
					}
					startJoint.Rule = startRuleRandomPart;
					// Appends this cave's shapes to _caveStructure; the returned unfinished joints
					// are not used here.
					GenerateShapes(startJoint, caveGenerationData, _rnd);

					// Only shapes from fromIndexDistanceCaling onward, which are this cave's new
					// shapes, become biome pieces here.
					var caveBiomePieces = GenerateBiotopes(_rnd, currentCave, heightMapGenerator,
						animalBlockDataToStore, fromIndexDistanceCaling, _settings.GetIntSeed());
					LimitBiotopes(caveBiomePieces, currentCave);
					// Advanced only after biotopes are generated and limited, so the next cave
					// starts its slice after this one.
					fromIndexDistanceCaling = _caveStructure.Count;

					// When the roll exceeds the definition's probability, every entrance piece
					// (distance 0) is dropped; with 0.8 and a roll of 0.9 they are removed and
					// never reach CaveData.
					bool addExtraBiomeOnEntrance = _rnd.randomFloatAbs() > currentCave.AtLeastOneEntranceOnSurfaceProbability;
					// Counters accumulate over all caves of this land area, so the break below
					// looks at the area total.
					for (int k = 0; k < caveBiomePieces.Count; k++) {
						var biomePiece = caveBiomePieces[k] as CaveBiomePiece;
						biomePiece.caveDefinition = currentCave;
						var biomeShape = biomePiece.shape.Shape;

						// Removing in place and stepping k back keeps the following piece from
						// being skipped.
						if (addExtraBiomeOnEntrance && biomePiece.distanceToCaveEntrance == 0) {
							caveBiomePieces.RemoveAt(k);
							k--;
							continue;
						}

						if (biomeShape is CaveRoom) {
							caveBiomeCount++;
						} else {
							caveCount++;
						}
						// Pieces with danger of 1.5 or more are the ones counted as dangerous.
						if (biomePiece.danger >= 1.5f) {
							dangerousCaveCount++;
						} else {
							structureCount++;
						}

						// Registers the shape with CaveData, tagged with the piece's ylandID.
						_caveData.AddShape(biomeShape, _noiseBuilder, (uint)biomePiece.ylandID);
					}
					result.AddRange(caveBiomePieces);
					// Removing the used piece keeps the next attempt from choosing the same spot.
					pieces.RemoveAt(bestIndex);
					// Ends this land area once its running count reaches eight dangerous pieces.
					if (dangerousCaveCount > 7) {
						break;
					}
				}
				// Fraction of land areas done; with 3 areas it reports 1/3, 2/3 and then 1.
				float newProgress = (i + 1.0f) / sortedPiecesLand.Length;
				biomeGenerator.CavesProgress(newProgress);
			}
			return result;
		}

		/// <summary>
		/// For each limit, gathers the pieces holding the limited biotope and draws a cap in the
		/// range x to y+1. It then moves random excess pieces to the overriding biotope; 5 pieces
		/// with a cap of 2 means 3 are overridden. Later limits see pieces that earlier limits
		/// already changed.
		/// </summary>
		private void LimitBiotopes(List<BiomePiece> biomePieces, CaveDefinition caveDefinition)
		{
			if (caveDefinition.BiotopeLimits == null || caveDefinition.BiotopeLimits.Length == 0) {
				return;
			}
			List<BiomePiece> filteredPieces = new List<BiomePiece>();
			for (int i = 0; i < caveDefinition.BiotopeLimits.Length; i++) {
				var limit = caveDefinition.BiotopeLimits[i];
				filteredPieces.Clear();
				for (int j = 0; j < biomePieces.Count; j++) {
					if (biomePieces[j].biotope.ID == limit.BiotopeToLimit.ID) {
						filteredPieces.Add(biomePieces[j]);
					}
				}

				int newMax = _rnd.Range(limit.MaxBiotopesPerYland.x, limit.MaxBiotopesPerYland.y + 1);
				// The Count > 0 test ends the loop even when the drawn cap is negative.
				while (filteredPieces.Count > newMax && filteredPieces.Count > 0) {
					int randomIndex = _rnd.Range(0, filteredPieces.Count);
					filteredPieces[randomIndex].biotope = limit.OverridingBiotope;
					filteredPieces[randomIndex].biotopID = (int)limit.OverridingBiotope.ID;
					var cavePiece = filteredPieces[randomIndex] as CaveBiomePiece;
					// The shape's BiotopeId is changed too, so the geometry matches the piece;
					// this cast expects a CaveBiomePiece.
					cavePiece.shape.Shape.BiotopeId = limit.OverridingBiotope.ID;
					filteredPieces.RemoveAt(randomIndex);
				}
			}
		}

		/// <summary>
		/// Works on entrance pieces (distance 0) that are passages. The first loop recolors the
		/// nearest existing land piece, and the second appends new land pieces. Because the
		/// override loop runs first, its nearest search sees only the land pieces present on entry,
		/// not the ones the second loop adds.
		/// </summary>
		public void OverrideEntranceSurroundings(List<BiomePiece> biomePiecesLand, List<BiomePiece> biomePiecesCave)
		{
			List<CaveBiomePiece> cavePieces = new List<CaveBiomePiece>();
			for (int i = 0; i < biomePiecesCave.Count; i++) {
				var caveBiomePiece = biomePiecesCave[i] as CaveBiomePiece;
				if (caveBiomePiece.distanceToCaveEntrance == 0) {
					cavePieces.Add(caveBiomePiece);
				}
			}

			foreach (var biomePiece in cavePieces) {
				var caveDefinition = biomePiece.caveDefinition;
				var caveShape = biomePiece.shape.Shape;
				if (!(caveShape is ICavePassage)) {
					continue;
				}
				var passageCaveShape = caveShape as ICavePassage;
				// A null StartShape marks the cave's first shape, whose StartPoint is where the
				// cave meets the surface.
				if (biomePiece.shape.Parent.StartShape == null) {
					OverrideBiotope(passageCaveShape.StartPoint, biomePiecesLand, caveDefinition.EntranceBiggerSurroundingBiotope);
					continue;
				}
				// A passage with no neighbours is a dead end at the surface, so its EndPoint is
				// used.
				if (biomePiece.shape.Neighbours == null || biomePiece.shape.Neighbours.Count == 0) {
					OverrideBiotope(passageCaveShape.EndPoint, biomePiecesLand, caveDefinition.EntranceBiggerSurroundingBiotope);
				}
			}

			foreach (var biomePiece in cavePieces) {
				var caveDefinition = biomePiece.caveDefinition;
				var caveShape = biomePiece.shape.Shape;
				if (!(caveShape is ICavePassage)) {
					continue;
				}
				var passageCaveShape = caveShape as ICavePassage;
				if (biomePiece.shape.Parent.StartShape == null) {
					AddBiotope(passageCaveShape.StartPoint, biomePiecesLand, caveDefinition.EntranceSurroundingBiotope);
					continue;
				}
				if (biomePiece.shape.Neighbours == null || biomePiece.shape.Neighbours.Count == 0) {
					AddBiotope(passageCaveShape.EndPoint, biomePiecesLand, caveDefinition.EntranceSurroundingBiotope);
					continue;
				}
				// Entrances found only by being partly above terrain get the bigger biotope at
				// both ends and at the midpoint.
				AddBiotope(passageCaveShape.StartPoint, biomePiecesLand, caveDefinition.EntranceBiggerSurroundingBiotope);
				AddBiotope(passageCaveShape.EndPoint, biomePiecesLand, caveDefinition.EntranceBiggerSurroundingBiotope);
				AddBiotope((passageCaveShape.StartPoint + passageCaveShape.EndPoint) * 0.5f, biomePiecesLand, caveDefinition.EntranceBiggerSurroundingBiotope);
			}
		}

		/// <summary>
		/// Appends a land piece that carries only a biotope and a center, converted back to map
		/// coordinates; a null biotope adds nothing.
		/// </summary>
		private void AddBiotope(Vector3 position, List<BiomePiece> biomePiecesLand, Biotope newBiotope)
		{
			if (newBiotope == null) {
				return;
			}
			var piece = new BiomePiece();
			var center = new Vector2(position.x / LandScaleXZ, position.z / LandScaleXZ);
			piece.biotope = newBiotope;
			piece.biotopID = (int)newBiotope.ID;
			piece.Center = center;
			biomePiecesLand.Add(piece);
		}

		/// <summary>
		/// Recolors the land piece nearest by squared distance, and the first one wins a tie. With
		/// an empty list the change lands on a detached new piece and is lost.
		/// </summary>
		private void OverrideBiotope(Vector3 position, List<BiomePiece> biomePiecesLand, Biotope newBiotope)
		{
			if (newBiotope == null) {
				return;
			}
			float minSqrDistance = Single.MaxValue;
			var piece = new BiomePiece();
			var center = new Vector2(position.x / LandScaleXZ, position.z / LandScaleXZ);
			for (int i = 0; i < biomePiecesLand.Count; i++) {
				float sqrDistance = Vector2.SqrMagnitude(center - biomePiecesLand[i].Center);
				if (minSqrDistance > sqrDistance) {
					minSqrDistance = sqrDistance;
					piece = biomePiecesLand[i];
				}
			}
			piece.biotope = newBiotope;
			piece.biotopID = (int)newBiotope.ID;
		}

		/// <summary>
		/// Turns the shapes from lastStructurePiece onward into biome pieces and computes their
		/// graph distances. It assigns biotopes through a one-biome cascade, copies the IDs back
		/// onto the shapes and creates animals.
		/// </summary>
		private List<BiomePiece> GenerateBiotopes(FastRandom rnd, CaveDefinition caveDefinition, HeightMapGenerator heightMapGenerator,
			Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore, int lastStructurePiece, int seed)
		{
			var result = new List<BiomePiece>();
			for (int i = lastStructurePiece; i < _caveStructure.Count; i++) {
				_caveStructure[i].InitBiotopeInfo();
				result.Add(_caveStructure[i].BiotopePiece);
			}

			FindCaveEntrancesAndCountDistances(result, heightMapGenerator);
			if (caveDefinition.DoNotChangeVoxelTypeNearCaveEntrance) {
				for (int i = lastStructurePiece; i < _caveStructure.Count; i++) {
					// Marks entrance pieces that are not rooms; rooms have room distance 0, while
					// unreachable pieces have int.MaxValue and still pass.
					if (_caveStructure[i].BiotopePiece.distanceToCaveEntrance == 0 && _caveStructure[i].BiotopePiece.distanceToCaveRoom > 0) {
						_caveStructure[i].Shape.DoNotChangeWallVoxelType = true;
					}
				}
			}

			IAssignBiomes assignObj = new CascadeRulesStrategy();

			// One rule with no conditions and a 100% share, so every piece gets the synthetic
			// biome, whose biotopes come from the cave's BiotopeRules.
			BiomeRule[] rules = new BiomeRule[]
			{
				new BiomeRule
				{
					Conditions = new BiomeCondition[0],
					Biomes = new BiomePercentagePair[]
					{
						new BiomePercentagePair
						{
							Percentage = 1.0f,
							Conectivity = BiomePercentagePair.EConectivity.BigPieces,
							Biome = new Biome { ID = new AssetID(ArtificialCaveBiomeId), DefaultBiotop = caveDefinition.DefaultBiotope }
						}
					}
				}
			};
			Dictionary<Biome, BiotopeArea> biotopeAreaByBiome = new Dictionary<Biome, BiotopeArea>();
			biotopeAreaByBiome[rules[0].Biomes[0].Biome] = caveDefinition.BiotopeRules;
			assignObj.AssignBiomes(result, rules, biotopeAreaByBiome, seed);
			// Must run after AssignBiomes so each shape takes the biotope chosen for its piece.
			for (int i = lastStructurePiece; i < _caveStructure.Count; i++) {
				_caveStructure[i].Shape.BiotopeId = new AssetID(_caveStructure[i].BiotopePiece.biotopID);
			}

			assignObj.CreateAnimals(result, heightMapGenerator, animalBlockDataToStore, seed, false, _settings);

			return result;
		}

		/// <summary>
		/// Runs multi-source breadth-first searches over neightbours to find distances to an
		/// entrance, a dead end and a room, using -1 as unvisited. For a chain of entrance A, then
		/// B, then dead end C, the entrance distances are 0, 1, 2 and the end distances are 2, 1,
		/// 0. It scans the whole shared list, so earlier caves are recomputed too.
		/// </summary>
		private void FindCaveEntrancesAndCountDistances(List<BiomePiece> biomePieces, HeightMapGenerator heightMapGenerator)
		{
			Queue<CaveBiomePiece> queueEntrance = new Queue<CaveBiomePiece>();
			Queue<CaveBiomePiece> queueEnd = new Queue<CaveBiomePiece>();
			Queue<CaveBiomePiece> queueRoom = new Queue<CaveBiomePiece>();

			for (int i = 0; i < _caveStructure.Count; i++) {
				_caveStructure[i].BiotopePiece.distanceToCaveEnd = -1;
				_caveStructure[i].BiotopePiece.distanceToCaveEntrance = -1;

				if (_caveStructure[i].Shape is CaveRoom) {
					_caveStructure[i].BiotopePiece.distanceToCaveRoom = 0;
					queueRoom.Enqueue(_caveStructure[i].BiotopePiece);
				} else {
					_caveStructure[i].BiotopePiece.distanceToCaveRoom = -1;
				}

				// Special case of entrance.
				if (_caveStructure[i].Parent.StartShape == null) {
					_caveStructure[i].BiotopePiece.distanceToCaveEntrance = 0;
				}

				// Position is partly above terrain so it is an entrance to cave.
				if (_caveStructure[i].Shape.IsPartlyAboveTerrain(heightMapGenerator)) {
					_caveStructure[i].BiotopePiece.distanceToCaveEntrance = 0;
				}

				// Special case of cave end. No neighbours and is not entrance to cave.
				if (_caveStructure[i].Neighbours.Count == 0 && _caveStructure[i].BiotopePiece.distanceToCaveEntrance != 0) {
					_caveStructure[i].BiotopePiece.distanceToCaveEnd = 0;
				}

				if (_caveStructure[i].BiotopePiece.distanceToCaveEntrance == 0) {
					queueEntrance.Enqueue(_caveStructure[i].BiotopePiece);
				}

				if (_caveStructure[i].BiotopePiece.distanceToCaveEnd == 0) {
					queueEnd.Enqueue(_caveStructure[i].BiotopePiece);
				}
			}

			while (queueEntrance.Count > 0) {
				var current = queueEntrance.Dequeue();
				for (int i = 0; i < current.neightbours.Count; i++) {
					var neighbour = current.neightbours[i] as CaveBiomePiece;
					if (neighbour.distanceToCaveEntrance == -1) {
						neighbour.distanceToCaveEntrance = current.distanceToCaveEntrance + 1;
						queueEntrance.Enqueue(neighbour);
					}
				}
			}

			while (queueEnd.Count > 0) {
				var current = queueEnd.Dequeue();
				for (int i = 0; i < current.neightbours.Count; i++) {
					var neighbour = current.neightbours[i] as CaveBiomePiece;
					if (neighbour.distanceToCaveEnd == -1) {
						neighbour.distanceToCaveEnd = current.distanceToCaveEnd + 1;
						queueEnd.Enqueue(neighbour);
					}
				}
			}

			while (queueRoom.Count > 0) {
				var current = queueRoom.Dequeue();
				for (int i = 0; i < current.neightbours.Count; i++) {
					var neighbour = current.neightbours[i] as CaveBiomePiece;
					if (neighbour.distanceToCaveRoom == -1) {
						neighbour.distanceToCaveRoom = current.distanceToCaveRoom + 1;
						queueRoom.Enqueue(neighbour);
					}
				}
			}

			// Unreached pieces mustn't keep -1 room distance
			for (int i = 0; i < _caveStructure.Count; i++) {
				if (_caveStructure[i].BiotopePiece.distanceToCaveRoom == -1) {
					_caveStructure[i].BiotopePiece.distanceToCaveRoom = int.MaxValue;
				}
			}
		}

        #region Static method
		/// <summary>
		/// Grows shapes from startJoint; each processed joint's rule makes shapes and exit joints,
		/// taken in stack or queue order. A joint beyond maxDistanceToShapeStart, or processed once
		/// more than maxShapeCount shapes were added, still builds its shape, but its exit joints
		/// are returned instead of expanded.
		/// </summary>
		public static List<CaveJoint> GenerateShapes(CaveJoint startJoint, CaveGenerationData caveGenerationData, FastRandom rnd, int maxDistanceToShapeStart = int.MaxValue, int maxShapeCount = int.MaxValue)
		{
			List<CaveJoint> unfinishedJoints = new List<CaveJoint>();
			int startCaveShapeCount = caveGenerationData.CaveStructure.Count;

			startJoint.DistanceToShapeStart = 0;
			var newJoints = GenerateShape(startJoint, rnd, caveGenerationData);
			SetJointShapeStartDistance(newJoints, startJoint);

			IJointDataStructure jointsToProcess = caveGenerationData.CreateJointDataStructure();
			EnqueueJoints(jointsToProcess, newJoints);

			while (!jointsToProcess.Empty) {
				var joint = jointsToProcess.GetAndRemoveNext();
				newJoints = GenerateShape(joint, rnd, caveGenerationData);

				// The check follows GenerateShape, so with a maximum distance of 2 a joint at
				// distance 3 is built and only its children are held back.
				if (joint.DistanceToShapeStart > maxDistanceToShapeStart 
					|| caveGenerationData.CaveStructure.Count - startCaveShapeCount > maxShapeCount) {
					unfinishedJoints.AddRange(newJoints);
					continue;
				}
				SetJointShapeStartDistance(newJoints, joint);
				EnqueueJoints(jointsToProcess, newJoints);
			}
			return unfinishedJoints;
		}

		/// <summary>
		/// Each child joint lies one step further from the start than its parent.
		/// </summary>
		static void SetJointShapeStartDistance(List<CaveJoint> joints, CaveJoint parentJoint)
		{
			for (int i = 0; i < joints.Count; i++) {
				joints[i].DistanceToShapeStart = parentJoint.DistanceToShapeStart + 1;
			}
		}

		/// <summary>
		/// A null random part ends this branch with no exit joints.
		/// </summary>
		static List<CaveJoint> GenerateShape(CaveJoint joint, FastRandom rnd, CaveGenerationData caveGenerationData)
		{
			var nextRule = joint.Rule.GetRandomPart(rnd);
			if (nextRule != null) {
				return nextRule.Part.GenerateShapesAndExitJoints(joint, nextRule.NextRule, rnd, caveGenerationData);
			} else {
				return new List<CaveJoint>();
			}
		}

		static void EnqueueJoints(IJointDataStructure jointsToProcess, List<CaveJoint> newJoints)
		{
			for (int i = 0; i < newJoints.Count; i++) {
				jointsToProcess.Add(newJoints[i]);
			}
		}
		#endregion

		/// <summary>
		/// For each yland center k and each vein of its area, picks the piece list for the vein's
		/// location and indexes it by k. It places a number of veins derived from the valid piece
		/// count. One stack-ordered CaveGenerationData serves all veins, so part limits add up
		/// across them.
		/// </summary>
		internal void GenerateVeins(Tuple<List<BiomePiece>, BiomeArea>[] sortedPiecesLand, Tuple<List<BiomePiece>, BiomeArea>[] sortedPiecesSea, Tuple<List<BiomePiece>, BiomeArea>[] sortedPiecesCaves, HeightMapGenerator heightMapGenerator)
		{
			var genData = new CaveGenerationData(heightMapGenerator, _caveStructure, _noiseBuilder, CaveJointDataStructure.Stack, _rnd);

			for (int k = 0; k < _settings.mYlandCenters.Length; k++) {
				var yland = _settings.mYlandCenters[k];
				var area = g.DB.GetBiomeArea(yland.Biome);
				for (int l = 0; l < area.Veins.Length; l++) {
					var veinOccurrence = area.Veins[l];

					Tuple<List<BiomePiece>, BiomeArea>[] sortedPieces = null;
					switch (veinOccurrence.Vein.Location) {
					case BiomePieceLocation.Land:
						sortedPieces = sortedPiecesLand;
						break;
					case BiomePieceLocation.Sea:
						sortedPieces = sortedPiecesSea;
						break;
					case BiomePieceLocation.Cave:
						sortedPieces = sortedPiecesCaves;
						break;
					}

					// Density is a percentage of valid pieces: density 10 with 45 valid pieces
					// gives 4.5, which truncates to 4, before clamping to the min and max.
					int veinCount = (int)(veinOccurrence.VeinsDensity / 100f * CountValidPieces(sortedPieces[k].first, veinOccurrence.Vein.Condition));
					veinCount = UnityEngine.Mathf.Clamp(veinCount, veinOccurrence.MinVeinCount, veinOccurrence.MaxVeinCount);

					for (int i = 0; i < veinCount; i++) {
						// Pieces are drawn with replacement, so two veins can start from the same
						// piece; no valid piece ends this vein type.
						var selectedPiece = SelectRandomValidPiece(sortedPieces[k].first, veinOccurrence.Vein.Condition, _rnd);
						if (selectedPiece == null) {
							break;
						}

						Vector3 veinStartPosition = Vector3.zero;
						Vector3 veinStartOrientation = Vector3.zero;
						switch (veinOccurrence.Vein.Location) {
						case BiomePieceLocation.Sea:
						case BiomePieceLocation.Land:
							var center = selectedPiece.Center;
							veinStartPosition = new Vector3(center.x * LandScaleXZ, heightMapGenerator.GetRealHeight(center.x, center.y) * LandScaleXZ,
								center.y * LandScaleXZ);
							veinStartOrientation = selectedPiece.normal;
							break;
						case BiomePieceLocation.Cave:
							// Cave pieces use their stored average height unscaled and a random
							// direction, since they have no surface normal.
							veinStartPosition = new Vector3(selectedPiece.Center.x * LandScaleXZ, selectedPiece.heightAvg,
								selectedPiece.Center.y * LandScaleXZ);
							veinStartOrientation = _rnd.randomVector3f().normalized;
							veinStartPosition += veinStartOrientation * CaveVeinStartOffset;
							break;
						}

						var caveStructureVeinRule = veinOccurrence.Vein.VeinShape.StartRule.GetRandomJointRule(_rnd);
						// Shapes from index before onward belong to this vein; they are tagged
						// with its ID and registered under yland index k.
						int before = _caveStructure.Count;
						GenerateShapes(new CaveJoint(veinStartPosition, veinStartOrientation, null, caveStructureVeinRule), genData, _rnd);
						for (int j = before; j < _caveStructure.Count; j++) {
							_caveStructure[j].Shape.Vein = veinOccurrence.Vein.ID;
							_caveData.AddShape(_caveStructure[j].Shape, _noiseBuilder, (uint)k);
						}
					}
				}
			}
		}

		private int CountValidPieces(List<BiomePiece> biomePieces, VeinCondition veinCondition)
		{
			int count = 0;
			for (int i = 0; i < biomePieces.Count; i++) {
				if (TestBiomePiece(biomePieces[i], veinCondition)) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns a uniformly chosen piece that passes TestBiomePiece, or null when none does.
		/// </summary>
		private BiomePiece SelectRandomValidPiece(List<BiomePiece> biomePieces, VeinCondition veinCondition, FastRandom _rnd)
		{
			List<BiomePiece> allValidPieces = new List<BiomePiece>();
			for (int i = 0; i < biomePieces.Count; i++) {
				if (TestBiomePiece(biomePieces[i], veinCondition)) {
					allValidPieces.Add(biomePieces[i]);
				}
			}

			if (allValidPieces.Count == 0) {
				return null;
			}
			return allValidPieces[_rnd.Range(0, allValidPieces.Count)];
		}

		/// <summary>
		/// Passes when the piece's height range overlaps the condition's: 10..20 against [15, 30]
		/// passes and against [21, 30] fails. An empty biotope list accepts any biotope.
		/// </summary>
		private bool TestBiomePiece(BiomePiece piece, VeinCondition veinCondition)
		{
			if (piece.heightMax < veinCondition.Height.x || piece.heightMin > veinCondition.Height.y) {
				return false;
			}
			if (veinCondition.Biotopes != null && veinCondition.Biotopes.Length > 0) {
				bool found = false;
				for (int i = 0; i < veinCondition.Biotopes.Length; i++) {
					if (piece.biotope.ID == veinCondition.Biotopes[i].ID) {
						found = true;
						break;
					}
				}
				if (!found) {
					return false;
				}
			}
			return true;
		}
	}
}
