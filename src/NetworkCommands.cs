/*
 * Describes the network layout and object pooling for several command payloads. Each payload has a
 * data class and a matching `_Meta` class that implements `IFactory`. A static constructor on each
 * meta class builds one shared `Instance` and runs `InitMeta`, which sets the type id and storage
 * and property counts, registers typed network properties and creates the object pool. Data
 * objects pass that `Instance` to their base constructor, so the meta is fully set up before any
 * object uses it. Result setters clamp the incoming value, write it into the shared storage slot,
 * and report a change only when the stored value actually differs.
 */
using System;
using Bolt;
using UnityEngine;

/// <summary>
/// Meta for a command result that carries no data: zero storage slots and zero properties. It only
/// supplies type identity and pooled instances.
/// </summary>
class EmptyPlayerCommandResult_Meta : NetworkObj_Meta, IFactory {
	internal static EmptyPlayerCommandResult_Meta Instance;
	internal ObjectPool<EmptyPlayerCommandResult> _pool;
	/// <summary>
	/// Runs once, on first use of the type, so `Instance` is initialized before any caller can read
	/// it.
	/// </summary>
	static EmptyPlayerCommandResult_Meta() {
		EmptyPlayerCommandResult_Meta.Instance = new EmptyPlayerCommandResult_Meta();
		EmptyPlayerCommandResult_Meta.Instance.InitMeta();
	}
	public EmptyPlayerCommandResult_Meta() {
	}
	TypeId IFactory.TypeId {
		get {
			return base.TypeId;
		}
	}
	UniqueId IFactory.TypeKey {
		get {
			// Builds a new fixed 16-byte key on every call. The bytes are the same each time, so
			// the key stays stable for this type.
			return new UniqueId(49, 39, 15, 55, 255, 73, 197, 74, 190, 108, 172, 195, 157, 76, 26, 194);
		}
	}
	Type IFactory.TypeObject {
		get {
			return typeof(IEmptyPlayerCommandResult);
		}
	}
	/// <summary>
	/// The body is empty, so objects of this type get no extra per-object setup here.
	/// </summary>
	internal override void InitObject(NetworkObj obj, Offsets offsets) {
	}
	/// <summary>
	/// Sets the type id to 17 and declares one object with no storage or properties. An empty
	/// `Properties` array is set before `base.InitMeta` runs, and the pool is created last.
	/// </summary>
	internal override void InitMeta() {
		base.TypeId = new TypeId(17);
		base.CountStorage = 0;
		base.CountObjects = 1;
		base.CountProperties = 0;
		base.Properties = new NetworkPropertyInfo[0];
		base.InitMeta();
		_pool = new ObjectPool<EmptyPlayerCommandResult>();
	}
	/// <summary>
	/// Hands out an instance from the pool instead of always allocating a new one.
	/// </summary>
	object IFactory.Create() {
		return _pool.Get();
	}
	/// <summary>
	/// Gives an object back to the pool. The `as` cast means only `EmptyPlayerCommandResult`
	/// instances arrive as non-null.
	/// </summary>
	void IFactory.Return(object objToReturn) {
		_pool.Return(objToReturn as EmptyPlayerCommandResult);
	}
}
/// <summary>
/// Command input with no fields of its own. Passing `MountCommandInput_Meta.Instance` to the base
/// constructor triggers that meta's static constructor before the object is built.
/// </summary>
class MountCommandInput : NetworkCommand_Data, IMountCommandInput, INetworkCommandData {
	public MountCommandInput() : base(MountCommandInput_Meta.Instance) {
	}
}
/// <summary>
/// Meta for `MountCommandInput`. It follows the same pattern as the empty result meta, with type id
/// 18 and no properties.
/// </summary>
class MountCommandInput_Meta : NetworkObj_Meta, IFactory {
	internal static MountCommandInput_Meta Instance;
	internal ObjectPool<MountCommandInput> _pool;
	static MountCommandInput_Meta() {
		MountCommandInput_Meta.Instance = new MountCommandInput_Meta();
		MountCommandInput_Meta.Instance.InitMeta();
	}
	public MountCommandInput_Meta() {
	}
	TypeId IFactory.TypeId {
		get {
			return base.TypeId;
		}
	}
	UniqueId IFactory.TypeKey {
		get {
			return new UniqueId(165, 57, 98, 234, 3, 66, 144, 73, 128, 237, 235, 121, 51, 214, 43, 103);
		}
	}
	Type IFactory.TypeObject {
		get {
			return typeof(IMountCommandInput);
		}
	}
	internal override void InitObject(NetworkObj obj, Offsets offsets) {
	}
	internal override void InitMeta() {
		// Id 18 follows the 17 used by the empty result meta. Each meta in this file takes the
		// next number, up to 21.
		base.TypeId = new TypeId(18);
		base.CountStorage = 0;
		base.CountObjects = 1;
		base.CountProperties = 0;
		base.Properties = new NetworkPropertyInfo[0];
		base.InitMeta();
		_pool = new ObjectPool<MountCommandInput>();
	}
	object IFactory.Create() {
		return _pool.Get();
	}
	void IFactory.Return(object objToReturn) {
		_pool.Return(objToReturn as MountCommandInput);
	}
}
/// <summary>
/// Result payload with six values, each in its own storage slot. Slot `OffsetStorage + n` pairs
/// with property `OffsetProperties + n` for n from 0 to 5, matching the offsets registered in
/// `MountCommandResult_Meta.InitMeta`.
/// </summary>
class MountCommandResult : NetworkCommand_Data, IMountCommandResult, INetworkCommandData {
	public MountCommandResult() : base(MountCommandResult_Meta.Instance) {
	}
	public Vector3 Position {
		get {
			return base.Storage.Values[base.OffsetStorage].Vector3;
		}
		// Position is stored unclamped. A change is flagged only when `NetworkValue.Diff` reports
		// the new vector differs from the old one.
		set {
			Vector3 old = base.Storage.Values[base.OffsetStorage].Vector3;
			base.Storage.Values[base.OffsetStorage].Vector3 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties);
			}
		}
	}
	public Vector3 Velocity {
		get {
			return base.Storage.Values[base.OffsetStorage + 1].Vector3;
		}
		// Each axis is clamped to [-100, 100] before the comparison. If x is already stored as
		// 100, setting x to 150 clamps back to 100, so no change is reported.
		set {
			value.x = Mathf.Clamp(value.x, -100f, 100f);
			value.y = Mathf.Clamp(value.y, -100f, 100f);
			value.z = Mathf.Clamp(value.z, -100f, 100f);
			Vector3 old = base.Storage.Values[base.OffsetStorage + 1].Vector3;
			base.Storage.Values[base.OffsetStorage + 1].Vector3 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 1);
			}
		}
	}
	public float SwimHeight {
		get {
			return base.Storage.Values[base.OffsetStorage + 2].Float0;
		}
		// Clamped to [0, 256] first. A negative input becomes 0 and is compared as 0.
		set {
			value = Mathf.Clamp(value, 0f, 256f);
			float old = base.Storage.Values[base.OffsetStorage + 2].Float0;
			base.Storage.Values[base.OffsetStorage + 2].Float0 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 2);
			}
		}
	}
	public Vector3 Euler {
		get {
			return base.Storage.Values[base.OffsetStorage + 3].Vector3;
		}
		// Each angle component is clamped to [0, 360], not wrapped. For example, -10 becomes 0
		// rather than 350.
		set {
			value.x = Mathf.Clamp(value.x, 0f, 360f);
			value.y = Mathf.Clamp(value.y, 0f, 360f);
			value.z = Mathf.Clamp(value.z, 0f, 360f);
			Vector3 old = base.Storage.Values[base.OffsetStorage + 3].Vector3;
			base.Storage.Values[base.OffsetStorage + 3].Vector3 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 3);
			}
		}
	}
	public int SpeedCategoryIndex {
		get {
			return base.Storage.Values[base.OffsetStorage + 4].Int0;
		}
		// Clamped to the range 0 to 8 inclusive before storing, so 12 is stored as 8.
		set {
			value = Mathf.Clamp(value, 0, 8);
			int old = base.Storage.Values[base.OffsetStorage + 4].Int0;
			base.Storage.Values[base.OffsetStorage + 4].Int0 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 4);
			}
		}
	}
	public int MotionType {
		get {
			return base.Storage.Values[base.OffsetStorage + 5].Int0;
		}
		// Same 0 to 8 clamp as `SpeedCategoryIndex`, stored in slot 5 with property index 5.
		set {
			value = Mathf.Clamp(value, 0, 8);
			int old = base.Storage.Values[base.OffsetStorage + 5].Int0;
			base.Storage.Values[base.OffsetStorage + 5].Int0 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 5);
			}
		}
	}
}
/// <summary>
/// Meta for `MountCommandResult`. It registers six typed properties whose storage and property
/// offsets both run from 0 to 5.
/// </summary>
class MountCommandResult_Meta : NetworkObj_Meta, IFactory {
	internal static MountCommandResult_Meta Instance;
	internal ObjectPool<MountCommandResult> _pool;
	static MountCommandResult_Meta() {
		MountCommandResult_Meta.Instance = new MountCommandResult_Meta();
		MountCommandResult_Meta.Instance.InitMeta();
	}
	public MountCommandResult_Meta() {
	}
	TypeId IFactory.TypeId {
		get {
			return base.TypeId;
		}
	}
	UniqueId IFactory.TypeKey {
		get {
			return new UniqueId(75, 173, 155, 24, 5, 145, 106, 72, 129, 104, 220, 93, 249, 227, 209, 14);
		}
	}
	Type IFactory.TypeObject {
		get {
			return typeof(IMountCommandResult);
		}
	}
	internal override void InitObject(NetworkObj obj, Offsets offsets) {
	}
	internal override void InitMeta() {
		base.TypeId = new TypeId(19);
		// The six storage slots and six properties line up one to one with the six accessors in
		// `MountCommandResult`. The `Properties` array must hold six entries, because
		// `AddProperty` fills indexes 0 through 5.
		base.CountStorage = 6;
		base.CountObjects = 1;
		base.CountProperties = 6;
		base.Properties = new NetworkPropertyInfo[6];
		// Each property follows the same sequence: create it, point it back at this meta, set its
		// name, set its storage and property offsets, set its value settings, and register it with
		// `AddProperty`.
		NetworkProperty_Vector positionProperty = new NetworkProperty_Vector();
		positionProperty.PropertyMeta = (this);
		positionProperty.Settings_Property("Position", 1, -1073741824);
		positionProperty.Settings_Offsets(0, 0);
		// Position uses default float compression on all three axes, unlike the parameterized
		// settings used for the other vector properties.
		positionProperty.Settings_Vector(PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create(), false);
		positionProperty.Settings_Interpolation(0f, true);
		base.AddProperty(0, 0, positionProperty, -1);
		NetworkProperty_Vector velocityProperty = new NetworkProperty_Vector();
		velocityProperty.PropertyMeta = (this);
		velocityProperty.Settings_Property("Velocity", 1, -1073741824);
		velocityProperty.Settings_Offsets(1, 1);
		// Velocity uses the same compression settings on x, y and z.
		velocityProperty.Settings_Vector(PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), false);
		velocityProperty.Settings_Interpolation(0f, true);
		base.AddProperty(1, 0, velocityProperty, -1);
		NetworkProperty_Float swimHeightProperty = new NetworkProperty_Float();
		swimHeightProperty.PropertyMeta = (this);
		swimHeightProperty.Settings_Property("SwimHeight", 1, -1073741824);
		swimHeightProperty.Settings_Offsets(2, 2);
		swimHeightProperty.Settings_Float(PropertyFloatCompressionSettings.Create(16, 0f, 250f, 0.004f));
		swimHeightProperty.Settings_Interpolation(0f, true);
		base.AddProperty(2, 0, swimHeightProperty, -1);
		NetworkProperty_Vector eulerProperty = new NetworkProperty_Vector();
		eulerProperty.PropertyMeta = (this);
		eulerProperty.Settings_Property("Euler", 1, -1073741824);
		eulerProperty.Settings_Offsets(3, 3);
		// Euler also uses identical settings on each axis.
		eulerProperty.Settings_Vector(PropertyFloatCompressionSettings.Create(16, 0f, 181.8182f, 0.0055f), PropertyFloatCompressionSettings.Create(16, 0f, 181.8182f, 0.0055f), PropertyFloatCompressionSettings.Create(16, 0f, 181.8182f, 0.0055f), false);
		eulerProperty.Settings_Interpolation(0f, true);
		base.AddProperty(3, 0, eulerProperty, -1);
		NetworkProperty_Integer speedCategoryIndexProperty = new NetworkProperty_Integer();
		speedCategoryIndexProperty.PropertyMeta = (this);
		speedCategoryIndexProperty.Settings_Property("SpeedCategoryIndex", 1, -1073741824);
		speedCategoryIndexProperty.Settings_Offsets(4, 4);
		// The integer properties get compression settings but, unlike the vector and float
		// properties here, no interpolation settings.
		speedCategoryIndexProperty.Settings_Integer(PropertyIntCompressionSettings.Create(4, 0));
		base.AddProperty(4, 0, speedCategoryIndexProperty, -1);
		NetworkProperty_Integer motionTypeProperty = new NetworkProperty_Integer();
		motionTypeProperty.PropertyMeta = (this);
		motionTypeProperty.Settings_Property("MotionType", 1, -1073741824);
		motionTypeProperty.Settings_Offsets(5, 5);
		motionTypeProperty.Settings_Integer(PropertyIntCompressionSettings.Create(4, 0));
		base.AddProperty(5, 0, motionTypeProperty, -1);
		// Runs only after all six properties are added, followed by creation of the pool.
		base.InitMeta();
		_pool = new ObjectPool<MountCommandResult>();
	}
	/// <summary>
	/// Pooled creation of `MountCommandResult` objects.
	/// </summary>
	object IFactory.Create() {
		return _pool.Get();
	}
	/// <summary>
	/// Returns an object to the pool. Other types become null through the `as` cast.
	/// </summary>
	void IFactory.Return(object objToReturn) {
		_pool.Return(objToReturn as MountCommandResult);
	}
}
/// <summary>
/// Command input with no fields. Its base constructor pulls in `VehicleCommandInput_Meta.Instance`,
/// which has type id 20.
/// </summary>
class VehicleCommandInput : NetworkCommand_Data, IVehicleCommandInput, INetworkCommandData {
	public VehicleCommandInput() : base(VehicleCommandInput_Meta.Instance) {
	}
}
/// <summary>
/// Meta for `VehicleCommandInput`, with no storage and no properties.
/// </summary>
class VehicleCommandInput_Meta : NetworkObj_Meta, IFactory {
	internal static VehicleCommandInput_Meta Instance;
	internal ObjectPool<VehicleCommandInput> _pool;
	static VehicleCommandInput_Meta() {
		VehicleCommandInput_Meta.Instance = new VehicleCommandInput_Meta();
		VehicleCommandInput_Meta.Instance.InitMeta();
	}
	public VehicleCommandInput_Meta() {
	}
	TypeId IFactory.TypeId {
		get {
			return base.TypeId;
		}
	}
	UniqueId IFactory.TypeKey {
		get {
			return new UniqueId(211, 51, 137, 213, 208, 49, 86, 74, 150, 30, 69, 173, 126, 70, 197, 225);
		}
	}
	Type IFactory.TypeObject {
		get {
			return typeof(IVehicleCommandInput);
		}
	}
	internal override void InitObject(NetworkObj obj, Offsets offsets) {
	}
	/// <summary>
	/// Type id 20, with one object and zero storage and properties, followed by pool creation.
	/// </summary>
	internal override void InitMeta() {
		base.TypeId = new TypeId(20);
		base.CountStorage = 0;
		base.CountObjects = 1;
		base.CountProperties = 0;
		base.Properties = new NetworkPropertyInfo[0];
		base.InitMeta();
		_pool = new ObjectPool<VehicleCommandInput>();
	}
	object IFactory.Create() {
		return _pool.Get();
	}
	void IFactory.Return(object objToReturn) {
		_pool.Return(objToReturn as VehicleCommandInput);
	}
}
/// <summary>
/// Vehicle result payload. Its four values, in slots 0 to 3, match the first four of
/// `MountCommandResult`, with the same clamps and change checks; it has no speed category or motion
/// type.
/// </summary>
class VehicleCommandResult : NetworkCommand_Data, IVehicleCommandResult, INetworkCommandData {
	public VehicleCommandResult() : base(VehicleCommandResult_Meta.Instance) {
	}
	public Vector3 Position {
		get {
			return base.Storage.Values[base.OffsetStorage].Vector3;
		}
		set {
			Vector3 old = base.Storage.Values[base.OffsetStorage].Vector3;
			base.Storage.Values[base.OffsetStorage].Vector3 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties);
			}
		}
	}
	public Vector3 Velocity {
		get {
			return base.Storage.Values[base.OffsetStorage + 1].Vector3;
		}
		// Each axis is clamped to [-100, 100] before the change comparison.
		set {
			value.x = Mathf.Clamp(value.x, -100f, 100f);
			value.y = Mathf.Clamp(value.y, -100f, 100f);
			value.z = Mathf.Clamp(value.z, -100f, 100f);
			Vector3 old = base.Storage.Values[base.OffsetStorage + 1].Vector3;
			base.Storage.Values[base.OffsetStorage + 1].Vector3 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 1);
			}
		}
	}
	public float SwimHeight {
		get {
			return base.Storage.Values[base.OffsetStorage + 2].Float0;
		}
		// Clamped to [0, 256], so only in-range values are stored.
		set {
			value = Mathf.Clamp(value, 0f, 256f);
			float old = base.Storage.Values[base.OffsetStorage + 2].Float0;
			base.Storage.Values[base.OffsetStorage + 2].Float0 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 2);
			}
		}
	}
	public Vector3 Euler {
		get {
			return base.Storage.Values[base.OffsetStorage + 3].Vector3;
		}
		// Each component is clamped to [0, 360] without wrapping.
		set {
			value.x = Mathf.Clamp(value.x, 0f, 360f);
			value.y = Mathf.Clamp(value.y, 0f, 360f);
			value.z = Mathf.Clamp(value.z, 0f, 360f);
			Vector3 old = base.Storage.Values[base.OffsetStorage + 3].Vector3;
			base.Storage.Values[base.OffsetStorage + 3].Vector3 = (value);
			if (NetworkValue.Diff(old, value)) {
				base.Storage.PropertyChanged(base.OffsetProperties + 3);
			}
		}
	}
}
/// <summary>
/// Meta for `VehicleCommandResult`, with type id 21 and four registered properties.
/// </summary>
class VehicleCommandResult_Meta : NetworkObj_Meta, IFactory {
	internal static VehicleCommandResult_Meta Instance;
	internal ObjectPool<VehicleCommandResult> _pool;
	static VehicleCommandResult_Meta() {
		VehicleCommandResult_Meta.Instance = new VehicleCommandResult_Meta();
		VehicleCommandResult_Meta.Instance.InitMeta();
	}
	public VehicleCommandResult_Meta() {
	}
	TypeId IFactory.TypeId {
		get {
			return base.TypeId;
		}
	}
	UniqueId IFactory.TypeKey {
		get {
			return new UniqueId(211, 32, 37, 233, 94, 22, 217, 64, 181, 58, 189, 234, 145, 233, 1, 139);
		}
	}
	Type IFactory.TypeObject {
		get {
			return typeof(IVehicleCommandResult);
		}
	}
	internal override void InitObject(NetworkObj obj, Offsets offsets) {
	}
	internal override void InitMeta() {
		base.TypeId = new TypeId(21);
		// There are four slots and four properties, one per accessor in `VehicleCommandResult`.
		// The array size must match the highest `AddProperty` index plus one.
		base.CountStorage = 4;
		base.CountObjects = 1;
		base.CountProperties = 4;
		base.Properties = new NetworkPropertyInfo[4];
		// Settings mirror those in `MountCommandResult_Meta` for Position, Velocity, SwimHeight
		// and Euler.
		NetworkProperty_Vector positionProperty = new NetworkProperty_Vector();
		positionProperty.PropertyMeta = (this);
		positionProperty.Settings_Property("Position", 1, -1073741824);
		positionProperty.Settings_Offsets(0, 0);
		positionProperty.Settings_Vector(PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create(), PropertyFloatCompressionSettings.Create(), false);
		positionProperty.Settings_Interpolation(0f, true);
		base.AddProperty(0, 0, positionProperty, -1);
		NetworkProperty_Vector velocityProperty = new NetworkProperty_Vector();
		velocityProperty.PropertyMeta = (this);
		velocityProperty.Settings_Property("Velocity", 1, -1073741824);
		velocityProperty.Settings_Offsets(1, 1);
		velocityProperty.Settings_Vector(PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), PropertyFloatCompressionSettings.Create(16, 100f, 200f, 0.005f), false);
		velocityProperty.Settings_Interpolation(0f, true);
		base.AddProperty(1, 0, velocityProperty, -1);
		NetworkProperty_Float swimHeightProperty = new NetworkProperty_Float();
		swimHeightProperty.PropertyMeta = (this);
		swimHeightProperty.Settings_Property("SwimHeight", 1, -1073741824);
		swimHeightProperty.Settings_Offsets(2, 2);
		swimHeightProperty.Settings_Float(PropertyFloatCompressionSettings.Create(16, 0f, 250f, 0.004f));
		swimHeightProperty.Settings_Interpolation(0f, true);
		base.AddProperty(2, 0, swimHeightProperty, -1);
		NetworkProperty_Vector eulerProperty = new NetworkProperty_Vector();
		eulerProperty.PropertyMeta = (this);
		eulerProperty.Settings_Property("Euler", 1, -1073741824);
		eulerProperty.Settings_Offsets(3, 3);
		eulerProperty.Settings_Vector(PropertyFloatCompressionSettings.Create(16, 0f, 181.8182f, 0.0055f), PropertyFloatCompressionSettings.Create(16, 0f, 181.8182f, 0.0055f), PropertyFloatCompressionSettings.Create(16, 0f, 181.8182f, 0.0055f), false);
		eulerProperty.Settings_Interpolation(0f, true);
		base.AddProperty(3, 0, eulerProperty, -1);
		// Base initialization runs after all four properties are registered.
		base.InitMeta();
		_pool = new ObjectPool<VehicleCommandResult>();
	}
	/// <summary>
	/// Pooled creation of `VehicleCommandResult` objects.
	/// </summary>
	object IFactory.Create() {
		return _pool.Get();
	}
	/// <summary>
	/// Returns an object to the pool. A non-`VehicleCommandResult` argument becomes null through
	/// the `as` cast.
	/// </summary>
	void IFactory.Return(object objToReturn) {
		_pool.Return(objToReturn as VehicleCommandResult);
	}
}
