/*
 * Lets a player ride an animal entity. It records the rider, parents the rider's transform under a
 * synchronized anchor transform, gives network control of the animal to the rider's connection,
 * and from time to time decides whether the animal throws the rider. Mounting goes Enter →
 * SetupLocal → SetupMountLocalGo and SetupRiderLocalGo. Dismounting takes the same path with enter
 * false, through IAnchor.Leave or, when the rider ragdolls or changes alive state, through
 * _ForceDismountRiderLocal. A stored rider id is resolved in OnAddedToWorld or by a callback that
 * runs once a mass read ends. A successful throw roll broadcasts EvtMountActingUp and waits for
 * the "OnMishapEnd" animation event to decide whether the rider falls.
 */
using System;
using System.Collections.Generic;
using UdpKit;
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class MountModule : PermanentModuleBase, IAnchor
    {
        private const int BinaryFormatVersion = 0;
		public const string MountPointName = "RiderPosition";

		/// <summary>
		/// Once set, the fall timer restarts with a 10-second period instead of 20.
		/// </summary>
		private bool _shouldTryThrowRider;
		/// <summary>
		/// True from a successful throw roll until an end-of-mishap handler or SetupLocal clears
		/// it. While it is set, SimulateOwnerWhileMounted returns at once.
		/// </summary>
		private bool _throwingRider;
		public MountMotorState Motion;
		/// <summary>
		/// Id returned by AddSynchronizedTransform, with 0 meaning not yet registered. It is passed
		/// to rider._SetParentTransformId so the rider follows the anchor.
		/// </summary>
		private int _anchorTransformCode;
		/// <summary>
		/// Delegates built once in the constructor, so the same instances are added and removed in
		/// SetupLocal and SetRiderAsEntityController.
		/// </summary>
		private Action<Player> _onExternalDismountImpulse;
		private Action<Player> _onControlStateChanged;
		/// <summary>
		/// Counter rather than flag: each forbid adds 1 and each allow subtracts 1. Two forbids and
		/// one allow leave 1, which is still not mountable.
		/// </summary>
		private int _localTransientForbidMount;

		public MountModule()
		{
			_onExternalDismountImpulse = new Action<Player>(this._ForceDismountRiderLocal);
			_onControlStateChanged = new Action<Player>(this.OnControlStateChanged);

			Motion.SwimYOffset = -1.45f;
		}

		[global::EditorDisplayName("Mount")]
		[global::RequiresPrototypeClass(typeof(AnimalPrototype))]
		public new class Facet : EntityPrototypeFacet
		{
			public MoveTypeValues MovementSpeeds;
			public MoveTypeValues JumpHeights;
			public MoveTypeValues TurningSpeeds;

			public float GetMoveSpeed(MovementType mt)
			{
				return MovementSpeeds.GetValue(mt);
			}

			public float GetJumpHeight(MovementType mt)
			{
				return JumpHeights.GetValue(mt);
			}

			public float GetTurningSpeed(MovementType mt)
			{
				return TurningSpeeds.GetValue(mt);
			}

			public override void SetupInstance(Entity newObject)
			{
				MountModule module = new MountModule();
				module.Prototype = this;
				newObject.AddModule(module);
			}
		}

		/// <summary>
		/// WALK..GALLOP form the land range [0,3), and SWIM is 3. The underscore markers share
		/// numbers with real members, so a switch on the type sees them as those members.
		/// </summary>
		public enum MovementType
		{
			_BEGIN,
			_LAND_MOVE_TYPE_BEGIN = 0,
			WALK = 0,
			TROT = 1,
			GALLOP = 2,
			_LAND_MOVE_TYPE_END = 3,
			SWIM = 3,
			_END = 4,
			_COUNT = 4
		}

		[DataVersion(0)]
		public struct MoveTypeValues
		{
			public float Walk;
			public float Trot;
			public float Gallop;
			public float Swim;

			/// <summary>
			/// Any value outside the four cases is reported through CDebug.UnhandledCase, and 0 is
			/// returned.
			/// </summary>
			public float GetValue(MovementType mt)
			{
				switch (mt)
				{
					case MovementType.WALK:
						return Walk;
					case MovementType.TROT:
						return Trot;
					case MovementType.GALLOP:
						return Gallop;
					case MovementType.SWIM:
						return Swim;
				}

				CDebug.UnhandledCase(mt);
				return 0;
			}
		}
		
		public Facet Prototype { get; private set; }
		public Yuid RiderId { get; private set; }
		public CharacterController Controller { get; private set; }
		public Transform RiderBone { get; private set; }
		public Animal Animal { get; private set; }
		public Player Rider { get; private set; }
		public bool HoldingTight { get; set; }

		PassiveTimer _fallTimer = new PassiveTimer();

		/// <summary>
		/// Prototype is already set when the module came from Facet.SetupInstance; otherwise it is
		/// looked up on the entity's prototype. The direct cast throws if the entity is not an
		/// Animal.
		/// </summary>
		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
			if (Prototype == null)
			{
				Prototype = this.Entity.Prototype.GetFacet<Facet>();
			}

			this.Animal = (Animal)this.Entity;
		}

		/// <summary>
		/// Runs once, after the whole read, so every rider entity exists. Mounts whose Rider was
		/// already set, for example by OnAddedToWorld, are skipped.
		/// </summary>
		static void ResolveRiderAfterMassRead(ObjectReadContext context, object userdata)
		{
			var list = (List<Tuple<MountModule, Yuid>>)context.GetUserdata(kResolveListKey);
			for (int i = 0; i < list.Count; ++i)
			{
				var item = list[i];
				var mountModule = item._1;
				var riderUid = item._2;
				if (mountModule.Rider == null)
				{
					InitialRiderSetup(context.WorldContext, mountModule, riderUid);
				}
			}
		}
		
		/// <summary>
		/// The first call for a context creates the list and registers the end callback, so later
		/// mounts only add their entry and the callback runs once per context.
		/// </summary>
		static void RegisterEndMassReadCallback(ObjectReadContext context, MountModule mount)
		{
			var list = (List<Tuple<MountModule, Yuid>>)context.GetUserdata(kResolveListKey);
			if (list == null)
			{
				list = new List<Tuple<MountModule, Yuid>>();
				context.SetUserdata(kResolveListKey, list);
				context.RegisterMassReadEndCallback(new Callback<ObjectReadContext>(ResolveRiderAfterMassRead, null));
			}
			list.Add(Tuple.Create(mount, mount.RiderId));
		}

		static readonly object kResolveListKey = new object();
		
		/// <summary>
		/// If the id does not resolve to a Player, nothing changes and the mount keeps its RiderId.
		/// </summary>
		static void InitialRiderSetup(WorldData world, MountModule mount, Yuid riderUid)
		{
			var rider = world.GetEntity(riderUid) as Player;
			if (rider != null)
			{
				mount.SetRider(rider);
				mount.SetupLocal(rider, true);
				mount.Rider.Motion.Type = MotionType.MOUNTED;
			}
		}

		/// <summary>
		/// When no bone exists yet, a placeholder GameObject is made one unit above the entity.
		/// OnGoAttached later moves it under the real mount point.
		/// </summary>
		static readonly Func<object, Transform> GetAnchorTransform = (object selfUntyped) =>
		     {
		         var self = (MountModule)selfUntyped;
		         if (self.RiderBone == null)
		         {
		             self.RiderBone = new GameObject("DumymRiderBode" + self.Entity.Uid).transform;
		             self.RiderBone.position = self.Entity.Position + Vector3.up;
		         }

		         return self.RiderBone;
		     };

		/// <summary>
		/// On re-entry the existing code is rebound with SetSynchronizedTransform, so riders
		/// parented to that code stay valid.
		/// </summary>
		public override void OnAddedToWorld()
		{
			if (_anchorTransformCode != 0)
			{
				this.World.SetSynchronizedTransform(_anchorTransformCode, GetAnchorTransform, this);
			}
			else
			{
				_anchorTransformCode = this.World.AddSynchronizedTransform(GetAnchorTransform, this);
			}

			if (RiderId.IsValid)
			{
				InitialRiderSetup(this.World, this, RiderId);
			}

			HoldingTight = false;
		}

		/// <summary>
		/// An existing placeholder is parented to the mount point with zero local offset before
		/// RiderBone is replaced by the mount point. When a rider is stored, the mount and rider
		/// animator and parenting state are reapplied.
		/// </summary>
		public override void OnGoAttached()
		{
			var mountpoint = this.Entity.Transform.FindChildRecursive(MountPointName);
			if (RiderBone != null)
			{
				RiderBone.SetParent(mountpoint, false);
				RiderBone.localPosition = Vector3.zero;
				RiderBone.localRotation = Quaternion.identity;
			}

			this.RiderBone = mountpoint;
			this.Controller = this.Animal.Script.Controller;
			
			if (RiderId.IsValid)
			{
				SetupMountLocalGo(true);
				SetupRiderLocalGo(Rider, true);
			}
		}

		public override void OnRemovedFromWorld()
		{
			this.World.RemoveSynchronizedTransform(_anchorTransformCode);
		}

		/// <summary>
		/// On these three events a mounted rider is ragdolled with an impulse of 10 along the
		/// animal's right plus 3 up. The method returns false in every case.
		/// </summary>
		public override bool HandleEvent(string type, object data)
		{
			if (RiderId.IsValid)
			{
				if (type == "_int.disintegrate" ||
				    type == "_int.died" ||
				    type == "AnimalDeath")
				{
					Rider.EnableGrounder(true);
					WuEnterRagdoll.Fire(Rider,
						this.Entity.Transform.right * 10 + Vector3.up * 3, 0, true);
				}
			}

			return false;
		}

		/// <summary>
		/// With no animal game object, the placeholder bone is moved back one unit above the
		/// entity. A rider with a game object reloads from its parented transform; otherwise it is
		/// placed at the bone.
		/// </summary>
		public override void OnRelocateOrReorient()
		{
			var rider = Rider;
			if (rider != null)
			{
				if (this.Entity.GO == null && this.RiderBone != null)
				{
					RiderBone.position = this.Entity.Position + Vector3.up;
				}

				if (rider.GO != null)
				{
					rider._LoadDataFromTransform();
				}
				else
				{
					rider._SetGlobalPosition(RiderBone.position, false);
				}
			}
		}

		/// <summary>
		/// Resetting SpeedCategoryIndex to 0 before SetupLocal makes SetupRiderLocalGo push WALK to
		/// the rider's animator.
		/// </summary>
		public void Enter(Player rider)
		{
			SetRider(rider);
			Motion.SpeedCategoryIndex = 0;
			Animal.StopAnimal();
			Animal.CalmAnimal();
			SetupLocal(rider, true);
			rider.EnableGrounder(false);
			HoldingTight = false;
		}

		Entity IAnchor.Entity { get { return this.Entity; } }

		/// <summary>
		/// SetupLocal runs before SetRider(null) so the leaving player is unparented and
		/// unsubscribed while still known as the rider.
		/// </summary>
		void IAnchor.Leave(Player player)
		{
			SetupLocal(player, false);
			SetRider(null);
			player.EnableGrounder(true);
		}

		/// <summary>
		/// Only the current rider gets the anchor code, with zero local offset and a -90 degree
		/// yaw. Anyone else gets code 0 and false.
		/// </summary>
		public bool GetAnchTransform(Player player, out int code, out Vector3 position, out Vector3 euler)
		{
			if (player.Uid == RiderId)
			{
				code = _anchorTransformCode;
				position = MountedLocalPosition;
				euler = MountedLocalEulerAngles;
				return true;
			}

			code = 0;
			position = euler = new Vector3();
			return false;
		}

		void IAnchor.OnPlayerGoAssigned(Player player)
		{
			SetupRiderLocalGo(player, true);
		}

		/// <summary>
		/// Deferred half of SetRiderAsEntityController: it hands control over once the rider's
		/// connection exists.
		/// </summary>
		public void OnControlStateChanged(Player player)
		{
			if (player == Rider && player.ControllingConnection != null)
			{
				SetRiderAsEntityController(Rider, true);
			}
		}

		/// <summary>
		/// Expires the fall timer and makes later restarts use the 10-second period.
		/// </summary>
		public void CheckForRiderThrowAsap()
		{
			_fallTimer.Expire();
			_shouldTryThrowRider = true;
		}

		public static Vector3 MountedLocalPosition = new Vector3(0f, 0f, 0f);
		public static Vector3 MountedLocalEulerAngles = new Vector3(0f, -90, 0f);

		public void _SetCurrentlyMountable(bool mountable)
		{
			_localTransientForbidMount += mountable ? -1 : 1;
		}

		public bool IsCurrentlyMountable()
		{
			return _localTransientForbidMount <= 0;
		}

		void SetRider(Player rider)
		{
			this.Rider = rider;
			this.RiderId = rider != null ? rider.Uid : Yuid.Empty;
		}

		public bool IsMounted
		{
			get { return RiderId.IsValid; }
		}

		/// <summary>
		/// Pose is read before the parent id is cleared and written back as local values, so the
		/// rider keeps its place after unparenting. Motion is set to FREE_FALL even without a game
		/// object.
		/// </summary>
		public void _ForceDismountRiderLocal(Player player)
		{
			SetupLocal(player, false);
			if (player.GO != null)
			{
				var oldGlobal = player.Transform.position;
				var oldEulerAngles = player.Transform.eulerAngles;
				player._SetParentTransformId(0);
				player.Transform.localPosition = oldGlobal;
				player.Transform.eulerAngles = oldEulerAngles;

				player.Script.Animations.Animator.CrossFade("Idle", 0.2f);
			}
			player.Motion.Type = MotionType.FREE_FALL;
			SetRider(null);
		}

		public bool ShakingOff
		{
			get { return _throwingRider; }
		}
		
		/// <summary>
		/// The first timer runs 20 s, later ones 10 s. After expiry, with domestication 0.7 the
		/// throw chance is 0.3, but only while grounded, not invincible and moving. MishapType
		/// becomes 0.5 or 1 with equal odds. Every expired pass stops the timer so the next call
		/// restarts it.
		/// </summary>
		public void SimulateOwnerWhileMounted()
		{
			if (_throwingRider) return;

			if (_fallTimer.IsRunning() == false)
				_fallTimer.Start(_shouldTryThrowRider ? 10.0f : 20.0f);

			if (_fallTimer.HasExpired() == false)
				return;

			_shouldTryThrowRider = true;
			
			var dissatisfaction = 1.0f - Animal.GetDomesticationPercentage(RiderId);
			var isWalking = Motion.Type == MountMotionType.GROUNDED;

			if (isWalking && Rider.HasPassiveSkill(PlayerAttribute.INVINCIBLE) == false &&
			    UnityEngine.Random.value < dissatisfaction && Rider.TravelSpeed > 0)
			{
				var isBucking = UnityEngine.Random.value;
				isBucking = isBucking <= 0.5f ? 0.5f : 1;
				_throwingRider = true;

				CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
				var braking = MountMotor.BrakeFromGrounded(this, MountMotionType.BREAKING_BEFORE_THROW, true);

				new EvtMountActingUp()
				{
					MishapType = isBucking,
					bWithBreaking = braking
				}.Send(Animal.BoltScript, Bolt.EntityTargets.EveryoneElse);

				Animal.OnAnimationEvent += OnThrowRiderEnd;
			}

			_fallTimer.Stop();
		}
		
		/// <summary>
		/// Sent to everyone but the sender; Read must consume fields in the order Write emits them.
		/// </summary>
		class EvtMountActingUp : UnitScopedUnreliableEvent
		{
			public float MishapType;
			public bool bWithBreaking;

			public EvtMountActingUp()
			{
			}

			public override void Execute(Unit target)
			{
				var mount = target.GetModule<MountModule>();
				if (mount != null)
				{
					if (bWithBreaking)
						mount.Animal.Script.Animation.m_Animator.SetTrigger(AnimatorNameHash.PropagateEvent);

					mount.Animal.Script.Animation.m_Animator.SetFloat(AnimatorNameHash.IntepolationFactorZeroToOne,
						MishapType);
					if (mount.Rider != null)
					{
						if (mount.Rider.Script)
						{
							mount.Rider.Script.Animations.SetFloatParam(AnimatorNameHash.IntepolationFactorZeroToOne,
								MishapType);
						}
					}
				}
			}

			public override void Read(UdpPacket x)
			{
				MishapType = x.ReadFloat();
				bWithBreaking = x.ReadBool();
			}

			public override void Write(UdpPacket x)
			{
				x.WriteFloat(MishapType);
				x.WriteBool(bWithBreaking);
			}
		}

		/// <summary>
		/// Entering marks the player anchored, hands the animal to external control and subscribes
		/// the forced-dismount handler. Leaving reverses this and also drops any pending
		/// control-state handler. Both paths reset the throw state, so dismounting mid-throw clears
		/// _throwingRider.
		/// </summary>
		void SetupLocal(Player player, bool enter)
		{
			if (enter)
			{
				player.Anchor = this;
				Animal.ExternallyControlled = true;
				player.Callbacks.OnRagdollStateChanged += _onExternalDismountImpulse;
				player.Callbacks.OnAliveStateChanged += _onExternalDismountImpulse;
			}
			else
			{
				player.Anchor = null;
				Animal.ExternallyControlled = false;
				player.Callbacks.OnRagdollStateChanged -= _onExternalDismountImpulse;
				player.Callbacks.OnAliveStateChanged -= _onExternalDismountImpulse;
				player.OnControlStateChanged -= this._onControlStateChanged;
			}

			player._SetMovementHandledExternally(enter);
			_SetCurrentlyMountable(!enter);

			SetupMountLocalGo(enter);
			SetupRiderLocalGo(player, enter);

			_fallTimer.Stop();
			_throwingRider = false;
			_shouldTryThrowRider = false;
		}
		
		/// <summary>
		/// Reacts only to "OnMishapEnd" and unsubscribes itself. The rider stays if HoldingTight is
		/// true or a roll beats LoyaltyLevel/60; loyalty 30 gives 0.5. Otherwise the rider is
		/// ragdolled with a random horizontal impulse up to 15 plus 3 up, and the animal's AI is
		/// disabled for 10 seconds.
		/// </summary>
		static Action<Unit, string> OnThrowRiderEnd = (Unit self, string eventName) =>
		{
			if (eventName == "OnMishapEnd")
			{
				self.OnAnimationEvent -= OnThrowRiderEnd;
				var mount = self.GetModule<MountModule>();

				if (mount.HoldingTight || UnityEngine.Random.value < mount.Animal.LoyaltyLevel / 60.0f)
				{
					mount._throwingRider = false;
					mount.Motion.Type = MountMotionType.FREE_FALL;
				}
				else
				{
					if (mount.Rider != null)
					{
						mount.Rider.EnableGrounder(true);
						var impulseXz = UnityEngine.Random.insideUnitCircle * 15;
						WuEnterRagdoll.Fire(mount.Rider, new Vector3(impulseXz.x, 3, impulseXz.y), 0, true);
						mount.Rider.Script.Animations.SetFloatParam(AnimatorNameHash.MishapType, 0);
					}

					mount.Animal.Script.Animation.SetCurrentSpeedInAnimator();
					mount.Animal.DisableAIForSeconds(true, 10.0f);
				}
				mount.HoldingTight = false;
				CSingleton<YGUIIneractionHintManager>.Instance.ForceRefresh();
			}
		};

		/// <summary>
		/// Unlike the other handlers, this one reacts to the first animation event of any name.
		/// </summary>
		static Action<Unit, string> _OnMishapWithoutFallEnd = (Unit self, string eventName) =>
		  {
			  self.OnAnimationEvent -= _OnMishapWithoutFallEnd;
			  var mount = self.GetModule<MountModule>();
			  mount._throwingRider = false;
			  mount.Motion.Type = MountMotionType.FREE_FALL;
		  };

		/// <summary>
		/// Returns to FREE_FALL only if the mount is still REARING when the event arrives.
		/// </summary>
		public static Action<Unit, string> _OnRearEnd = (Unit self, string eventName) =>
		   {
			   if (eventName == "OnMishapEnd")
			   {
				   self.OnAnimationEvent -= _OnRearEnd;
				   var mount = self.GetModule<MountModule>();
				   if (mount.Motion.Type == MountMotionType.REARING)
					   mount.Motion.Type = MountMotionType.FREE_FALL;
			   }
		   };

		/// <summary>
		/// Leaving also clears Mishap and every speed flag and stops the animal.
		/// </summary>
		void SetupMountLocalGo(bool enter)
		{
			if (Animal.GO != null)
			{
				var animator = Animal.Script.Animation.m_Animator;
				animator.SetBool(AnimatorNameHash.Ridden, enter);
				animator.SetBool(AnimatorNameHash.Jump, false);
				animator.SetBool(AnimatorNameHash.Die, false);

				if (enter == false)
				{
					animator.SetBool(AnimatorNameHash.Mishap, false);

					SetSpeedCategoryToAnimator(Animal.Script.Animation.m_Animator, null);
					Animal.StopAnimal();
				}
			}
		}

		/// <summary>
		/// All three speed flags are cleared first, so at most one stays true. With null or SWIM
		/// none are set.
		/// </summary>
		public static void SetSpeedCategoryToAnimator(Animator animator, MovementType? type)
		{
		    int walk = AnimatorNameHash.SpeedWalking.ToInt();
		    int gallop = AnimatorNameHash.SpeedGalloping.ToInt();
		    int trot = AnimatorNameHash.SpeedTrotting.ToInt();
			animator.SetBool(walk, false);
			animator.SetBool(gallop, false);
			animator.SetBool(trot, false);

			if (type.HasValue && type != null)
			{
				switch (type.Value)
				{
					case MountModule.MovementType.WALK:
						animator.SetBool(walk, true);
						break;
					case MountModule.MovementType.GALLOP:
						animator.SetBool(gallop, true);
						break;
					case MountModule.MovementType.TROT:
						animator.SetBool(trot, true);
						break;
				}
			}
		}

		/// <summary>
		/// Parenting and animator changes need the rider's game object. The control handover runs
		/// whenever g.IsMaster is true, even without one.
		/// </summary>
		void SetupRiderLocalGo(Player rider, bool enter)
		{
			if (rider.GO != null)
			{
				if (enter)
				{
					rider._SetParentTransformId(_anchorTransformCode);
					rider.Transform.localPosition = MountedLocalPosition;
					rider.Transform.localEulerAngles = MountedLocalEulerAngles;
					SetSpeedCategoryToAnimator(rider.Script.Animations.Animator, (MovementType)Motion.SpeedCategoryIndex);
				}
				else
				{
					SetSpeedCategoryToAnimator(rider.Script.Animations.Animator, null);
					rider._SetParentTransformId(0);
				}

				rider.Script.Animations.SetBoolParam(AnimatorNameHash.Ridden, enter);
				rider._LoadDataFromTransform();
				rider.EnableGrounder(!enter);
			}

			if (g.IsMaster)
			{
				SetRiderAsEntityController(rider, enter);
			}
		}

		/// <summary>
		/// Does nothing when the animal has no Bolt script. If the rider has no connection yet,
		/// enabling waits on OnControlStateChanged, and disabling does nothing.
		/// </summary>
		private void SetRiderAsEntityController(Player rider, bool enable)
		{
			if (Animal.BoltScript)
			{
				if (enable)
				{
					if (rider.ControllingConnection != null)
						rider.ControllingConnection.AssumeControl(Animal.BoltScript);
					else
						rider.OnControlStateChanged += _onControlStateChanged;
				}
				else
				{
					if (rider.ControllingConnection != null)
						rider.ControllingConnection.RelinquishControl(Animal.BoltScript);
				}
			}
		}
	}
}
