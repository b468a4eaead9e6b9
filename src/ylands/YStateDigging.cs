/*
 * Animal state that walks forward and digs at the ground just ahead. Update looks one unit ahead
 * and up for a surface voxel directly below. If nothing non-flora is nearby, it starts the digging
 * animation and waits. The animation-end listener attached in OnEnterState then removes some
 * volume on the master, may drop seeds and picks the next inner state. OnLeaveState stops the
 * animation and detaches the listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using ylands.gui;

namespace ylands {
	class YStateDigging : YFSMState {

		public enum State {
			Walking,
			Digging,
			EndDigging,
		}

		const float PROBABILITY_TO_DIG_OAK_SEED = 0.1f;
		const int OAK_SEED_ID = 2796;

		/// <summary>
		/// Voxels already dug, so the animal does not dig the same spot twice. On entering the
		/// state, the set is cleared once it holds over 100.
		/// </summary>
		HashSet<VectorI3> m_DiggedVoxels;
		State m_State;
		/// <summary>
		/// Shared between Update, which fills it by raycast, and OnDiggingAnimEnd, which digs the
		/// voxel it names.
		/// </summary>
		TerrainEngine.VoxelRaycastHit hit;
		
		public State InnerState {
			get { return m_State; }
		}

		public bool InDiggingAnim { get; private set; }

		public YStateDigging(YFSM.States name, Animal animal) : base(name, animal) {
			m_DiggedVoxels = new HashSet<VectorI3>();
		}

		public override void OnEnterState(TransitionPayload payload) {
			if (m_DiggedVoxels.Count > 100) {
				m_DiggedVoxels.Clear();
			}

			Animal.Script.Animation.AttachAnimationEndListener("Digging", OnDiggingAnimEnd);
			m_State = State.Walking;
			InDiggingAnim = false;
		}

		private void OnDiggingAnimEnd(string animationEnd) {
			// Only the master changes terrain and drops items; elsewhere m_State stays Digging.
			if (g.IsMaster) {
				var flags = VoxelModificationFlags.DESTROY_VOXEL_OBJECTS;
				var payload = new VoxelModificationPayload() { Flags = flags };
				g.ModifyOneVoxelSlow(this.hit.Block, this.hit.x, this.hit.y, this.hit.z, 0, 0.3f, VoxelModificationType.REMOVE_VOLUME, payload);

				if (UnityEngine.Random.value < PROBABILITY_TO_DIG_OAK_SEED) {
					var itemProto = g.DB.GetItem(new AssetID(OAK_SEED_ID));
					// Random.Range with ints excludes the upper bound, so 1 or 2 seeds drop one
					// unit in front of the animal.
					ItemUtils.DropItemEntity(itemProto, EntityVariantDescriptor.Random, UnityEngine.Random.Range(1, 3), Quaternion.identity, this.Animal.Transform.position + this.Animal.Transform.forward, true, EntityActivationFlags.EquipableCollider);
					// EndDigging has no case in Update, so the animal stops moving; InnerState
					// exposes this to callers.
					m_State = State.EndDigging;
				} else {
					m_State = State.Walking;
				}

				Animal.Script.Animation.PlayDiggingAnim(false);
				InDiggingAnim = false;
			}
		}


		public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed) {
			switch (m_State) {
				case State.Walking:
					bool canDig = false;
					VectorI3 voxelToLook = Animal.ResidentTerrainBlock
											.GetVoxelFromWorldPosition(Animal.Transform.position + Animal.Transform.forward + Vector3.up);

					// Any exception here leaves canDig false, so the animal walks on.
					try {
						if (!m_DiggedVoxels.Contains(voxelToLook) && TerrainEngine.TerrainRaycaster.Raycast(Animal.ResidentTerrainBlock, voxelToLook.x, voxelToLook.y, voxelToLook.z, Vector3.down, 1, ref hit, PROBABILITY_TO_DIG_OAK_SEED, false)) {
							// The surface counts only when the hit voxel lies directly below the
							// looked-at voxel.
							canDig = voxelToLook.y == (hit.y + 1);
							if (canDig) {
								canDig = IsSafeToDig(hit.Block, hit.x, hit.y, hit.z);
								if (!canDig) {
									m_State = State.EndDigging;
								}
							}
						}
					} catch(Exception) {
					}

					if (canDig) {
						m_DiggedVoxels.Add(voxelToLook);
						Animal.Script.Animation.PlayDiggingAnim(true);
						InDiggingAnim = true;
						m_State = State.Digging;
					} else {
						moveDirection = Animal.Transform.forward;
						moveSpeed = Animal.IdleSpeedRatio;
					}
					break;
				case State.Digging:
					break;
			}
		}

		bool IsSafeToDig(TerrainEngine.TerrainBlock block, int x, int y, int z) {
			const float checkingFactor = 1.25f; // better to stop sooner, then has big overpenetration

			var position = global::TerrainEngine.TerrainSurfaceUtility.GetWorldPosition(block, x, y, z);
			// Any collider within 1.25 block scales that belongs to an entity without the Flora
			// tag blocks digging.
			var colliders = Physics.OverlapSphere(position, block.Information.Scale * checkingFactor, ylands.Constants.Instance.MaskAllStaticInteractive);

			foreach (var entityCollider in colliders) {
				var script = entityCollider.GetComponent<CEntityScript>();
				if(script != null) {
					var entity = script.Entity;
					if (entity != null && !entity.Prototype.Class.Contains(KnownTags.Flora)) {
						return false;
					}
				}
			}

			return true;
		}

		public override void OnLeaveState() {
			Animal.Script.Animation.PlayDiggingAnim(false);
			Animal.Script.Animation.DetachAnimationEndListener("Digging", OnDiggingAnimEnd);
		}			
	}
}
