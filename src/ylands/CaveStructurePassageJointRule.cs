/*
 * Weighted rule tables that steer cave growth. A passage rule picks a rule part, either from its
 * defaults or from the first conditional block whose tests pass for the joint. The part's joint
 * rules then give each exit joint a rule, and a joint rule picks the structure part to place next
 * along with the rule that follows it. Probabilities are relative weights and are never
 * normalized.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands {
	[DataVersion(0)]
	public class CaveStructurePassageJointRulePart {
		/// <summary>
		/// Relative weight: entries weighted 1 and 3 are picked a quarter and three quarters of the
		/// time.
		/// </summary>
		public float Probability = 1;
		[ReferenceEditor]
		[SerializeAsReference]
		public CaveStructurePart Part;
		[ReferenceEditor]
		[SerializeAsReference]
		public CaveStructurePassageRule NextRule;
	}

	[DataVersion(0)]
	public class CaveStructurePassageJointRule {
		public CavePassageJoints JointType;
		public CaveStructurePassageJointRulePart[] JointRules;

		#region Code
		/// <summary>
		/// Roulette selection over Probability; with weights 1 and 3 the sum is 4, a draw of 0.5
		/// picks the first entry and a draw of 2.0 the second. An empty table gives null.
		/// </summary>
		public CaveStructurePassageJointRulePart GetRandomPart(FastRandom rnd) {
			if(JointRules.Length == 0) {
				return null;
			}

			var sum = 0.0f;
			for(int i = 0; i < JointRules.Length; i++) {
				sum += JointRules[i].Probability;
			}
			var rand = rnd.Range(0, sum);
			sum = 0;
			for(int i = 0; i < JointRules.Length; i++) {
				sum += JointRules[i].Probability;
				if(rand < sum) {
					return JointRules[i];
				}
			}
			// Reached only when no running sum exceeds the draw.
			return JointRules[JointRules.Length - 1]; //There is numerical error when working with floats ...
		}
		#endregion
	}

	[DataVersion(0)]
	public class CaveStructurePassageRulePart {
		public float Probability = 1.0f;
		public CaveStructurePassageJointRule[] JointRules;
	}

	[DataVersion(0)]
	public class CaveStructurePassageRuleWithConditionsPart {
		/// <summary>
		/// A larger value is tested earlier by GetRandomPart on the owning rule.
		/// </summary>
		public float Priority = 10;

		public string DevComment; //for better orientation in text file and also when used with reference editor
		//condition part
		public Vector2 Height = new Vector2(-99999, 99999); //y position check
		public VectorI2 DistanceFromFirstEntrance = new VectorI2(0, 99999); //number of edges to first joint
		public VectorI2 DistanceFromFirstUseOfRule = new VectorI2(0, 99999); //number of edges to first joint that had this rule
		public VectorI2 RuleUsesInAncestorsCount = new VectorI2(0, 99999); //number of uses in ancestors
		public VectorI2 RuleUsesInWholeCave = new VectorI2(0, 99999); //number of uses in whole cave

		//use part
		public CaveStructurePassageRulePart[] Rules;

		#region Code
		/// <summary>
		/// All ranges are inclusive at both ends, and the block matches only when every test
		/// passes.
		/// </summary>
		internal bool TestJoint(CaveJoint joint, CaveStructurePassageRule parentRule, CaveGenerationData generationData) {
			if(joint.StartShape == null) { //start of the cave 
				// At the cave start the joint has no ancestors, so those three counts act as zero:
				// only their lower bounds can reject, and a lower bound of 1 or more never matches
				// there.
				if(DistanceFromFirstEntrance.x > 0 || DistanceFromFirstUseOfRule.x > 0 || RuleUsesInAncestorsCount.x > 0) {
					return false;
				}
			} else { //cave has already graph distance
				if(joint.StartShape.GraphDistance < DistanceFromFirstEntrance.x || joint.StartShape.GraphDistance > DistanceFromFirstEntrance.y) {
					return false;
				}
				// Distance and use count are measured from the joint's start shape for the rule
				// that owns this block.
				var ruleDistance = joint.StartShape.GetRuleDistance(parentRule);
				if(ruleDistance < DistanceFromFirstUseOfRule.x || ruleDistance > DistanceFromFirstUseOfRule.y) {
					return false;
				}
				var ruleUses = joint.StartShape.GetRuleUses(parentRule);
				if(ruleUses < RuleUsesInAncestorsCount.x || ruleUses > RuleUsesInAncestorsCount.y) {
					return false;
				}
			}
			// The whole-cave count and the height test apply to every joint, including the cave
			// start.
			var ruleCount = generationData.GetRuleUseCount(parentRule);
			if(ruleCount < RuleUsesInWholeCave.x || ruleCount > RuleUsesInWholeCave.y) {
				return false;
			}
			// Height compares the joint position's y against the x..y bounds.
			if(joint.Position.y < Height.x || joint.Position.y > Height.y) {
				return false;
			}
			return true;
		}
		#endregion
	}

	[DataVersion(0)]
	public class CaveStructurePassageRule : DataDefinition {
		public CaveStructurePassageRulePart[] DefaultRuleParts;
		public CaveStructurePassageRuleWithConditionsPart[] RulesWithCondition;

		#region Data
		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			var refAttr = pa as SerializeAsReferenceAttribute;
			if(refAttr != null) {
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.CAVE_PASSAGE_RULE);
			}

			throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}
		public sealed override DataDefinitionType Type { get { return DataDefinitionType.CAVE_PASSAGE_RULE; } }
		#endregion

		#region Code
		/// <summary>
		/// Without conditional blocks, the defaults are drawn from; otherwise the first block that
		/// passes supplies the parts, and if none passes the defaults are used.
		/// </summary>
		public CaveStructurePassageRulePart GetRandomPart(CaveJoint joint, FastRandom rnd, CaveGenerationData generationData) {
			if(RulesWithCondition == null || RulesWithCondition.Length == 0) {
				return GetRandomPart(rnd, DefaultRuleParts);
			}
			//part with the highest priority value gets checked first
			RulesWithCondition.SortBy(x => -x.Priority);
			for(int i = 0; i < RulesWithCondition.Length; i++) {
				if(RulesWithCondition[i].TestJoint(joint, this, generationData)) {
					return GetRandomPart(rnd, RulesWithCondition[i].Rules);
				}
			}
			return GetRandomPart(rnd, DefaultRuleParts);
		}

		/// <summary>
		/// A rule part with no joint rules gives null, and the callers in this code drop exit
		/// joints whose rule is null.
		/// </summary>
		public CaveStructurePassageJointRule GetRandomJointRule(CaveJoint joint, FastRandom rnd, CaveGenerationData generationData) {
			var ruleList = GetRandomPart(joint, rnd, generationData);
			if(ruleList.JointRules.Length == 0) {
				return null;
			}
			return ruleList.JointRules[rnd.Range(0, ruleList.JointRules.Length)];
		}

		/// returns an arbitrary random joint rule
		public CaveStructurePassageJointRule GetRandomJointRule(FastRandom rnd) {
			var index = rnd.Range(0, DefaultRuleParts.Length);
			CaveStructurePassageRulePart part = null;
			for(var i = 0; i < DefaultRuleParts.Length; i++) {
				part = DefaultRuleParts[(index + i) % DefaultRuleParts.Length];
				if(part.JointRules.Length > 0) {
					break;
				}
			}
			return part.JointRules[rnd.Range(0, part.JointRules.Length)];
		}

		/// <summary>
		/// Same roulette pick as the joint rule's GetRandomPart, over rule parts instead of joint
		/// rule parts.
		/// </summary>
		private CaveStructurePassageRulePart GetRandomPart(FastRandom rnd, CaveStructurePassageRulePart[] parts) {
			var sum = 0.0f;
			for(int i = 0; i < parts.Length; i++) {
				sum += parts[i].Probability;
			}
			var rand = rnd.Range(0, sum);
			sum = 0;
			for(int i = 0; i < parts.Length; i++) {
				sum += parts[i].Probability;
				if(rand < sum) {
					return parts[i];
				}
			}
			return parts[parts.Length - 1]; //There is numerical error when working with floats ...
		}
		#endregion
	}
}
