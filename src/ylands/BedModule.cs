/*
 * Gives an entity one lying spot that a single player can occupy through a world action.
 * ActLieInBed.CanPerform turns the action down while a resident is set or while the player is
 * anchored or cannot move. ChangeWorldState then goes through WuLieInBed.FireEnter, which picks a
 * pose with SelectLiePosition and calls Enter. Enter stores the resident's uid and bed-local pose,
 * and SetupResidentLocal and SetupResidentGoLocal apply that pose to the player's state and, when
 * the player has one, its game object. The module registers a synchronized transform whose
 * provider returns the entity's transform or a fallback dummy. It re-applies resident setup when
 * re-added to the world or when its game object attaches.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class BedModule : PermanentModuleBase, IAnchor
	{
		[EditorDisplayName("Bed")]
		public class Facet : EntityPrototypeFacet
		{
			/// <summary>
			/// LieNormal is compared against AnimatorNameHash.Sleep to tell a bed from a ground-style
			/// lying spot when choosing the lying position.
			/// </summary>
			public AnimatorNameHash LieNormal = AnimatorNameHash.Bed;
			
			/// <summary>
			/// Set on the animator only when it differs from LieNormal, and then with
			/// ResidentMirrorred as its value.
			/// </summary>
			public AnimatorNameHash LieMirrored = AnimatorNameHash.BedMirrored;
			
			/// <summary>
			/// Every entity built from this prototype gets its own new BedModule.
			/// </summary>
			public override void SetupInstance(Entity newObject)
			{
				newObject.AddModule(new BedModule());
			}

			public override IEnumerable<YAction> ActionsListenedInEditor()
			{
				yield return ActLieInBed.Instance;
			}
		}	
		
		[AlternateTypeNames("LieBedAction")]
		public class ActLieInBed : SingletonEntityActionBase<ActLieInBed>
		{
			/// <summary>
			/// Error codes returned by CanPerform; 0 lets the action run.
			/// </summary>
			public const int EcOccupied = 1;
			public const int EcCorruptPlayerState = 2;

			/// <summary>
			/// FireEnter chooses the lie pose, applies it at once and dispatches it as a world
			/// update.
			/// </summary>
			public override void ChangeWorldState(ActionExecution ae)
			{
				var bedModule = ae.Target.Entity.GetModule<BedModule>();
				WuLieInBed.FireEnter(bedModule, ae.Player);
			}

			/// <summary>
			/// Occupancy is checked first, so a bed that is taken reports EcOccupied even when the
			/// player is also anchored.
			/// </summary>
			public override int CanPerform(Player player, ActionTarget target)
			{
				var bedModule = target.Entity.GetModule<BedModule>();
				if (bedModule.Resident.IsValid)
					return EcOccupied;
				
				if (player.Anchor != null || !player.CanMove)
					return EcCorruptPlayerState;

				return 0;
			}

			/// <summary>
			/// Only EcOccupied shows a warning; EcCorruptPlayerState gives no feedback here.
			/// </summary>
			public override void OnResult_Local(int errorCode, Player player, ActionTarget target)
			{
				if (errorCode == EcOccupied)
					ylands.gui.g.ShowWarning("general.somebodyElseIsUsingThat");
			}
		}
		
		const int BinaryFormatVersion = 2;
		
		/// <summary>
		/// Handle from AddSynchronizedTransform, 0 until registered. It is not reset on removal, so
		/// a later OnAddedToWorld calls SetSynchronizedTransform with the same code.
		/// </summary>
		int _anchorTransformCode;
		/// <summary>
		/// Created by GetAnchorTransform only while the entity has no transform, and reparented
		/// under the entity in OnGoAttached.
		/// </summary>
		private Transform _dummyAnchor;
		/// <summary>
		/// Built once in the constructor, so the same delegate instance is used to subscribe and to
		/// unsubscribe.
		/// </summary>
		System.Action<Player> _onPlayerAliveStateChanged;
		
		public override void OnAttach(ylands.Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
		}

		public BedModule()
		{
			_onPlayerAliveStateChanged = OnPlayerAliveStateChanged;
		}
		
		/// <summary>
		/// Uid of the lying player, or Yuid.Empty when free. Enter sets it; Leave and the
		/// alive-state handler clear it.
		/// </summary>
		public Yuid Resident { get; private set; }
		
		/// <summary>
		/// Null when the uid resolves to no entity or to an entity that is not a Player.
		/// </summary>
		public Player ResidentPlayer =>
			this.Entity.World.GetEntity(Resident) as Player;
			
		/// <summary>
		/// Resident pose in the bed's local space, as produced by SelectLiePosition.
		/// </summary>
		public Vector3 ResidentOffset { get; private set; }
		public Vector3 ResidentEuler { get; private set; }
		public bool ResidentMirrorred { get; private set; }

		public override void OnAddedToWorld()
		{
			if(_anchorTransformCode != 0) {
				this.World.SetSynchronizedTransform(_anchorTransformCode, GetAnchorTransform, this);
			}
			else {
				_anchorTransformCode = this.World.AddSynchronizedTransform(GetAnchorTransform, this);
			}

			// A resident restored with the bed, for example from saved data, is anchored again
			// here.
			if (Resident.IsValid) {
				var p = ResidentPlayer;
				SetupResidentLocal(p, true);
			}
		}

		public override void OnGoAttached()
		{
			// Parenting the dummy at zero local offset lets anything anchored to it follow the
			// real object from now on.
			if (_dummyAnchor) {
				_dummyAnchor.parent        = this.Entity.Transform;
				_dummyAnchor.localPosition = Vector3.zero;
				_dummyAnchor.localRotation = Quaternion.identity;
			}

			if (Resident.IsValid)
				SetupResidentGoLocal(ResidentPlayer, true);
		}

		public override void OnRemovedFromWorld()
		{
			this.World.RemoveSynchronizedTransform(_anchorTransformCode);
		}
		
		/// <summary>
		/// Any of these event types makes the resident leave; the method returns false in every
		/// case.
		/// </summary>
		public override bool HandleEvent(string type, object data)
		{
			if (!Resident.IsEmpty) {
				if (type == "_int.disintegrate" || type == "_int.died" || type == "_int.died") {
					WuAnchorPlayer.Fire_Leave(ResidentPlayer);
				}
			}
			return false;
		}
		
		/// <summary>
		/// A resident whose transform is parented under the bed, or under the dummy, only re-reads
		/// its data. Otherwise its global pose is rebuilt from the bed's global pose plus
		/// ResidentOffset and ResidentEuler.
		/// </summary>
		public override void OnRelocateOrReorient()
		{
			var resident = ResidentPlayer;
			if (resident != null) {

				var bedXform = this.Entity.Transform;
				// The dummy is first moved to the bed's global pose so that it matches before the
				// parent comparison below.
				if (_dummyAnchor) {
					bedXform = _dummyAnchor;
					_dummyAnchor.position    = this.Entity.EGlobalPosition;
					_dummyAnchor.eulerAngles = this.Entity.EGlobalOrientation;
				}
				
				if (resident.Transform && resident.Transform.parent == bedXform)
					resident._LoadDataFromTransform();
				else {
					Vector3 pos, rot;
					TransformHelper.ApplyLocalTransform(
						this.Entity.EGlobalPosition, this.Entity.EGlobalOrientation, 
						ResidentOffset, ResidentEuler, 
						out pos, out rot
					);
					resident._SetGlobalPosition(pos, propagate: false);
					resident._SetGlobalRotation(rot, propagate: false);
				}
			}
		}

		public override YAction SelectAction(Player player)
		{
			// The action is offered only to a walking player and only while the bed's up axis is
			// within 15 degrees of world up; a bed tipped 20 degrees returns null.
			if (player.Motion.Type == MotionType.WALK && (Vector3.Angle(this.Entity.Transform.up, Vector3.up) < 15.0f))
				return ActLieInBed.Instance;
			return null;
		}

		/// <summary>
		/// Enter performs no occupancy check of its own and overwrites any current resident; the
		/// check happens in CanPerform.
		/// </summary>
		public void Enter(Player resident, Vector3 offset, Vector3 euler, bool mirrored)
		{
			ResidentOffset    = offset;
			ResidentEuler     = euler;
			ResidentMirrorred = mirrored;
			Resident          = resident.Uid;
			
			SetupResidentLocal(resident, true);
		}

		/// <summary>
		/// When g.IsMaster is true, the player gets a 2-second LockedPlayerState ending in
		/// FREE_FALL. Local teardown then runs before Resident is cleared.
		/// </summary>
		void IAnchor.Leave(Player player)
		{
			if (g.IsMaster)
				WuSetPlayerState.Fire(player, new LockedPlayerState { OutType = MotionType.FREE_FALL, RemainingTime = 2.0f });
				
			SetupResidentLocal(player, false);
			Resident = Yuid.Empty;
		}

		Entity IAnchor.Entity => this.Entity;

		void IAnchor.OnPlayerGoAssigned(Player player)
		{
			SetupResidentGoLocal(player, true);
		}

		/// <summary>
		/// Static, so one delegate serves every bed and receives the module as object. It returns
		/// the entity transform when one exists, or else a dummy created once at the entity's
		/// global pose.
		/// </summary>
		static readonly System.Func<object, Transform> GetAnchorTransform = (selfUntyped) =>
		{
			var self = (BedModule)selfUntyped;
			if (self.Entity.Transform)
				return self.Entity.Transform;
			else {
				if (!self._dummyAnchor) {
					self._dummyAnchor = new GameObject("Bed + " + self.Entity.Uid).transform;
					self._dummyAnchor.eulerAngles = self.Entity.EGlobalOrientation;
					self._dummyAnchor.position    = self.Entity.EGlobalPosition;
				}
				return self._dummyAnchor;
			}
		};
		
		/// <summary>
		/// Only the resident gets the anchor code and its pose; any other player gets code 0 and
		/// zero vectors.
		/// </summary>
		public bool GetAnchTransform(Player player, out int xformCode, out Vector3 position, out Vector3 euler)
		{
			if (player.Uid == Resident) {
				xformCode = _anchorTransformCode;
				position  = ResidentOffset;
				euler     = ResidentEuler;
			}
			else {
				xformCode = 0;
				euler     = position = new Vector3();
			}
			return false;
		}
		
		/// <summary>
		/// For a bed, two ends lie 0.65 along the bed's right axis on either side of the entity
		/// position, and the one nearer the player is used. The far end adds 180 yaw, and both then
		/// add 90, so a player nearest endB gets yaw +270. When LieNormal is Sleep, the spot is the
		/// bounds centre moved 0.545 forward, and it is never mirrored. The result is converted to
		/// bed-local data.
		/// </summary>
		public void SelectLiePosition(
			Player      player,
			out Vector3 localOffset, out Vector3 localEuler,
			out bool    mirrored
		)
		{
			// The bounds centre is dropped to the entity's height; the bed branch replaces this
			// position with an end point.
			var boundsOfBed = GameObjectUtil.GetBounds(Entity.GO, false);
			var position    = boundsOfBed.center;
			position.y           = Entity.EGlobalPosition.y;
			var bedOrientation   = Entity.EGlobalOrientation;
			var beginning        = Entity.EGlobalPosition;
			var facet = Entity.Prototype.GetFacet<Facet>();
			if (facet.LieNormal != AnimatorNameHash.Sleep) { // it's a bed
				var endA = beginning + Entity.Transform.right * 0.65f;
				var endB = beginning - Entity.Transform.right * 0.65f;
				if ((player.EGlobalPosition - endA).sqrMagnitude < (player.EGlobalPosition - endB).sqrMagnitude) {
					position = endA;
				}
				else {
					bedOrientation += new UnityEngine.Vector3(0, 180, 0);
					position        = endB;
				}
	
				bedOrientation += new UnityEngine.Vector3(0, 90, 0);
				mirrored        = IsLyingMirrored(player, Entity);
			}
			else {
				position += Entity.Transform.forward * 0.545f;
				mirrored = false;
			}
			TransformHelper.GetLocalTransformData(
				Entity.EGlobalPosition, Entity.EGlobalOrientation, position, bedOrientation, out localOffset,
				out localEuler
			);
		}
		
		/// <summary>
		/// Reached through OnAliveStateChanged. It clears the resident without the locked fall that
		/// Leave starts.
		/// </summary>
		void OnPlayerAliveStateChanged(Player player)
		{
			SetupResidentLocal(player, false);
			Resident = Yuid.Empty;
		}

		/// <summary>
		/// Entering anchors the player, subscribes to alive-state changes and locks motion; leaving
		/// clears the anchor and unsubscribes. Both then do the game-object side.
		/// </summary>
		void SetupResidentLocal(Player resident, bool enter)
		{
			if (enter) {
				AnchorUtility.SetAnchorLocal(
					resident,
					this,
					this.Entity.EGlobalPosition, this.Entity.EGlobalOrientation,
					ResidentOffset, ResidentEuler
				);
				resident.Callbacks.OnAliveStateChanged += _onPlayerAliveStateChanged;

				resident.Motion.Type = MotionType.ANIMATION_LOCKED;
			}
			else {
				resident.Anchor = null;
				resident.Callbacks.OnAliveStateChanged -= _onPlayerAliveStateChanged;
			}
			SetupResidentGoLocal(resident, enter);
		}

		void SetupResidentGoLocal(Player resident, bool enter)
		{
			// Does nothing without a game object; OnGoAttached and IAnchor.OnPlayerGoAssigned
			// apply this later.
			if (resident.GO) {
				var facet = this.Entity.Prototype.GetFacet<Facet>();
				resident.Script.Controller.enabled = !enter;
				resident.Script.ModelSpecification.LyingOnBedCollider.SetActive(enter);
				
				var animator = resident.Script.Animations.Animator;
				animator.SetBool(facet.LieNormal, enter);
				if(facet.LieNormal != facet.LieMirrored)
					animator.SetBool(facet.LieMirrored, ResidentMirrorred);

				if (enter)
					AnchorUtility.SetAnchorLocalGo(resident,
						_anchorTransformCode, ResidentOffset, ResidentEuler);
				else
					AnchorUtility.ClearAnchorLocalGo(resident,
						this.Entity.EGlobalPosition, this.Entity.EGlobalOrientation,
						ResidentOffset, ResidentEuler);
				
				resident._LoadDataFromTransform();
			}
		}

		
		/// <summary>
		/// The player counts as mirrored when the signed angle around up, from the bed's forward to
		/// the player's offset from the bed bounds centre, is zero or more.
		/// </summary>
		static bool IsLyingMirrored(Player player, Entity bed)
		{
			Vector3 globalToBed     = bed.Orientation * Vector3.forward;
			Vector3 globalToPlayer  = player.EGlobalPosition - GameObjectUtil.GetBounds(bed.GO, true, g.Constant.MaskUnits).center;
			return CTools.AngleSigned(globalToBed, globalToPlayer, Vector3.up) >= 0;
		}

	}
}
