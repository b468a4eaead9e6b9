/*
 * A data definition for one kind of terrain spawn. It gives the placement rules and the entity to
 * create there. InitializeForYland must run for each yland before IsValid, because it binds the
 * definition's noise to that yland's build context. IsValid then filters a voxel through cheap
 * checks first, then a random chance roll, then the noise range. CreateEntity builds either an
 * item or a spawn-chain link.
 */
using ylands.persistence;
using System;
using LibNoise;
using UnityEngine;

namespace ylands
{
	[DataVersion(0)]
	public class SpawnDefinition : DataDefinition
	{
		public override DataDefinitionType Type
		{
			get
			{
				return DataDefinitionType.SPAWN_DEFINITION;
			}
		}

		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			// Only reference bindings get a codec, pointing at spawn definitions by ID. Any other
			// binding kind throws.
			if (pa is SerializeAsReferenceAttribute)
			{
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.SPAWN_DEFINITION);
			}
			throw new Exception("no codec for binding of type {0}".Fmt(new object[] { pa.GetType() }));
		}

		public void InitializeForYland(YlandNoiseBuildContext builder)
		{
			// The cached module is cleared first, so a definition without Noise does not keep the
			// noise of an earlier yland.
			this._module = null;
			if (this.Noise != null)
			{
				this._module = builder.GetCachedOrCreate(this.Noise);
			}
		}

		public bool IsValid(int height, int depth, int x, int y, int z, int Type, ref SFastRandom FRandom, VoxelTypes VType, HeightSides Side)
		{
			// A chance numerator of 0 disables the definition before anything else is checked.
			if (this.Chance.x == 0)
			{
				return false;
			}
			// Equal bounds switch the range test off. With (5, 5), any height passes, while the
			// default (0, 9999) rejects heights outside that range.
			if (this.HeightBounds.x != this.HeightBounds.y && (height < this.HeightBounds.x || height > this.HeightBounds.y))
			{
				return false;
			}
			if (this.DepthBounds.x != this.DepthBounds.y && (depth < this.DepthBounds.x || depth > this.DepthBounds.y))
			{
				return false;
			}
			if (Side != this.HeightSide)
			{
				return false;
			}
			// The random generator advances only for voxels that passed the earlier checks. With
			// Chance (30, 100), a draw of 31 rejects the voxel and a draw of 30 keeps it.
			if (FRandom.randomIntAbs(this.Chance.y) > this.Chance.x)
			{
				return false;
			}
			if (this._module != null)
			{
				float noiseValue = (float)this._module.GetValue((double)x, (double)y, (double)z);
				// The noise is sampled at the voxel's x, y and z, and the voxel is kept only when
				// the value lies within MinNoise..MaxNoise inclusive.
				if (noiseValue < this.MinNoise || noiseValue > this.MaxNoise)
				{
					return false;
				}
			}
			return true;
		}

		public Entity CreateEntity(ref SFastRandom RNG, Vector3 position, Quaternion orientation, float scale, VectorI3 worldVoxel)
		{
			// An item takes precedence over a spawn chain when both are set.
			if (this.Item != null)
			{
				return EntityUtility.CreateItemWorldRep(this.Item, EntityVariantDescriptor.Random, 1, position, orientation);
			}
			if (this.SpawnChain != null)
			{
				SpawnChainBehaviorModule chainModule = new SpawnChainBehaviorModule();
				// The chain link is looked up by SecondaryID. If that finds nothing, a random link
				// is picked by a draw in place of it, and the visual index is drawn separately.
				chainModule.Link = this.SpawnChain.FindLink(this.SecondaryID);
				if (chainModule.Link == null)
				{
					chainModule.Link = this.SpawnChain.SelectRandomLink(RNG.randomPosFloat());
				}
				chainModule.VisualIndex = RNG.randomIntAbs(this.SpawnChain.MaxVisualIndex);
				return EntityUtility.CreateScLink(chainModule, position, orientation);
			}
			// When neither Item nor SpawnChain is set, an error is logged and null is returned, so
			// callers must handle a null entity.
			Debug.LogErrorFormat("At least on of the Item and Spawnchain must not be null {0}.", new object[] { this });
			return null;
		}

		public bool AlignToTerrain = true;

		public bool AutoAlignToGround = true;

		[SerializeAsReference]
		[ReferenceEditor(Optional = true)]
		public ItemPrototype Item;

		[SerializeAsReference]
		[ReferenceEditor(Optional = true)]
		public SpawnChain SpawnChain;

		public VectorI2 HeightBounds = new VectorI2(0, 9999);

		public VectorI2 DepthBounds = new VectorI2(0, 9999);

		/// <summary>
		/// Numerator and range of the chance roll; see IsValid.
		/// </summary>
		public VectorI2 Chance = new VectorI2(100, 100);

		private string SecondaryID;

		public HeightSides HeightSide;

		public float AlignmentClamp;

		public INoiseFactory Noise;

		public int YOffset;

		public int YOffsetMinWithCheck;

		public int YOffsetMaxWithCheck;

		public float MinNoise;

		public float MaxNoise;

		private IModule _module;
	}
}
