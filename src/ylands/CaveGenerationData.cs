/*
 * Holds the state shared while one cave or vein set grows: the output shape list, the height map,
 * the noise builder, a random base orientation and usage counters. IsStructurePartAvailable reads
 * the counters that AddStructurePartUse writes, limiting per-part use and joint crowding in
 * 100-unit blocks, so a check sees only uses recorded through that method.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class CaveGenerationData
	{
		/// <summary>
		/// The check refuses only when the count exceeds this value, so a block accepts joints
		/// until 51 have been recorded.
		/// </summary>
		private const int MaxJointCountPerBlock = 50; 
		private readonly Vector3 CaveBlockSizes = new Vector3(100f, 100f, 100f);


		float	baseCaveOrientation;
		Dictionary<VectorI3, int> _jointCountPerCaveBlock;
		Dictionary<AssetID, int> _partUse;
		Dictionary<AssetID, int> _ruleUse;


		private HeightMapGenerator _heightMapGenerator;
		private List<CaveBlueprintShape> _caveStructure;
		private YlandNoiseBuildContext _noiseBuilder;
		private CaveJointDataStructure _jointDataStructureType;

		public CaveGenerationData(HeightMapGenerator heightMapGenerator, List<CaveBlueprintShape> caveStructure, YlandNoiseBuildContext noiseBuilder, CaveJointDataStructure jointDataStructurePart, FastRandom rnd)
		{
			_partUse = new Dictionary<AssetID, int>();
			_ruleUse = new Dictionary<AssetID, int>();
			_jointCountPerCaveBlock = new Dictionary<VectorI3, int>();
			_heightMapGenerator = heightMapGenerator;
			_caveStructure = caveStructure;
			_noiseBuilder = noiseBuilder;
			_jointDataStructureType = jointDataStructurePart;
			// Drawn once per instance, then scaled by 360.
			baseCaveOrientation = rnd.randomFloatAbs() * 360f;
		}

		public float BaseCaveOrientation {
			get {
				return baseCaveOrientation;
			}
		}

		public YlandNoiseBuildContext NoiseBuilder {
			get {
				return _noiseBuilder;
			}
		}

		public HeightMapGenerator HeightMapGenerator {
			get {
				return _heightMapGenerator;
			}
		}

		public List<CaveBlueprintShape> CaveStructure {
			get {
				return _caveStructure;
			}
		}

		/// <summary>
		/// Stack and Queue set the order GenerateShapes expands joints in; any other value throws
		/// KeyNotFoundException.
		/// </summary>
		public IJointDataStructure CreateJointDataStructure()
		{
			switch (_jointDataStructureType) {
			case CaveJointDataStructure.Stack:
				return new JointStack();
			case CaveJointDataStructure.Queue:
				return new JointQueue();
			}
			throw new KeyNotFoundException();
		}

		/// <summary>
		/// Refuses a part once its use count reaches MaxCountPerCave (after 3 uses when the limit
		/// is 3), or when the joint's block holds more than 51 recorded joints.
		/// </summary>
		public bool IsStructurePartAvailable(CaveStructurePart part, CaveJoint joint)
		{
			int count = 0;
			if (!_partUse.TryGetValue(part.ID, out count)) {
				count = 0;
			}
			if (count >= part.MaxCountPerCave) {
				return false;
			}
			count = 0;
			var position = TerrainUtil.GetBlockFromWorldPosition(joint.Position, CaveBlockSizes);
			if (!_jointCountPerCaveBlock.TryGetValue(position, out count)) {
				count = 0;
			}
			if (count > MaxJointCountPerBlock) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Logs how many blocks hold each joint count.
		/// </summary>
		public void DebugPrintJointStats()
		{
			int[] countsInBlocks = new int[1000];
			foreach (var jointCount in _jointCountPerCaveBlock.Values) {
				countsInBlocks[jointCount]++;
			}
			string log = "Joint counts:\n";
			for (int i = 0; i < countsInBlocks.Length; i++) {
				if (countsInBlocks[i] > 0) {
					log += string.Format("{0} joints in {1} blocks\n", i, countsInBlocks[i]);
				}
			}
			UnityEngine.Debug.Log(log);
		}

		public int GetRuleUseCount(CaveStructurePassageRule rule)
		{
			int count = 0;
			if (!_ruleUse.TryGetValue(rule.ID, out count)) {
				return 0;
			}
			return count;
		}

		public void AddRuleUse(CaveStructurePassageRule rule)
		{
			int count = 0;
			if (_ruleUse.TryGetValue(rule.ID, out count)) {
				_ruleUse[rule.ID] = count + 1;
			} else {
				_ruleUse[rule.ID] = 1;
			}
		}

		/// <summary>
		/// Counts one use of the part and one joint in the block that contains the joint's
		/// position.
		/// </summary>
		public void AddStructurePartUse(CaveStructurePart part, CaveJoint joint)
		{
			int count = 0;
			if (_partUse.TryGetValue(part.ID, out count)) {
				_partUse[part.ID] = count + 1;
			} else {
				_partUse[part.ID] = 1;
			}

			var position = TerrainUtil.GetBlockFromWorldPosition(joint.Position, CaveBlockSizes);
			if (_jointCountPerCaveBlock.TryGetValue(position, out count)) {
				_jointCountPerCaveBlock[position] = count + 1;
			} else {
				_jointCountPerCaveBlock[position] = 1;
			}
		}
	}
}
