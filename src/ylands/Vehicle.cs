/*
 * A drivable vehicle entity that carries other entities on its surface and can have one
 * controlling player. Surface entities live in ObjectsOnSurface. StoreEntity and OnGOAssigned
 * parent their game objects under the vehicle script, and AddToWorld, RemoveFromWorld and ClearUid
 * pass through to them. The driver is held both as a player and as a uid, so the player can be
 * found again after a world add or a mass read. Enter and the IAnchor Leave run SetupLocal, which
 * switches the player's motion, parenting, animation, network control and GUI. The rider sits on a
 * synchronized transform whose code AddToWorld registers and whose transform GetAnchorTransform
 * supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands.gui;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
	//=============================================================================
	public class Vehicle : Unit, IAnchor
	{
		/// <summary>
		/// Property slots for the vehicle. _COUNT must stay last, because VehiclePrototype reports
		/// it as the property count.
		/// </summary>
		public enum VehicleProperties : Int32
		{
			HP,
			HP_MAX,
			OWNER_UID,

			_COUNT,
		}

		//===============================================================================================
		//###<< Variables Declaration >>###

		// so you can tell when movement started
		public System.Action OnForwardMovementStart = delegate {};
		/// <summary>
		/// Both actions start as empty delegates, so they can be invoked without a null check.
		/// VehicleScript subscribes its movement handlers to them while the model is attached.
		/// </summary>
		public System.Action OnMoveEnd = delegate {};
		
		/// <summary>
		/// SetControllingPlayer keeps this in step with ControllingPlayer. The uid lets AddToWorld
		/// and the mass-read callback find the player object again.
		/// </summary>
		public Yuid ControllingPlayerId	{get; private set;}
		public Player ControllingPlayer	{get; private set;}
		
		public UnityEngine.Vector2 FacingDirection = UnityEngine.Vector2.zero;

		/// <summary>
		/// Code of the synchronized transform that drivers are parented to. It is zero until
		/// AddToWorld registers one; later adds re-bind the same code.
		/// </summary>
		public int  AnchorTransformCode				{get; private set;}
		
		//---------------------------------------------------------------------------------------
		protected List<Entity>	_objectsOnTheVehicle = new List<Entity>();

		// 0 currently avilable
		// 1> not available
		// -1< force-available
		private int _localTransientForbidDrive;

		/// <summary>
		/// Filled lazily through the VehicleControls property, which asks the script to update
		/// controls while this is null.
		/// </summary>
		private VehicleControls _vehicleControls;

		//###<< Methods >>###

		//===============================================================================================
		public VehiclePrototype Prototype { get { return base.Prototype as VehiclePrototype; }	}
		public VehicleScript Script { get { return (VehicleScript)this._script; } }
		public void _SetCurrentlyAvailableToDrive(Boolean mountable)
		{
			// This is a counter, not a flag: each false adds one and each true removes one, so
			// calls must pair. For example, entering calls it with false (0 → 1, not available)
			// and leaving calls it with true (1 → 0, available again).
			this._localTransientForbidDrive += (mountable ? -1 : +1);
		}
		
		public Boolean IsCurrentlyAvailableToDrive()
		{
			// Zero or below means available. After an extra true call (-1), one more false call
			// still leaves it available (0).
			return this._localTransientForbidDrive <= 0;
		}

		public Boolean CanMove { get; set; }


		//===============================================================================================
		protected override void OnGOAssigned()
		{
			base.OnGOAssigned();
			
			if (this.ObjectsOnSurface.Count > 0)
			{
				for (int i = 0; i < this.ObjectsOnSurface.Count; i++)
				{
					// Each surface entity gets its game object before HookEntity reparents that
					// object under the script's Entities child.
					this.ObjectsOnSurface[i].UAssignGO();
					this.Script.HookEntity(this.ObjectsOnSurface[i]);
				}
			}

			// OnEntityAddedOnSurface runs in a second pass, after every surface entity is hooked.
			for (int i = 0; i < this.ObjectsOnSurface.Count; i++)
			{
				this.OnEntityAddedOnSurface(this.ObjectsOnSurface[i]);
			}
			
			// An anchor that existed before the game object, such as the placeholder from
			// GetAnchorTransform, is replaced by the script's anchor. Its children, e.g. a seated
			// driver, move to the new anchor with a zero local pose, and the placeholder is
			// destroyed.
			Transform charAnchor = this.Script.GetCharacterAnchor();
			if (!this.CharacterAnchor.IsNull())
			{
				while(this.CharacterAnchor.childCount > 0)
				{
					Transform child = this.CharacterAnchor.GetChild(0);
					child.SetParent(charAnchor, false);
					child.localPosition = UnityEngine.Vector3.zero;
					child.localRotation = UnityEngine.Quaternion.identity;
				}
				UnityEngine.Object.Destroy(this.CharacterAnchor.gameObject);
			}

			this.CharacterAnchor = charAnchor;
			
			// if I had a controling player
			if (this.ControllingPlayerId.IsValid)
			{
				// re-assign them as the driver
				this.Enter(this.ControllingPlayer);
			}
		}


		//===============================================================================================
		public static readonly System.Func<object, UnityEngine.Transform>
			GetAnchorTransform = (object selfUntyped) =>
		{
			// Acts as the synchronized-transform provider; the argument is the vehicle that
			// AddToWorld registered with it.
			var vehicle = (Vehicle)selfUntyped;
			// When no anchor exists yet (Unity's null check also treats a destroyed transform as
			// null), a placeholder object is created one unit above the vehicle position.
			// OnGOAssigned later moves its children to the real anchor and destroys it.
			if (vehicle.CharacterAnchor == null)
			{
				vehicle.CharacterAnchor =
					new GameObject("DumymRiderBode" + vehicle.Uid).transform;

				vehicle.CharacterAnchor.position =
					vehicle.Position + UnityEngine.Vector3.up;
			}

			return vehicle.CharacterAnchor;
		};
		//===============================================================================================
		//---
		public sealed override void AddToWorld(WorldData world, Entity storage)
		{
			// The storage-helper begin and end calls bracket the whole add, including the surface
			// entities and the driver lookup.
			var inStorageHelper = Entity.EntityStorageHelperBegin(world);
			
			this.AddUnitToWorld(world, storage);

			// Surface entities are added with this vehicle as their storage; null slots are
			// skipped.
			for(int i = 0; i < this.ObjectsOnSurface.Count; i++)
			{
				if (this.ObjectsOnSurface[i] != null)
				{
					EntityUtility.ConditionalAddToWorld(ObjectsOnSurface[i], this, world);
				}
			}
			
			//--- Switch from anchor-bound-mode (being picked up) to world-add mode
			if (AnchorTransformCode != 0)
			{
				// A non-zero code means a transform is already registered, so it is re-bound to
				// this vehicle instead of a second one being registered.
				World.SetSynchronizedTransform(
					AnchorTransformCode, GetAnchorTransform, this);
			}
			else
			{
				AnchorTransformCode = World.AddSynchronizedTransform(
					GetAnchorTransform, this);
			}
			
			// The stored driver uid is resolved in the new world. If no player is found, the cast
			// yields null and SetControllingPlayer resets the uid to Yuid.Empty.
			this.SetControllingPlayer(
				this.ControllingPlayerId.IsValid ? World.GetEntity(ControllingPlayerId) as Player : null);

			Entity.EntityStorageHelperEnd(this.World, inStorageHelper);
		}

		protected override void OnGORemoved()
		{
			base.OnGORemoved();
			// Cleared so that the next GetAnchorTransform or OnGOAssigned does not use the removed
			// object's transform.
			CharacterAnchor = null;
		}


		//===============================================================================================
		private static readonly object kResolveListKey = new object();
		private static void ResolveDriverAfterMassRead(
			ObjectReadContext context, object userdata)
		{
			// Runs when the mass read ends, so players read after their vehicle can be found.
			// Vehicles that already got a driver are left alone.
			var resolveList = context.GetUserdata(kResolveListKey)
				as List<Tuple<Vehicle, Yuid>>;
			
			for (int i = 0; i < resolveList.Count; i++)
			{
				var vehicle = resolveList[i]._1;
				var driverUid = resolveList[i]._2;
				
				if(vehicle.ControllingPlayer == null)
				{
					vehicle.SetControllingPlayer(
						context.WorldContext.GetEntity(driverUid) as Player);
				}
			}
		}
		
		private static void RegisterEndMassReadCallback(
			ObjectReadContext context, Vehicle vehicle)
		{
			// The first vehicle in a read context creates the list and registers the end callback.
			// Later vehicles only append, so the callback is registered once per context.
			var resolveList = context.GetUserdata(kResolveListKey)
				as List<Tuple<Vehicle, Yuid>>;
			
			if (resolveList == null)
			{
				resolveList = new List<Tuple<Vehicle, Yuid>>();
				
				context.SetUserdata(kResolveListKey, resolveList);
				context.RegisterMassReadEndCallback(
					new Callback<ObjectReadContext>(
						ResolveDriverAfterMassRead, null));
			}
			
			// The uid is captured now, because the driver itself may not have been read yet.
			resolveList.Add(Tuple.Create(vehicle, vehicle.ControllingPlayerId));
		}
		
		
		//===============================================================================================
		public override void RemoveFromWorld()
		{
			// A driver is released before the vehicle and its surface entities leave the world.
			if (this.ControllingPlayerId.IsValid) {
				CmdStopControllingVehicle.Fire(this);
			}

			for (Int32 i=0; i<this.ObjectsOnSurface.Count; i++)
			{
				if(this.ObjectsOnSurface[i] != null)
				{
					this.ObjectsOnSurface[i]._storage = null;
					this.ObjectsOnSurface[i].RemoveFromWorld();
				}
			}
			base.RemoveFromWorld();
			CharacterAnchor = null;
		}
		
		//===============================================================================================
		internal override void ClearUid()
		{
			base.ClearUid();
			
			// Surface entities lose their uids together with the vehicle.
			for (Int32 i=0; i<this.ObjectsOnSurface.Count; i++)
			{
				if(this.ObjectsOnSurface[i] != null)
				{
					this.ObjectsOnSurface[i].ClearUid();
				}
			}
		}



		//===============================================================================================
		public VehicleControls VehicleControls {
			get {
				// Asks the script to create controls only while none are set. The base
				// VehicleScript.UpdateVehicleControls is empty, so the result can still be null.
				if (_vehicleControls == null && this.Script != null)
				{
					Script.UpdateVehicleControls();
				}

				return _vehicleControls;
			}
			set { _vehicleControls = value; }
		}

		//===============================================================================================
		public virtual MovementFlag HandleMovement(FrameInput input, IDiscreteControls discreteControls)
		{
			if (this.VehicleControls == null)
				Script.UpdateVehicleControls();
			
			// Input mapping is delegated to the controls object; the base VehicleControls returns
			// NONE.
			return this.VehicleControls.InputToMovementFlags(input, discreteControls);
		}

		//===============================================================================================
		public override Boolean HandleEvent(String type, System.Object data)
		{
			// If it happens and I have a driver, we need to stop the controling!
			if (this.ControllingPlayer != null && g.IsMaster)
			{
				// The master handles these events by ending control; they then reach the base
				// handler as usual.
				if (type == "_int.disintegrate" ||
					type == "_int.died" ||
					type == "_int.zeroHp")
				{
					WuStopControllingVehicle.Fire(this, this.ControllingPlayer);
				}
			}
			
			return base.HandleEvent(type, data);
		}

		protected override void HandleDeath(DamageInstance fatalDamageInstance)
		{
			// Only the master replaces the vehicle; on other peers this override does nothing.
			if (g.IsMaster)
			{
				if (Prototype.CorpseChain != null)
				{
					// Static
					EntityVariantDescriptor variant = EntityUtility.GetVariantDescriptor(this);
					// The corpse uses the first link of the corpse chain and the vehicle's prefab
					// variant index, placed at the vehicle's current pose.
					Entity corpse = EntityUtility.CreateScLink(
						new SpawnChainBehaviorModule() {
							VisualIndex = variant.PrefabIndex,
							Link = this.Prototype.CorpseChain.Links[0]
						},
						Transform.position, Transform.rotation);
					
					// A custom name carries over to the corpse.
					if (NameTr != NameOrigin)
					{
						corpse.SetName(NameTr);
					}

					// The vehicle's game object and world entry are removed before the corpse is
					// spawned with Fall set.
					URemoveGO();
					RemoveFromWorld();
					
					g.SpawnStaticEntity(new SpawnJob(corpse) { Fall = true }, true);
				}
				else
				{
					URemoveGO();
					RemoveFromWorld();
				}
			}
		}

		//=====================================================================
		public static new Vehicle Create(
			AssetID assetID,
			UnityEngine.Vector3 position,
			UnityEngine.Quaternion orientation,
			EntityVariantDescriptor variant)
		{
			// The explicit cast throws InvalidCastException when the asset is some other kind of
			// prototype.
			VehiclePrototype proto = (VehiclePrototype) g.DB.GetEntity(assetID);

			return Create(proto, position, orientation, variant);
		}
		//=====================================================================
		public static Vehicle Create(
			VehiclePrototype vehicleProto,
			UnityEngine.Vector3 position,
			UnityEngine.Quaternion orientation,
			EntityVariantDescriptor variant)
		{
			// The requested prefab index is sanitized against the prototype before it is used to
			// index WorldPrefabs.
			Int32 prefIndex = EntityUtility.SanitizeEntityPrefabIndex(vehicleProto, variant.PrefabIndex, true);
			Vehicle vehicle = (Vehicle) Entity.Create(
				vehicleProto,
				position,
				orientation,
				vehicleProto.WorldPrefabs[prefIndex],
				new PrefabAdornments(),
				null,
				null,
				1f,
				default(Yuid));
			vehicle.Position = position;
			
			return vehicle;
		}


		//===============================================================================================
		protected override Entity.DeserializerArray GetDeserializers()
		{
			return Entity.DeserializerContainer<Vehicle>.Value;
		}

		/// <summary>
		/// A vehicle writes what a unit writes, so it reads it back the same way; boats read their own part after it.
		/// </summary>
		[BinaryDeserializerSinceVersion(26)]
		protected static void DeserializeVehicle(Entity a, BinaryDeserializer bu, ObjectReadContext context)
		{
			DeserializeUnit(a, bu, context);
		}


		//=====================================================================
		public List<Entity> ObjectsOnSurface
		{
			get { return _objectsOnTheVehicle; }
		}

		public Boolean CanStoreEntities
		{
			get { return true; }
		}

		public virtual void StoreEntity(Entity entityToStore)
		{
			// Storing an entity that is already on the surface does nothing.
			if (ObjectsOnSurface.Contains(entityToStore))
				return;

			// OnEntityAddedOnSurface runs after the entity is listed and anchored but before
			// SetStorage.
			ObjectsOnSurface.Add(entityToStore);
			entityToStore.Anchor = this;
			OnEntityAddedOnSurface(entityToStore);
			entityToStore.SetStorage(this, true);
			
			// Without a script there is no game object to hook into; OnGOAssigned hooks every
			// surface entity once the object arrives.
			if(this.Script != null)
			{
				if (entityToStore.GO == null)
				{
					entityToStore.UAssignGO();
				}
				Script.HookEntity(entityToStore);
			}
		}

		public override Boolean AllowPickingStoredItems()
		{
			return true;
		}

		//-------------------------------------------------------------------------------------
		protected override Type GetAttachedScriptType()
		{
			return typeof(VehicleScript);
		}

		//=====================================================================
		protected override void Initialize(EntityPrototype prototype, Boolean beingAlreadyInWorldIsOk = false)
		{
			base.Initialize(prototype, beingAlreadyInWorldIsOk);
			// Prefab defaults to the first world prefab, then the prototype's default parts are
			// appended to ObjectsOnSurface.
			Prefab = ((VehiclePrototype)prototype).WorldPrefabs[0];
			((VehiclePrototype)prototype).CreateDefaultSubEntities(this);
		}

		//=====================================================================
		public override float MoveSpeed
		{
			// The move speed is fixed; the cap comes from the prototype's MaxSpeed.
			get { return 7.0f; }
		}

		//=====================================================================
		public override float MaxMoveSpeed
		{
			get { return this.Prototype.MaxSpeed; }
		}

		//=====================================================================
		public override CharacterController CharacterController
		{
			get { return this.Script.Controller; }
		}

		//=====================================================================
		public override CActorWaterInteraction WaterInteraction
		{
			get { return null; }
		}

		//=====================================================================
		public override bool CanClimb
		{
			get { return false; }
		}
		//=====================================================================
		public override float MaxClimbHeight
		{
			get { return 0.0f; }
		}



		//===============================================================================================
		public void Enter(Player player)
		{
			this.SetControllingPlayer(player);
			this.SetupLocal(player, enter: true);
		}

		void SetControllingPlayer(Player player)
		{
			this.ControllingPlayer = player;
			// The id mirrors the player, and a null player clears it to Yuid.Empty. A previous
			// driver's anchor is not changed here.
			this.ControllingPlayerId = player != null ? player.Uid : Yuid.Empty;
			
			if (player != null)
				player.Anchor = this;
		}

		protected virtual void SetupLocal(Player player, Boolean enter)
		{
			if (enter)
			{
				// IGNORED_BY_ANIMALS goes up by 1 on enter and down by 1 on leave, so the two must
				// pair.
				player.ModBaseAttribute(PlayerAttribute.IGNORED_BY_ANIMALS, 1f);
				player.UsedVehicle = this;

				// The motor-state callbacks receive the state from before and after the type
				// change.
				PlayerMotorState oldMotionState = player.Motion;
				player.Motion.Type = MotionType.CONTROLLING_VEHICLE;
				PlayerMotor.DispatchMotorStateChangeCallbacks(
					player.Callbacks,
					ref oldMotionState,
					ref player.Motion);

				player.Anchor = this;
			}
			else
			{
				player.ModBaseAttribute(PlayerAttribute.IGNORED_BY_ANIMALS, -1f);
				player.Anchor = null;
				
				PlayerMotorState oldMotionState = player.Motion;
				player.Motion.Type = MotionType.FREE_FALL;
				PlayerMotor.DispatchMotorStateChangeCallbacks(
					player.Callbacks,
					ref oldMotionState,
					ref player.Motion);

				player.UsedVehicle = null;
				// Leaving also stops the vehicle from moving.
				this.CanMove = false;
			}

			// While driving, the player's own movement is handled externally and the vehicle
			// counts as not available to drive.
			player._SetMovementHandledExternally(enter);

			this._SetCurrentlyAvailableToDrive(!enter);

			this.SetupControllingPlayerLocalGO(player, enter);
		}

		void SetupControllingPlayerLocalGO(Player player, Boolean enter)
		{
			// The game-object part is skipped when the player has no object;
			// IAnchor.OnPlayerGoAssigned repeats it once one exists.
			if (player.GO)
			{
				if (enter)
				{
					// Parents the player to the synchronized anchor transform; parent id 0 on
					// leave detaches the player.
					player._SetParentTransformId(this.AnchorTransformCode);
					
					if (this.Script)
					{
						this.Script.StartControlAnimation(player);
					}

					player.Transform.localEulerAngles = Vector3.zero;
				}
				else
				{
					player._SetParentTransformId(0);
					player.Script.FollowDynamicObject.ResetDelta();
				}

				player.Script.Animations.SetBoolParam(AnimatorNameHash.ControlVehicle, enter);

				// Player data is reloaded from the transform after reparenting, and the grounder
				// stays off while driving.
				player._LoadDataFromTransform();
				player.EnableGrounder(!enter);
			}

			// Only the master moves network control of the vehicle's Bolt entity to or from the
			// driver's connection.
			if(g.IsMaster)
			{
				this.SetControllingPlayerAsEntityController(player, enter);
			}

			if (player.IsLocal)
			{
				CSingleton<YGUICanvas>.Instance.EnableVehicleControlMode(enter);

				// A failing hint is logged and does not abort the enter or leave; the hint is
				// requested in both directions.
				try
				{
					ylands.gui.g.YCanvasGUI.TutorialHintPanel.ShowHint("sailingFirstTime");
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}

		private void SetControllingPlayerAsEntityController(Player driver, Boolean enable)
		{
			if (this.BoltScript)
			{
				if(enable)
				{
					if (driver.ControllingConnection != null)
					{
						driver.ControllingConnection.AssumeControl(this.BoltScript);
					}
				}
				else if (driver.ControllingConnection != null)
				{
					driver.ControllingConnection.RelinquishControl(this.BoltScript);
				}
			}
		}

		Entity IAnchor.Entity => this;
		void IAnchor.Leave(Player player) {
			this.SetupLocal(player, enter: false);
			this.SetControllingPlayer(null);
		}

		void IAnchor.OnPlayerGoAssigned(Player player) {
			// Repeats only the game-object part of entering, for a driver whose object is created
			// after Enter.
			this.SetupControllingPlayerLocalGO(player, enter: true);
		}

		public Boolean GetAnchTransform(
			Player player,
			out Int32 code,
			out UnityEngine.Vector3 position,
			out UnityEngine.Vector3 euler)
		{
			// Only the driver gets the anchor code, with zero position and rotation offsets.
			// Anyone else gets code 0 and false.
			if (player.Uid == ControllingPlayerId)
			{
				code = this.AnchorTransformCode;
				position = default(Vector3);
				euler = default(Vector3);
				return true;
			}
			code = 0;
			euler = position = default(UnityEngine.Vector3);
			return false;
		}

		public Transform CharacterAnchor { get; private set; }

		public virtual bool CanBeControlledNow(ref string error) {
			// Only checks that nobody is driving; error is left unchanged.
			return (this.ControllingPlayer == null);
		}

		public virtual void OnEntityAddedOnSurface(Entity entity) {}

		public override bool RemoveStoredObject(Entity ownedObject) {
			// The entity is dropped from the surface list first, then the base removal supplies
			// the result.
			this.ObjectsOnSurface.Remove(ownedObject);
			return base.RemoveStoredObject(ownedObject);
		}
	}
}
