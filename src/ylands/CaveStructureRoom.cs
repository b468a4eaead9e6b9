/*
 * Places a room: a CaveRoom is built from the main and part shapes using the generation noise,
 * wrapped as a blueprint shape, and kept only if it lies below the terrain and the part is
 * available. Kept rooms are recorded, and their exit joints each receive a rule from nextRule,
 * with joints that get none dropped.
 */
using ylands.persistence;
using UnityEngine;
using System.Collections.Generic;

namespace ylands {
	public sealed class CaveStructureRoom : CaveStructurePart {
		[ReferenceEditor]
		[SerializeAsReference]
		public CaveStructureShape MainShape;

		public VectorI2 PartCountRange = new VectorI2(2, 5);

		[SerializeAsReference(Target = RAT.Elements)]
		[ReferenceEditor(Target = RAT.Elements)]
		public CaveStructureShape[] PartShape;

		public CaveExitPercentagePair[] ExitCount;

		#region Code
		internal override List<CaveJoint> GenerateShapesAndExitJoints(CaveJoint joint, CaveStructurePassageRule nextRule, FastRandom rnd, CaveGenerationData caveGenerationData) {
			var newShape = new CaveRoom();
			newShape.GenerateParts(joint, this, rnd, caveGenerationData.NoiseBuilder);
			var isStartCave = joint.StartShape == null;
			var resultShape = new CaveBlueprintShape(newShape, joint, isStartCave ? 0 : (joint.StartShape.GraphDistance + 1), nextRule);
			joint.EndShape = resultShape;
			// Unlike a passage, a room is rejected above terrain even when it starts the cave.
			if(resultShape.IsAboveTerrain(caveGenerationData.HeightMapGenerator) || !caveGenerationData.IsStructurePartAvailable(this, joint)) {
				return (new List<CaveJoint>());
			}

			caveGenerationData.CaveStructure.Add(resultShape);
			caveGenerationData.AddStructurePartUse(this, joint);
			caveGenerationData.AddRuleUse(nextRule);
			var outJointRule = nextRule.GetRandomPart(joint, rnd, caveGenerationData);
			// The room's danger is set before GenerateJoints, so the exits can build on it with
			// the end bonus.
			resultShape.DangerFactor = joint.DangerFactor + AddDangerFactorAtStart;
			var outJoints = resultShape.GenerateJoints(outJointRule, this, rnd);
			for(int i = 0; i < outJoints.Count; i++) {
				// Removing an index and stepping i back keeps the loop on the joint that moved
				// into it.
				outJoints[i].Rule = nextRule.GetRandomJointRule(outJoints[i], rnd, caveGenerationData);
				if(outJoints[i].Rule == null) {
					outJoints.RemoveAt(i);
					i--;
				} else {
					outJoints[i].DangerFactor = resultShape.DangerFactor + AddDangerFactorAtEnd;
				}
			}

			return outJoints;
		}
		#endregion

		/// <summary>
		/// A percentage paired with an exit count, stored in the ExitCount table.
		/// </summary>
		public struct CaveExitPercentagePair {
			public float Percentage;
			public int ExitCount;
		}
	}
}
