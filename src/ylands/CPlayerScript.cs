/*
 * Unity component that ties a Player entity to its model. When a model is attached, it finds or
 * adds the companion components, applies body and equipment visuals, starts sampling history
 * positions and subscribes to player callbacks; model detach removes those subscriptions. Each
 * frame it forwards Update to the Player. It hides the active item slot while the player swims
 * holding a lighter or burning torch, or flies without the flying skill. It also forwards death,
 * respawn and animation events, and can draw debug gizmos for the voxels of the player's current
 * chunk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands;

namespace ylands
{
	public class CPlayerScript : CEntityScript
	{
		public ylands.mp.PlayerController PlayerController { get; private set; }

		public CActorModelVisuals Visuals { get; private set; }

		public CActorDigging Digging { get; private set; }

		public CDrinkHandler Drinking { get; private set; }

		/// <summary>
		/// The entity assigned to this script is cast to Player, so a different entity type throws
		/// here.
		/// </summary>
		public Player Player
		{
			get { return (Player)this.Entity; }
		}

		public Transform AnchorCenterMass { get; private set; }
		public Transform AnchorHead { get; private set; }

		public CActorModelSpecification ModelSpecification { get; private set; }

		public CActorAnimation Animations { get; private set; }

		public CharacterController Controller { get; private set; }

		public CPlayerSounds Sounds { get; private set; }

		public CPlayerParticle Particles { get; private set; }

		public CActorWaterInteraction WaterInteraction { get; private set; }

		public TerrainObjectCaveDetector CaveDetector { get; private set; }

		public PlayerInVehicle FollowDynamicObject { get; private set; }

		/// <summary>
		/// When set in the inspector, OnDrawGizmos draws the voxels of the current chunk.
		/// </summary>
		public bool DebugChunkVoxels;

		public void ToggleAnimationLoop(string loop, bool enable)
		{
			this.Animations.ToggleAnimationLoop(loop, enable);
		}

		public void OnUnitDeath()
		{
			// DontRequireReceiver sends "death" without error when nothing handles it; the
			// animation component is disabled after the death animation starts and re-enabled by
			// OnRespawn.
			this.gameObject.SendMessage("death", SendMessageOptions.DontRequireReceiver);
			this.Animations.PlayDeathAnim();
			this.Animations.enabled = false;
		}

		private void _acp()
		{
		}

		public void ToggleActiveItemParticleSystem(string loop, bool enable)
		{
			// VisualSlot._BEGIN is the slot this class uses for the active item throughout.
			this.Visuals._toggleParticleSystem(VisualSlot._BEGIN, loop, enable);
		}

		public void ToggleActiveItemAnimation(string loop, bool enable)
		{
			this.Visuals._toggleAnimationLoop(VisualSlot._BEGIN, loop, enable);
		}

		public void ToggleVisualAnimation(VisualSlot slot, string loop, float par)
		{
			this.Visuals._toggleAnimationLoop(slot, loop, par);
		}

		public void EnableVisualSlot(VisualSlot slot, bool enabled, bool force = false)
		{
			this.Visuals.EnableVisualSlot(slot, enabled, force);
		}

		public void OnRespawn()
		{
			this.Animations.enabled = true;
			this.Animations.Revive();
		}

		void Update()
		{
			this.Player.Update();
		}

		private void SetupComponents()
		{
			// Components are resolved only while Animations is unset, so a later model attach
			// keeps the components found the first time.
			if (!Animations)
			{
				this.Visuals = this.GetComponent<CActorModelVisuals>();
				this.Animations = this.gameObject.AddMissingComponent<CActorAnimation>();
				this.WaterInteraction = this.gameObject.AddMissingComponent<CActorWaterInteraction>();
				this.Controller = this.gameObject.AddMissingComponent<CharacterController>();
				this.Digging = this.gameObject.AddMissingComponent<CActorDigging>();
				this.PlayerController = this.GetComponent<ylands.mp.PlayerController>();

				// Head is searched for only below the Hips child, while Spine is searched for from
				// this transform.
				AnchorHead = transform.Find("Hips").FindChildRecursive(x => x.name.Equals("Head"));
				AnchorCenterMass = transform.FindChildRecursive("Spine");

				ModelSpecification = this.gameObject.GetComponent<CActorModelSpecification>();

				Sounds = this.gameObject.AddMissingComponent<CPlayerSounds>();
				Particles = this.gameObject.AddMissingComponent<CPlayerParticle>();
				CaveDetector = this.gameObject.AddMissingComponent<TerrainObjectCaveDetector>();

				this.Drinking = this.gameObject.AddMissingComponent<CDrinkHandler>();

				this.FollowDynamicObject = this.gameObject.AddMissingComponent<PlayerInVehicle>();
				this.FollowDynamicObject.Player = this.Player;
			}
		}

		void Awake()
		{
			base.Awake();
			// Moves the object tree to the units layer, passing the ignore-raycast layer as the
			// exception.
			GameObjectUtil.SetLayerRecursivelyExcept(gameObject, g.Constant.LayerUnits, g.Constant.LayerIgnoreRaycast);
		}

		private IEnumerator StoreHistoryPosition()
		{
			// Waits frame by frame until the game is ready, then records the position every 0.1
			// seconds; the coroutine ends once the game stops being ready.
			while (!g.IsGameReady)
			{
				yield return YieldersUtil.EndOfFrame;
			}

			while (g.IsGameReady)
			{
				if (this.Player != null)
				{
					this.Player.UpdateHistoryPositions(this.transform.position);
				}

				yield return YieldersUtil.WaitForSeconds(0.1f);
			}
		}

		void DebugDrawVoxels()
		{
			// Debug only: draws one gizmo per voxel of the chunk that holds the player's resident
			// voxel.
			var block = this.Player.ResidentTerrainBlock;
			var voxel = this.Player.ResidentBlockVoxel;
			var chunkId = block.GetChunkIdFromVoxel(voxel.x, voxel.y, voxel.z);
			var vpc = block.Information.VoxelsPerChunk;

			var chunk = new TerrainEngine.TerrainChunk(block, chunkId);

			var vscale = block.Information.Scale;
			// Offsets added to an address to reach neighbouring voxels are 1, vpc.z and vpc.y *
			// vpc.z; the first matches the one-per-step rise of the address in the inner z loop.
			var vx = 1;
			var vy = vpc.z;
			var vz = vpc.y * vpc.z;
			var vyvz = vy + vz;

			var startPos = block.WorldPosition + chunk.Start * vscale;
			var data = block.Voxels.GetChunkData(chunkId);

			var collisionTreeBlock = CCollisionStructure.Instance.GetBlockCollisionInfo(block.Coordinates);

			var chunkStart = chunk.Start;

			for (var x = 0; x < vpc.x; x++)
			{
				for (var y = 0; y < vpc.y; y++)
				{
					var z = 0;
					// The address is computed once per (x, y) column and then incremented along
					// with z.
					for (var address = TerrainEngine.TerrainDatas.CoordToAddress(x, y, z, vpc); z < vpc.z; z++, address++)
					{
						var voxelPos = new Vector3(x, y, z);
						var pos = startPos + voxelPos * vscale;
						// With no chunk data, only the collision check below runs.
						if (data != null && data[address].Volume > 0)
						{
							if (data[address].Type == (int)TerrainEngine.TerrainData.TypeId.Solid)
							{
								Gizmos.color = Color.blue;
							}
							else
							{
								Gizmos.color = Color.grey;
							}
							// The sphere radius grows with voxel volume: the scaled volume picks a
							// point between 0.05 and 0.1, which is then multiplied by the voxel
							// scale, so a point of 0.5 with scale 2 gives a radius of 0.15.
							var volume = ((data[address].Volume*0.007843138f)/2f);
							volume = Mathf.Lerp(0.05f, 0.1f, volume)*vscale;
							Gizmos.DrawSphere(pos, volume);

							// These bounds keep the eight neighbour reads inside the chunk, so
							// voxels on the far faces never get a green cube.
							if (x < vpc.x - 1 && y < vpc.y - 1 && z < vpc.z - 1)
							{
								var yz = address + vx;
								// The bitwise | evaluates all eight reads; a green cube marks a
								// cell where any of its eight corner voxels is of type Nothing.
								if (data[address].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing | data[address + vz].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing | data[address + vy].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing | data[address + vyvz].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing
								    | data[yz].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing | data[yz + vz].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing | data[yz + vy].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing | data[yz + vyvz].Type == (int)TerrainEngine.TerrainData.TypeId.Nothing)
								{
									Gizmos.color = Color.green;
									Gizmos.DrawWireCube(pos + new Vector3(vscale, vscale, vscale)/2, new Vector3(vscale, vscale, vscale));
								}
							}

						}

						if (collisionTreeBlock != null)
						{
							// Red cubes, drawn at 0.95 of the voxel size, mark voxels that the
							// collision structure reports as full.
							if (CCollisionStructure.IsFullVoxel(collisionTreeBlock, chunkStart + new VectorI3(x, y, z)))
							{
								Gizmos.color = Color.red;
								Gizmos.DrawWireCube(pos + new Vector3(vscale, vscale, vscale)/2, new Vector3(vscale, vscale, vscale)*0.95f);
							}
						}
					}
				}
			}

		}

		void OnDrawGizmos()
		{
			if (DebugChunkVoxels)
			{
				this.DebugDrawVoxels();
			}
		}

		protected override void OnModelAttached()
		{
			// The base attach runs first, and the components must be set up before the calls below
			// use Visuals, Animations and the rest.
			base.OnModelAttached();

			this.SetupComponents();

			this.Visuals.SetBody(this.Player.BodyDescriptor);
			this.Player._UpdateActiveItemVisual();

			for (var i = EquipmentSlot.BODY; i < EquipmentSlot._END; i++)
			{
				this.Player._UpdateEquipmentVisual(i);
			}

			// A player who is already dead when the model appears is shown with the death
			// animation.
			if (this.Player.IsDead)
				this.Animations.PlayDeathAnim();

			this.transform.FindChild("Cube light").GetComponent<Light>().enabled = this.Player.HasPassiveSkill(PlayerAttribute.LIGHT_GLOW);

			// set culling mode
			this.gameObject.GetComponent<Animator>().cullingMode = (AnimatorCullingMode.AlwaysAnimate);
			this.Animations.OnModelAttached(this.Player);

			this.Sounds.OnModelAttached(this.Player);
			this.Particles.OnModelAttached(this.Player);

			// Start the store history loop
			this.Player.InitHistoryPositions(this.transform.position);
			// Any earlier sampling coroutine is stopped, so only one runs per script.
			if (this._storeHistoryCoroutine != null)
			{
				this.StopCoroutine(this._storeHistoryCoroutine);
			}
			this._storeHistoryCoroutine = this.StartCoroutine(this.StoreHistoryPosition());

			this.Digging.OnModelAttached(this.Player);

			// These subscriptions are removed in OnModelDetached; without that pairing, a
			// re-attach would register the handlers twice.
			this.Player.Callbacks.OnActiveHotbarSlotChange += this.UpdateBurningItemVisualInWater;
			this.Player.Callbacks.OnMotionTypeChange += this.HandleMotionTypeChange;
			this.Player.Callbacks.OnAttributeValueChange += this.HandleAttributeChange;

			this.Particles._player = this.Player;
			// The current state is applied directly, because the handlers react only to later
			// changes.
			this.UpdateBusyFlightItemVisibility(this.Player.Motion.Type, this.Player.HasPassiveSkill(PlayerAttribute.FLYING));
			this.UpdateBurningItemVisualInWater();

			this.Player.AimIK = this.Player.Transform.GetComponent<CAimIK>();
			this.Player.AimIK.player = this.Player;

			this.Player.SetupHoldingActiveItem();
		}

		public override void _ResetRenderersToDefault()
		{
			base._ResetRenderersToDefault();
			// Reset turns slot renderers off with force set, while _DoEnableRenderers follows the
			// requested state without force.
			this.ToggleVisualSlotRenderers(false, true);
		}

		public override void _DoEnableRenderers(bool enableRenderers)
		{
			base._DoEnableRenderers(enableRenderers);

			this.ToggleVisualSlotRenderers(enableRenderers, false);
		}

		protected void ToggleVisualSlotRenderers(bool enable, bool force)
		{
			for (var slot = VisualSlot._BEGIN; slot != VisualSlot._END; slot++)
			{
				this.EnableVisualSlot(slot, enable, force);
			}

			this.Visuals.EnableHair(enable, force);
		}

		private void HandleMotionTypeChange(MotionType oldType, MotionType newType)
		{
			// Only a move into or out of swimming can change whether a burning item must be
			// hidden; flight visibility is rechecked on every motion change.
			if (oldType == MotionType.SWIM || newType == MotionType.SWIM)
			{
				this.UpdateBurningItemVisualInWater();
			}

			this.UpdateBusyFlightItemVisibility(newType, this.Player.HasPassiveSkill(PlayerAttribute.FLYING));
		}

		private void HandleAttributeChange(PlayerAttribute attribute, float value)
		{
			if (attribute == PlayerAttribute.FLYING)
			{
				// A positive FLYING value counts as having the skill.
				this.UpdateBusyFlightItemVisibility(this.Player.Motion.Type, value > 0);
			}
		}

		/// <summary>
		/// Two separate reasons for hiding the active item slot, each tracked so the slot is
		/// toggled only when that reason changes.
		/// </summary>
		private bool _hiddenDueToInWater;
		private bool _busyFlightActiveItemHidden;
		private Coroutine _storeHistoryCoroutine;

		private void UpdateBusyFlightItemVisibility(MotionType motion, bool hasFlying)
		{
			// Example: motion FLY with no flying skill hides the slot; once FLYING turns positive,
			// the attribute handler shows it again and redoes the holding setup.
			bool shouldHide = motion == MotionType.FLY && !hasFlying;

			if (shouldHide != _busyFlightActiveItemHidden)
			{
				Visuals.EnableVisualSlot(VisualSlot._BEGIN, !shouldHide, false);
				_busyFlightActiveItemHidden = shouldHide;

				this.Player.SetupHoldingActiveItem();
			}
		}

		private void UpdateBurningItemVisualInWater()
		{
			if (this.Player == null)
			{
				return;
			}

			var item = this.Player.ActiveItem;
			var burning = false;
			if (item != null)
			{
				// Only lighters and burning torches count, and only while swimming; any other item
				// clears the flag and shows the slot again if it was hidden.
				if (item.IsClass(KnownTags.AnyLighter) || item.IsClass(KnownTags.BurningTorch))
				{
					burning = this.Player.Motion.Type == MotionType.SWIM;
				}
			}

			if (!_hiddenDueToInWater && burning)
			{
				this.Visuals.EnableVisualSlot(VisualSlot._BEGIN, false, false);
			}
			else if (_hiddenDueToInWater && !burning)
			{
				this.Visuals.EnableVisualSlot(VisualSlot._BEGIN, true, false);
			}

			_hiddenDueToInWater = burning;
		}

		protected override void OnModelDetached()
		{
			// Removes the handlers added in OnModelAttached before the base detach runs.
			this.Sounds.OnModelDetached(this.Player);

			this.Digging.OnModelDetached();

			this.Animations.OnModelDetached(this.Player);
			this.Particles._player = null;

			this.Player.Callbacks.OnActiveHotbarSlotChange -= this.UpdateBurningItemVisualInWater;
			this.Player.Callbacks.OnMotionTypeChange -= this.HandleMotionTypeChange;
			this.Player.Callbacks.OnAttributeValueChange -= this.HandleAttributeChange;
			base.OnModelDetached();
		}

		void OnAnimEvent(string name)
		{
			// Every animation event goes to the Player; "ChopAttack" also triggers the attack
			// point, except on a client proxy.
			this.Player.OnAnimationEvent(this.Player, name);
			if ("ChopAttack".Equals(name))
			{
				if (!PlayerController.IsClientProxy)
				{
					this.Player.OnAnimationAttackPointReached();
				}
			}
		}
	}
}
