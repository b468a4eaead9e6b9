/*
 * Expands one joint into a multi-shape section through CaveBlueprintGenerator.GenerateShapes,
 * capped by a length and a shape count drawn from configured ranges. StartRule sets the incoming
 * joint's rule, nextRule sets the rules of the exit joints returned, and both uses are recorded
 * only when the part is available.
 */
using ylands.persistence;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace ylands {
	public sealed class CaveStructureComplexShape : CaveStructurePart {
		public VectorI2 MaxLength = new VectorI2(999, 999);
		public VectorI2 MaxShapeCount = new VectorI2(99, 99);
		[ReferenceEditor]
		[SerializeAsReference]
		public CaveStructurePassageRule StartRule;

		#region Code
		internal override List<CaveJoint> GenerateShapesAndExitJoints(CaveJoint joint, CaveStructurePassageRule nextRule, FastRandom rnd, CaveGenerationData caveGenerationData) {
			// When the part may not be used here, the joint is detached from its start shape's
			// neighbours so no dead opening stays linked, and no exits are returned.
			if(!caveGenerationData.IsStructurePartAvailable(this, joint)) {
				if(joint.StartShape != null) {
					joint.StartShape.Neighbours.Remove(joint);
				}
				return new List<CaveJoint>();
			}
			var startRulePart = StartRule.GetRandomPart(joint, rnd, caveGenerationData);

			// One joint rule is picked uniformly from the weighted start part and becomes the
			// incoming joint's rule.
			var nextJointRule = startRulePart.JointRules[rnd.Range(0, startRulePart.JointRules.Length)];
			joint.Rule = nextJointRule;

			joint.DangerFactor += AddDangerFactorAtStart;

			// The +1 lets the y bound itself be drawn, since the index draws in this code pass
			// Length as an excluded upper bound; a range of (3, 5) yields 3, 4 or 5.
			var maxLength = rnd.Range(MaxLength.x, MaxLength.y + 1);
			var maxShapeCount = rnd.Range(MaxShapeCount.x, MaxShapeCount.y + 1);
			var joints = CaveBlueprintGenerator.GenerateShapes(joint, caveGenerationData, rnd, maxLength, maxShapeCount);

			// Joints whose rule comes back null are removed, and i-- keeps the loop on the element
			// that slides into the freed slot.
			for(int i = 0; i < joints.Count; i++) {
				joints[i].Rule = nextRule.GetRandomJointRule(joints[i], rnd, caveGenerationData);
				if(joints[i].Rule == null) {
					joints.RemoveAt(i);
					i--;
				} else {
					// An exit inherits the higher of its start shape's and its own danger, plus
					// the end bonus; with 2 and 3.5 and a bonus of 1 it gets 4.5.
					joints[i].DangerFactor = Mathf.Max(joints[i].StartShape.DangerFactor, joints[i].DangerFactor) + AddDangerFactorAtEnd;
				}
			}

			caveGenerationData.AddStructurePartUse(this, joint);
			caveGenerationData.AddRuleUse(nextRule);
			return joints;
		}
		#endregion
	}
}
