/*
 * Ultra terraforming action that turns one terrain hit into a batch of voxel changes. Start
 * raycasts and stores the hit in LocalCustomData. For a valid hit, ChangeWorldState takes a pooled
 * BatchGenerator that snapshots the hit, the terraformer's mode, shape, size and voxel type, and
 * all player positions, then enqueues it on the world's terrain engine. GenerateBatch picks a
 * per-mode modifier and initialises it over a box around the hit. It then feeds the modifier every
 * voxel within the shape's distance or a border band, and finally returns the generator to the
 * pool.
 */
using TerrainEngine;
using System.IO;
using UnityEngine;

namespace ylands {
	internal class YUltraTerraformAction : YAction, ITerraformingModeProvider {
		
		/// <summary>
		/// Distance from the centre a to the voxel (bx, by, bz) in voxel units; the shape is every
		/// voxel whose distance is under the brush radius.
		/// </summary>
		private delegate float Metric(Vector3 a, float bx, float by, float bz);

		/// <summary>
		/// Largest axis distance, giving a cube.
		/// </summary>
		private static Metric CubeMetric = (Vector3 a, float bx, float by, float bz) =>
			Mathf.Max(Mathf.Abs(bx - a.x), Mathf.Abs(by - a.y), Mathf.Abs(bz - a.z));
		
		private static Metric SphereMetric = (Vector3 a, float bx, float by, float bz) =>
			new Vector3(bx - a.x, by - a.y, bz - a.z).magnitude;
		
		/// <summary>
		/// Larger of the horizontal and vertical distances, giving an upright cylinder as tall as
		/// it is wide.
		/// </summary>
		private static Metric CylinderMetric = (Vector3 a, float bx, float by, float bz) =>
			Mathf.Max(new Vector3(bx - a.x, 0, bz - a.z).magnitude, Mathf.Abs(by - a.y));
		
		/// <summary>
		/// Sum of the axis distances, giving an octahedron.
		/// </summary>
		private static Metric DiamondMetric = (Vector3 a, float bx, float by, float bz) =>
			Mathf.Abs(bx - a.x) + Mathf.Abs(by - a.y) + Mathf.Abs(bz - a.z);
		
		/// <summary>
		/// Ignores y, as CircleMetric does; both are flat shapes that get a one-layer box.
		/// </summary>
		private static Metric SquareMetric = (Vector3 a, float bx, float by, float bz) =>
			Mathf.Max(Mathf.Abs(bx - a.x), Mathf.Abs(bz - a.z));
		
		private static Metric CircleMetric = (Vector3 a, float bx, float by, float bz) =>
			new Vector3(bx - a.x, 0, bz - a.z).magnitude;
		
		/// <summary>
		/// Every voxel scores 0, so the whole box counts as inside.
		/// </summary>
		private static Metric NullMetric = (Vector3 a, float bx, float by, float bz) => 0;

		public class BatchGenerator : ITerrainModificationSource {
			/// <summary>
			/// Pooled array that may be longer than needed; only the first _playerPositionCount
			/// entries are current.
			/// </summary>
			public Vector3[] _playerPositions;
			public int _playerPositionCount;
			private TransientPlayerId _instigator;
			private UltraTerraformingContext.Mode _mode;
			private UltraTerraformingContext.Shape _shape;
			private float _size;
			private int _voxelType;
			private readonly UltraTerraformingInfo _info = new UltraTerraformingInfo();
			private float _terraformingBatchTime;

			void ITerrainModificationSource.OnProcessedBatch(TerrainModification m) {
			}

			TerrainModification ITerrainModificationSource.GenerateBatch(TerrainModification queue) {
				
				var x = this._info.voxel.x;
				var y = this._info.voxel.y;
				var z = this._info.voxel.z;
				var Block = this._info.block;
				var terramorphVoxel = _info.firstVoxel;
				var terramorphVoxelBlock = _info.firstVoxelBlock;
				// When the first voxel's block has no script, the hit voxel becomes the origin
				// instead.
				if (!terramorphVoxelBlock.HasScript) {
					terramorphVoxel = _info.voxel;
					terramorphVoxelBlock = _info.block;
				}
				var originType = terramorphVoxelBlock.GetByte(terramorphVoxel.x, terramorphVoxel.y, terramorphVoxel.z, true);

				var smoothMode = _mode == UltraTerraformingContext.Mode.Paint
				                 || _mode == UltraTerraformingContext.Mode.Flat
				                 || _mode == UltraTerraformingContext.Mode.Smooth;
				// Steps against the hit normal, at most 100 times, to find the material being
				// worked on. It passes empty voxels and, in Paint, Flat and Smooth, voxels of type
				// 2.
				for (var tryCnt = 0; tryCnt < 100 && (originType == 0 || (smoothMode && originType == 2)); tryCnt++) {
					IUltraTerramorphVoxel.AddPosInNormal(ref terramorphVoxel.x, ref terramorphVoxel.y, ref terramorphVoxel.z, _info.normalDirection, -1);
					originType = terramorphVoxelBlock.GetByte(terramorphVoxel.x, terramorphVoxel.y, terramorphVoxel.z);
				}

				if (originType == 0) originType = 5;

				// Paint with no chosen type paints with the origin material.
				if (_mode == UltraTerraformingContext.Mode.Paint && _voxelType == 0) {
					_voxelType = originType;
				}

				if (_voxelType == 2)
					y++;

				// Voxels are 0.75 world units apart, so the size becomes a voxel radius. For
				// example, size 3 gives 4 and a half-extent of 6, a box 12 voxels across.
				var outerSize = _size / 0.75f;
				var diameter = (int)(outerSize + 1f) + 1;

				var min = new VectorI3(x, y, z);

				var MinX = min.x - diameter;
				var MinY = min.y - diameter;
				var MinZ = min.z - diameter;
				var MaxX = min.x + diameter;
				var MaxY = min.y + diameter;
				var MaxZ = min.z + diameter;

				// Flat shapes use one layer on the normal's side of the hit: Up keeps layer y,
				// Down takes y - 1, and likewise for x and z.
				if (!YUltraTerraformAction.Is3D(_shape)) {
					switch(_info.normalDirection) {
						case NormalDirection.Up:
							MinY = min.y;
							MaxY = MinY + 1;
							break;
						case NormalDirection.Down:
							MinY = min.y - 1;
							MaxY = MinY + 1;
							break;
						case NormalDirection.Right:
							MinX = min.x;
							MaxX = MinX + 1;
							break;
						case NormalDirection.Left:
							MinX = min.x - 1;
							MaxX = MinX + 1;
							break;
						case NormalDirection.Forward:
							MinZ = min.z;
							MaxZ = MinZ + 1;
							break;
						case NormalDirection.Back:
							MinZ = min.z - 1;
							MaxZ = MinZ + 1;
							break;
					}
				}
				
				var terraunker = YUltraTerraformAction.GetUltraTerramorphVoxelModifier(_mode);
				// Init takes an exclusive upper corner; the queue bounds below take an inclusive
				// one.
				terraunker.Init(Block, new VectorI3(MinX, MinY, MinZ), new VectorI3(MaxX, MaxY, MaxZ), _info);
				bool protectPlayers = !terraunker.CanModifyTerrainNearPlayer();
				var metric = GetMetric(_shape);
				_info.voxelType = new AssetID(_voxelType);
				queue.Bounds = TerrainModificationBounds.FromBlockAndLocals(Block, new VectorI3(MinX, MinY, MinZ), new VectorI3(MaxX - 1, MaxY - 1, MaxZ - 1));

				var maxInnerCriteria = outerSize;
				var criteriaCap = 1.5f;
				// Strength starts at 1/6 and, once batch time passes 1.5, rises by up to 1, so a
				// batch time of 3 gives 1/6 + 0.5.
				var volumeModificator = 1.0f / 3.0f / 2.0f;
				if (_terraformingBatchTime > 1.5f) {
					volumeModificator += Mathf.Min(1f, (_terraformingBatchTime - 1.5f) / 3f);
				}
				// World position of the box corner. vp.x, vpy and vpz advance by 0.75 with i, j
				// and k to give each voxel's world position for the player check.
				var vp = new Vector3(Block.WorldPosition.x + MinX * 0.75f, Block.WorldPosition.y + MinY * 0.75f, Block.WorldPosition.z + MinZ * 0.75f);

				float modificator;
				for (int i = MinX; i < MaxX; ++i) {
					var vpy = Block.WorldPosition.y + MinY * 0.75f;
					for (int j = MinY; j < MaxY; ++j) {
						var vpz = Block.WorldPosition.z + MinZ * 0.75f;
						for (int k = MinZ; k < MaxZ; ++k, vpz += 0.75f) {
							// When the modifier may not edit near players, voxels within sqrt(3),
							// about 1.73 world units, of any player are skipped.
							if (protectPlayers && IsAnyPlayerInside(_playerPositions, 0, _playerPositionCount, new Vector3(vp.x, vpy, vpz))) {
								continue;
							}

							var criteria = metric(new Vector3(x, y, z), i, j, k);
							// inner is how far inside the radius the voxel lies: 1 or more gives
							// full strength, and 0 to 1 gives that fraction. A voxel up to
							// criteriaCap outside gets -inner / criteriaCap, for example 0.5 at
							// 0.75 outside, and is flagged as border.
							var inner = maxInnerCriteria - criteria;
							if (inner > 0.0f) {
								if (inner < 1.0f) {
									modificator = inner;
								}
								else {
									modificator = 1.0f;
								}
								
								terraunker.TerramorphVoxel(queue, Block, i, j, k, originType, (byte)_voxelType, modificator * volumeModificator, _instigator, _info, false);
							}
							else if (inner > -criteriaCap) {
								// border smoothing, not only inside ultraterramorph
								terraunker.TerramorphVoxel(queue, Block, i, j, k, originType, (byte)_voxelType, -inner / criteriaCap * volumeModificator, _instigator, _info, true);
							}
						}

						vpy += 0.75f;
					}

					vp.x += 0.75f;
				}
				
				// After Close, Release returns this generator to the pool, so nothing may use it
				// once GenerateBatch returns.
				terraunker.Close();
				Release();
				return queue;
			}

			/// <summary>
			/// Copies the hit fields rather than keeping info, and snapshots player positions when
			/// the action runs.
			/// </summary>
			public static BatchGenerator Acquire(TerraformingInfo info, ITerraformerInstigator instigator) {
				var instance = GlobalThreadSafePool<BatchGenerator>.Acquire();
				
				var terraformer = instigator.Terraformer;
				instance._info.isValid = info.isValid;
				instance._info.block = info.block;
				instance._info.firstVoxelBlock = info.firstVoxelBlock;
				instance._info.voxel = info.voxel;
				instance._info.firstVoxel = info.firstVoxel;
				instance._info.hitPoint = info.hitPoint;
				instance._info.hitNormal = info.hitNormal;
				instance._info.clampNormal = info.clampNormal;
				instance._info.normalDirection = info.normalDirection;
				instance._mode = terraformer.MorphMode;
				instance._size = terraformer.MorphSize;
				instance._shape = terraformer.MorphShape;
				instance._voxelType = (int) terraformer.MorphVoxelType;
				instance._playerPositionCount = g.PlayersAsList.Count;
				instance._terraformingBatchTime = instigator.TerraformingBatchTime;
				// The array is replaced only when it is too small, and the old one is freed
				// through Allocator.
				if (instance._playerPositions == null || instance._playerPositions.Length < instance._playerPositionCount) {
					if (instance._playerPositions != null) {
						Allocator.FreeArray(instance._playerPositions);
					}
					instance._playerPositions = Allocator.MallocArray<Vector3>(instance._playerPositionCount);
				}

				var i = 0;
				foreach (var pl in g.PlayersAsList) {
					instance._playerPositions[i] = pl.Position;
					i++;
				}

				instance._instigator = instigator.TransientPlayerId;
				return instance;
			}

			public void Release() {
				_info.block = _info.firstVoxelBlock = null; // the pool keeps no block of an ended world
				GlobalThreadSafePool<BatchGenerator>.Release(this);
			}
		}

		/// <summary>
		/// Unknown modes log an error and fall back to AddVolume.
		/// </summary>
		private static IUltraTerramorphVoxel GetUltraTerramorphVoxelModifier(UltraTerraformingContext.Mode mode) {
			switch (mode) {
				case UltraTerraformingContext.Mode.AddVolume:
					return IUltraTerramorphVoxel.Create<UltraTerramorphAddVolume>();
				case UltraTerraformingContext.Mode.RemoveVolume:
					return IUltraTerramorphVoxel.Create<UltraTerramorphRemoveVolume>();
				case UltraTerraformingContext.Mode.Flat:
					return IUltraTerramorphVoxel.Create<UltraTerramorphFlat>();
				case UltraTerraformingContext.Mode.Smooth:
					return IUltraTerramorphVoxel.Create<UltraTerramorphSmooth>();
				case UltraTerraformingContext.Mode.Paint:
					return IUltraTerramorphVoxel.Create<UltraTerramorphPaint>();
				default:
					Debug.LogError(mode + " Terraform mode not implemented.");
					return IUltraTerramorphVoxel.Create<UltraTerramorphAddVolume>();
			}
		}

		/// <summary>
		/// Unknown shapes log an error and get NullMetric.
		/// </summary>
		private static YUltraTerraformAction.Metric GetMetric(UltraTerraformingContext.Shape shape) {
			switch (shape) {
				case UltraTerraformingContext.Shape.Cube:
					return CubeMetric;
				case UltraTerraformingContext.Shape.Sphere:
					return SphereMetric;
				case UltraTerraformingContext.Shape.Cylinder:
					return CylinderMetric;
				case UltraTerraformingContext.Shape.Diamond:
					return DiamondMetric;
				case UltraTerraformingContext.Shape.Square:
					return SquareMetric;
				case UltraTerraformingContext.Shape.Circle:
					return CircleMetric;
				default:
					Debug.LogError(shape + " Terraform shape metric not implemented.");
					return NullMetric;
			}
		}

		/// <summary>
		/// Square and Circle are flat; all other shapes are 3D.
		/// </summary>
		private static bool Is3D(UltraTerraformingContext.Shape shape) {
			return shape != UltraTerraformingContext.Shape.Square && shape != UltraTerraformingContext.Shape.Circle;
		}

		private static bool IsAnyPlayerInside(Vector3[] playerPositions, int begin, int end, Vector3 voxelPosition) {
			for (var j = begin; j < end; ++j) {
				if ((playerPositions[j] - voxelPosition).sqrMagnitude < 3f) {
					return true;
				}
			}

			return false;
		}

		TerraformingModeContext ITerraformingModeProvider.CreateTerraformingContext(Player player) {
			return new UltraTerraformingContext(new PlayerTerraformerInstigator(player));
		}

		public override ActionTargetFlags AllowedTargets {
			get {
				return ActionTargetFlags.UNSPECIFIED;
			}
		}

		public override void ChangeWorldState(ActionExecution ae) {
			// Set by Start from the digging raycast.
			var info = ae.LocalCustomData as TerraformingInfo;
			if (info.isValid) {
				var batch = BatchGenerator.Acquire(info, new PlayerTerraformerInstigator(ae.Player));
				var engine = ae.Player.World.Engine.GetModificationInterface();
				// Hands the pooled generator to the terrain engine, which calls GenerateBatch;
				// that call releases it.
				engine.EnqueueModificationGenerator(batch);
			}
		}

		public override void Start(ActionExecution ai) {
			base.Start(ai);
			// Raycasts first so that Digging.Info holds this hit when it is stored for
			// ChangeWorldState.
			ai.Player.Script.Digging.RaycastTerrain();
			ai.LocalCustomData = ai.Player.Script.Digging.Info;
		}
	}
}
