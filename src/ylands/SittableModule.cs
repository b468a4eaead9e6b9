/*
 * Lets an entity seat several players at once. CanPerform asks SelectSeat for a free seat, and
 * ChangeWorldState goes through WuSitOnObject.Fire, which selects again and calls Enter. Each
 * occupant's uid and its seat pose, local to the entity, live in _residents, and setup methods
 * take an index into that list. The same synchronized-transform and dummy-anchor scheme as for
 * beds keeps seated players following the object. Removal swaps with the last entry, so indices
 * shift after anyone leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

#pragma warning disable 649

namespace ylands
{
	public class SittableModule : PermanentModuleBase, IAnchor
	{
		[EditorDisplayName("Sittable")]
		public class Facet : EntityPrototypeFacet
		{
			// defaults
			public bool FromFront = true;

			public bool FromBack;

			public bool FromLeft;

			public bool FromRight;
			
			public override void SetupInstance(Entity newObject)
			{
				newObject.AddModule(new SittableModule());
			}

			public override IEnumerable<YAction> ActionsListenedInEditor()
			{
				yield return ActSitOnObject.Instance;
			}
		}

		[AlternateTypeNames("SitAction")]
		public class ActSitOnObject : SingletonEntityActionBase<ActSitOnObject>
		{
			public const int EcOccupied = 1;
			public const int EcCorruptPlayerState = 2;

			public override void ChangeWorldState(ActionExecution ae)
			{
				var sittable = ae.Target.Entity.GetModule<SittableModule>();
				WuSitOnObject.Fire(sittable, ae.Player);
			}

			/// <summary>
			/// EcOccupied also comes back when no side is enabled, since SelectSeat then finds
			/// nothing. Unlike beds, the player's Anchor is not checked.
			/// </summary>
			public override int CanPerform(Player player, ActionTarget target)
			{
				var sittable = target.Entity.GetModule<SittableModule>();
				if (!sittable.SelectSeat(player, out Vector3 offset, out Vector3 euler))
					return EcOccupied;

				if (!player.CanMove)
					return EcCorruptPlayerState;
				
				return 0;
			}

			public override void OnResult_Local(int errorCode, Player player, ActionTarget target)
			{
				if (errorCode == EcOccupied)
					ylands.gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.somebodyElseIsUsingThat", false));
			}
		}
		
		const int BinaryFormatVersion = 1;
		
		int _anchorTransformCode;
		/// <summary>
		/// Order is not stable: Leave and the alive handler remove entries by swapping in the last
		/// one.
		/// </summary>
		private List<ResidentInfo> _residents = new List<ResidentInfo>();
		
		private Transform _dummyAnchor;

		System.Action<Player> _onPlayerAliveStateChanged;
		/// <summary>
		/// 0.25 is 0.5 squared, so pelvises closer than 0.5 horizontally block a seat.
		/// </summary>
		public const float NearestOtherPlayerSittingDistanceSq = 0.25f;

		public SittableModule()
		{
			_onPlayerAliveStateChanged = OnPlayerAliveStateChanged;
		}
		
		public override void OnAttach(ylands.Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
		}

		public override void OnAddedToWorld()
		{
			if(_anchorTransformCode != 0) {
				this.World.SetSynchronizedTransform(_anchorTransformCode, GetAnchorTransform, this);
			}
			else {
				_anchorTransformCode = this.World.AddSynchronizedTransform(GetAnchorTransform, this);
			}

			// Each restored resident is re-anchored using its own list index.
			for (int k = 0; k < _residents.Count; k++) {
				var p = this.Entity.World.GetEntity(_residents[k].Id) as Player;
				SetupResidentLocal(p, k, true);
			}
		}

		public override void OnGoAttached()
		{
			if (_dummyAnchor) {
				_dummyAnchor.parent        = this.Entity.Transform;
				_dummyAnchor.localPosition = Vector3.zero;
				_dummyAnchor.localRotation = Quaternion.identity;
			}

			for (int k = 0; k < _residents.Count; k++) {
				var p = this.Entity.World.GetEntity(_residents[k].Id) as Player;
				SetupResidentGoLocal(p, k, true);
			}
		}

		public override void OnRemovedFromWorld()
		{
			this.World.RemoveSynchronizedTransform(_anchorTransformCode);
		}

		public override bool HandleEvent(string type, object data)
		{
			if (type == "_int.disintegrate" || type == "_int.died" || type == "_int.died") {
				// k advances only when the count is unchanged. A leave that removed entry k swaps
				// the last resident into that slot, and that resident must then be handled too.
				for (int k = 0; k < _residents.Count;) {
					var p = this.Entity.World.GetEntity(_residents[k].Id) as Player;
					int n = _residents.Count;
					WuAnchorPlayer.Fire_Leave(p);
					if (n == _residents.Count)
						k++; // leaving may have removed a resident
				}
			}

			return false;
		}

		/// <summary>
		/// Static, so the same delegate can be removed. On the StandUp animation event it
		/// unsubscribes itself and re-enables the grounder that Enter disabled.
		/// </summary>
		static System.Action<Unit, string> OnStandUp = (playerUnit, eventName) =>
		{
			if (eventName == "StandUp") {
				var player = playerUnit as Player;
				player.OnAnimationEvent -= OnStandUp;
				player.EnableGrounder(true);
			}
		};

		public override void OnRelocateOrReorient()
		{
			foreach (var ri in _residents) {
				var p = g.World.GetEntity(ri.Id) as Player;
				// Players without a transform, or seats without one, are left as they are.
				if (p != null && p.Transform && this.Entity.Transform)
					p._LoadDataFromTransform();
			}
		}

		public override YAction SelectAction(Player player)
		{
			if (player.Motion.Type == MotionType.WALK && (Vector3.Angle(this.Entity.Transform.up, Vector3.up) < 15.0f))
				return ActSitOnObject.Instance;
			return null;
		}

		/// <summary>
		/// The new resident is appended, so its index is Count - 1. The grounder stays off until
		/// the StandUp event.
		/// </summary>
		public void Enter(Player player, Vector3 localPosition, Vector3 localEuler)
		{
			_residents.Add(new ResidentInfo {
				Id = player.Uid,
				LocalPosition = localPosition,
				LocalEuler = localEuler
			});

			SetupResidentLocal(player, _residents.Count - 1, true);
			player.EnableGrounder(false);

			player.OnAnimationEvent += OnStandUp;
		}

		public void Leave(Player player)
		{
			// An unknown player is ignored.
			int k = FindResidentIndex(player.Uid);
			if (k >= 0) {
				if (g.IsMaster) {
					WuSetPlayerState.Fire(player, new LockedPlayerState {
						OutType = MotionType.FREE_FALL,
						RemainingTime = 2.0f
					});
				}
				
				// Teardown runs before removal because SetupResidentGoLocal reads _residents[k].
				SetupResidentLocal(player, k, false);
				_residents.RemoveAtViaEndSwap(k);
			}
		}

		void IAnchor.OnPlayerGoAssigned(Player player)
		{
			var ri = FindResidentIndex(player.Uid);
			SetupResidentGoLocal(player, ri, true);
		}

		/// <summary>
		/// Same scheme as for beds: the entity transform, or a dummy created once at the entity's
		/// global pose.
		/// </summary>
		static readonly System.Func<object, Transform> GetAnchorTransform = (selfUntyped) =>
		{
			var self = (SittableModule)selfUntyped;
			if (self.Entity.Transform)
				return self.Entity.Transform;
			else {
				if (!self._dummyAnchor) {
					self._dummyAnchor = new GameObject("Sittable + " + self.Entity.Uid).transform;
					self._dummyAnchor.eulerAngles = self.Entity.EGlobalOrientation;
					self._dummyAnchor.position    = self.Entity.EGlobalPosition;
				}
				return self._dummyAnchor;
			}
		};

		/// <summary>
		/// Returns true with the seat pose only for a current resident.
		/// </summary>
		public bool GetAnchTransform(
			Player      player,
			out int     xformCode,
			out Vector3 position,
			out Vector3 euler
		)
		{
			var rx = FindResidentIndex(player.Uid);
			if (rx >= 0) {
				xformCode = _anchorTransformCode;
				position  = _residents[rx].LocalPosition;
				euler     = _residents[rx].LocalEuler;
				return true;
			}
			xformCode = 0;
			euler     = position = new Vector3();
			return false;
		}

		/// <summary>
		/// Removes the resident without the locked fall that Leave starts.
		/// </summary>
		void OnPlayerAliveStateChanged(Player player)
		{
			var ri = FindResidentIndex(player.Uid);
			if (ri >= 0) {
				SetupResidentLocal(player, ri, false);
				_residents.RemoveAtViaEndSwap(ri);
			}
		}

		/// <summary>
		/// Linear search; -1 when absent.
		/// </summary>
		int FindResidentIndex(Yuid residentUid)
		{
			for (int k = 0; k < _residents.Count; ++k) {
				if (_residents[k].Id == residentUid)
					return k;
			}

			return -1;
		}

		/// <summary>
		/// index must point at this resident in _residents on both paths, because the game-object
		/// setup reads it.
		/// </summary>
		void SetupResidentLocal(Player resident, int index, bool enter)
		{
			if (enter) {
				var ri = _residents[index];
				AnchorUtility.SetAnchorLocal(
					resident,
					this,
					this.Entity.EGlobalPosition, this.Entity.EGlobalOrientation,
					ri.LocalPosition, ri.LocalEuler
				);
				resident.Motion.Type = MotionType.ANIMATION_LOCKED;
				resident.Callbacks.OnAliveStateChanged += _onPlayerAliveStateChanged;
			}
			else {
				resident.Callbacks.OnAliveStateChanged -= _onPlayerAliveStateChanged;
				resident.Anchor = null;
			}
			SetupResidentGoLocal(resident, index, enter);
		}

		void SetupResidentGoLocal(Player resident, int index, bool enter)
		{
			// Does nothing without a game object; OnGoAttached and IAnchor.OnPlayerGoAssigned
			// apply this later.
			if (resident.GO) {
				resident.Script.Controller.enabled = !enter;
				resident.Script.ModelSpecification.SittingOnChairCollider.SetActive(enter);
				var animator = resident.Script.Animations.Animator;
				animator.SetBool(AnimatorNameHash.Chair, enter);

				var ri = _residents[index];
				if (enter)
					AnchorUtility.SetAnchorLocalGo(resident,
						_anchorTransformCode, ri.LocalPosition, ri.LocalEuler);
				else
					AnchorUtility.ClearAnchorLocalGo(resident,
						this.Entity.EGlobalPosition, this.Entity.EGlobalOrientation,
						ri.LocalPosition, ri.LocalEuler);
				
				resident._LoadDataFromTransform();
			}
		}

		struct ResidentInfo
		{
			public Yuid    Id;
			public Vector3 LocalPosition;
			public Vector3 LocalEuler;
		}

		/// <summary>
		/// Candidates sit around the bounds centre at ground height: front and back at horzD along
		/// forward, left and right at vertD along right. Unrotated bounds of 0.6 by 1.2 give horzD
		/// 0.55 and vertD 1.15. Back adds 180 yaw, left 270 and right 90. The free candidate
		/// nearest the player wins, converted to entity-local data.
		/// </summary>
		public bool SelectSeat(Player player, out Vector3 localPosition, out Vector3 localEuler)
		{
			var facet = Entity.Prototype.GetFacet<Facet>();
			
			var bnd = GetSeatBounds(Entity.GO);

			var position = bnd.center;
			position.y = Entity.EGlobalPosition.y;        // on the ground, not up in the air
			
			var orientation = Entity.EGlobalOrientation; // player looks to the object's supposed front
			var forward = Entity.Transform.forward;
			var right = Entity.Transform.right;
			var rotation = Entity.Transform.rotation;
			// Rotation is reset briefly so that bounds sizes follow the object's own axes, then
			// restored right after.
			Entity.Transform.rotation = Quaternion.identity;
			var bndUnrotated = GetSeatBounds(Entity.GO);
			Entity.Transform.rotation = rotation;
			var horzD = Mathf.Min(bndUnrotated.size.x, bndUnrotated.size.z) - 0.05f;
			var vertD = Mathf.Max(bndUnrotated.size.x, bndUnrotated.size.z) - 0.05f;

			float bestDist2 = float.MaxValue;

			Vector3 bestPosition = new Vector3();
			Vector3 bestEulerAngles = new Vector3();

			if (facet.FromFront)
				SelectSeat(player, position + forward * horzD, orientation, ref bestDist2, ref bestPosition, ref bestEulerAngles);
			if (facet.FromBack)
				SelectSeat(player, position - forward * horzD, orientation + new Vector3(0, 180, 0), ref bestDist2, ref bestPosition, ref bestEulerAngles);
			if (facet.FromLeft)
				SelectSeat(player, position - right * vertD, orientation + new Vector3(0, 270, 0), ref bestDist2, ref bestPosition, ref bestEulerAngles);
			if (facet.FromRight)
				SelectSeat(player, position + right * vertD, orientation + new Vector3(0, 90, 0), ref bestDist2, ref bestPosition, ref bestEulerAngles);

			// float.MaxValue is left only when no candidate was accepted.
			if (bestDist2 < float.MaxValue) {
				TransformHelper.GetLocalTransformData(
					Entity.EGlobalPosition, Entity.EGlobalOrientation, 
					bestPosition, 
					bestEulerAngles, 
					out localPosition, 
					out localEuler
				);
				return true;
			}

			localPosition = new Vector3();
			localEuler    = new Vector3();
			return false;
		}

		/// <summary>
		/// Keeps a candidate only when it is strictly nearer, so on a tie the earlier side wins in
		/// the order front, back, left, right.
		/// </summary>
		void SelectSeat(
			Player      player, 
			Vector3     position,      
			Vector3     eulerAngles,
			ref float   bestDist2,     
			ref Vector3 bestPosition,
			ref Vector3 bestEulerAngles
		) 
		{
			var playerDistSq = (player.EGlobalPosition - position).sqrMagnitude;
			if (playerDistSq < bestDist2 && CanSeatPlayerAt(position, eulerAngles)) {
				bestDist2 = playerDistSq;
				bestPosition = position;
				bestEulerAngles = eulerAngles;
			}
		}

		bool CanSeatPlayerAt(Vector3 position, Vector3 eulerAngles)
		{
			// The candidate pelvis is compared with each resident's pelvis in world space, using
			// horizontal squared distance only.
			var pelvis = GetSittingPlayerPelvis(position, eulerAngles);
			foreach (var resident in _residents) {
				Vector3 residentPosition, residentEuler;
				TransformHelper.ApplyLocalTransform(Entity.EGlobalPosition, Entity.EGlobalOrientation, resident.LocalPosition, resident.LocalEuler, out residentPosition, out residentEuler);
				var residentPelvis = GetSittingPlayerPelvis(residentPosition, residentEuler);
				if (VectorUtil.FlatDistanceSqr(pelvis, residentPelvis) < NearestOtherPlayerSittingDistanceSq)
					return false;
			}

			return true;
		}

		/// <summary>
		/// The point 0.5 behind the seat along its facing: facing +z at the origin gives (0, 0,
		/// -0.5).
		/// </summary>
		private static Vector3 GetSittingPlayerPelvis(Vector3 position, Vector3 eulerAngles) => 
			position - (Quaternion.Euler(eulerAngles) * Vector3.forward).normalized * 0.5f;

		static Bounds GetSeatBounds(GameObject seat)
		{
			const int LayerMask1 = 4;
			int ignoreLayers = LayerMask1 | g.Constant.MaskUnits;
			return GameObjectUtil.GetBounds(seat, true, ignoreLayers);
		}

		/// <summary>
		/// Equivalent to FindResidentIndex(player.Uid) &gt;= 0.
		/// </summary>
		public bool IsPlayerSitting(Player player)
		{
			foreach (var resident in _residents) {
				if (resident.Id == player.Uid)
					return true;
			}
			return false;
		}

		public bool IsAnyoneSitting() => _residents.Count > 0;
	}
}
