/*
 * Places one straight passage: it turns and tilts the incoming joint's normal into a direction,
 * picks a length, builds the runtime shape from the Shape definition and wraps it as a blueprint
 * shape. The shape is kept only if it is underground (or starts the cave) and the part is still
 * available, after which uses are recorded and exit joints are generated with the part's end
 * danger.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands.persistence;

namespace ylands {
	/// <summary>
	/// Angles are in degrees; steepness is measured from horizontal after the direction is folded
	/// into the upper half.
	/// </summary>
	public sealed class CaveStructurePassage : CaveStructurePart {
		[ReferenceEditor]
		[SerializeAsReference]
		public CaveStructureShape Shape;

		public Vector2 SteepnessRange = new Vector2(0, 30);
		public Vector2 SteepnessVariance = new Vector2(-10, 10);
		public Vector2 TurningVariance = new Vector2(-30, 30);
		public Vector2 RadiusVariance = new Vector2(-2.0f, 2.0f);
		public Vector2 HeightRatioVariance = new Vector2(-0.5f, 0.5f);
		public Vector2 LengthVariance = new Vector2(-2.0f, 2.0f);
		public float TurningClamping = 0;
		public Vector2 TurningClampingVariance = new Vector2(-7, 7.0f);

		#region Code
		internal override List<CaveJoint> GenerateShapesAndExitJoints(CaveJoint joint, CaveStructurePassageRule nextRule, FastRandom rnd, CaveGenerationData caveGenerationData) {
			var newShape = Shape.GenerateCaveShape() as ICavePassage;

			// A random yaw from TurningVariance turns the joint normal about the world up axis to
			// give the raw heading.
			var turningRotation = Quaternion.AngleAxis(rnd.Range(TurningVariance.x, TurningVariance.y), Vector3.up);
			var endPoint = turningRotation * joint.Normal;
			endPoint.Normalize();
			// The downward sign is stored and removed so that Asin and Tan work in the upper
			// hemisphere; it is restored afterwards.
			var yIsNegative = endPoint.y < 0;
			if(yIsNegative) {
				endPoint.y = -endPoint.y;
			}

			// Asin of the folded y gives the elevation in degrees; a horizontal normal gives 0,
			// which with a +8 variance and the default 0 to 30 range ends at 8.
			var angle = Mathf.Asin(endPoint.y) * Mathf.Rad2Deg;
			angle += rnd.Range(SteepnessVariance.x, SteepnessVariance.y);
			angle = Mathf.Clamp(angle, SteepnessRange.x, SteepnessRange.y);

			// A nearly vertical normal leaves almost no horizontal part to tilt, so a random
			// vector supplies the heading instead.
			if(joint.Normal.y > 0.95f || joint.Normal.y < -0.95f) {
				endPoint = rnd.randomVector3f(); //so rotation does not break
			}
			// y becomes FlatMagnitude times tan(angle), so an angle of 30 gives y of about 0.577
			// times that magnitude before the sign is restored and the vector normalized.
			endPoint.y = (endPoint.FlatMagnitude()) * Mathf.Tan(angle * Mathf.Deg2Rad);
			if(yIsNegative) {
				endPoint.y = -endPoint.y;
			}
			endPoint.Normalize();

			// The horizontal heading is clamped around the cave's base orientation, then scaled
			// back by the pre-clamp horizontal length; y is left as computed.
			if(TurningClamping > 0) {
				var endPoint2D = new Vector2(endPoint.x, endPoint.z);
				var newEndPoint2D = VectorUtil.ClampDirectionVector(endPoint2D, caveGenerationData.BaseCaveOrientation, TurningClamping, rnd.Range(TurningClampingVariance.x, TurningClampingVariance.y));
				newEndPoint2D *= endPoint2D.magnitude;
				endPoint.x = newEndPoint2D.x;
				endPoint.z = newEndPoint2D.y;
			}

			var passageShape = Shape as CaveStructurePassageShape;
			if(passageShape == null) Debug.LogError(Shape + " WHY?");

			float length;

			// A passage that follows another passage inherits its length plus LengthVariance,
			// clamped to LengthRange: 15 plus 2 gives 17, 19 plus 2 gives 21 and clamps to 20.
			// Otherwise the length and parameters are drawn fresh.
			if(joint.StartShape == null || !(joint.StartShape.Shape is CavePassage)) {
				length = rnd.Range(passageShape.LengthRange.x, passageShape.LengthRange.y);
				newShape.SetParameters(passageShape, rnd);
			} else {
				var oldShape = joint.StartShape.Shape as CavePassage;
				length = oldShape.Length + rnd.Range(LengthVariance.x, LengthVariance.y);
				length = Mathf.Clamp(length, passageShape.LengthRange.x, passageShape.LengthRange.y);
				newShape.SetParameters(passageShape, oldShape, this, rnd);
			}
			newShape.StartPoint = joint.Position;
			newShape.EndPoint = joint.Position + endPoint * length;
			var isStartCave = joint.StartShape == null;

			// Graph distance is 0 for the cave start and one more than the parent shape otherwise.
			var resultShape = new CaveBlueprintShape(newShape as ICaveShape, joint, isStartCave ? 0 : (joint.StartShape.GraphDistance + 1), nextRule);
			resultShape.DangerFactor = joint.DangerFactor + AddDangerFactorAtStart;
			// EndShape is set before the checks below, so a rejected shape still stays linked to
			// the joint.
			joint.EndShape = resultShape;
			// Only the starting passage may rise above terrain; any later one that does, or a part
			// that is no longer available, ends this branch with no exits.
			if((resultShape.IsAboveTerrain(caveGenerationData.HeightMapGenerator) && !isStartCave) || !caveGenerationData.IsStructurePartAvailable(this, joint)) {
				return new List<CaveJoint>();
			}
			caveGenerationData.AddStructurePartUse(this, joint);
			caveGenerationData.AddRuleUse(nextRule);
			caveGenerationData.CaveStructure.Add(resultShape);

			// nextRule chooses the part whose joint rules GenerateJoints uses for the exits.
			var outJointRule = nextRule.GetRandomPart(joint, rnd, caveGenerationData);
			var outJoints = resultShape.GenerateJoints(outJointRule, this, rnd);
			for(int i = 0; i < outJoints.Count; i++) {
				outJoints[i].DangerFactor = resultShape.DangerFactor + AddDangerFactorAtEnd;
			}
			return outJoints;
		}
		#endregion
	}
}
