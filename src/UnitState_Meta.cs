/*
 * Builds a layout with a single Transform property in three storage slots, set up once by the
 * static constructor. It serves pooled UnitState objects through IFactory under type id 8 and the
 * IUnitState interface.
 */
using Bolt;

internal class UnitState_Meta : Bolt.NetworkState_Meta, Bolt.ISerializerFactory, Bolt.IFactory
{
  internal static UnitState_Meta Instance;
  internal Bolt.ObjectPool<UnitState> _pool;
  static UnitState_Meta()
  {
    Instance = new UnitState_Meta();
    Instance.InitMeta();
  }
  public UnitState_Meta()
  {
  }
  Bolt.TypeId IFactory.TypeId
  {
    get
    {
      return TypeId;
    }
  }
  /// <summary>
  /// Uses the same fixed-bytes pattern as HorseState_Meta with different bytes, so the two
  /// factories have distinct keys.
  /// </summary>
  Bolt.UniqueId IFactory.TypeKey
  {
    get
    {
      return new Bolt.UniqueId(13, 131, 101, 105, 209, 38, 152, 64, 175, 83, 132, 171, 137, 229, 28, 46);
    }
  }
  System.Type IFactory.TypeObject
  {
    get
    {
      return typeof(IUnitState);
    }
  }
  internal override void InitObject(Bolt.NetworkObj obj, Bolt.NetworkObj_Meta.Offsets offsets)
  {
  }
  internal override void InitMeta()
  {
    TypeId = new Bolt.TypeId(8);
    // The lone Transform takes three slots, which matches the animal states starting their next
    // field at slot 3.
    CountStorage = 3;
    CountObjects = 1;
    CountProperties = 1;
    Properties = new Bolt.NetworkPropertyInfo[1];
    // One bit is enough to number a single property, index 0.
    PropertyIdBits = 1;
    PacketMaxBits = 512;
    PacketMaxProperties = 16;
    PacketMaxPropertiesBits = 5;
    InstantiationPositionCompression = Bolt.PropertyVectorCompressionSettings.Create(Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create());
    InstantiationRotationCompression = Bolt.PropertyQuaternionCompression.Create(Bolt.PropertyFloatCompressionSettings.Create());
    Bolt.NetworkProperty_Transform transformProperty = new Bolt.NetworkProperty_Transform();
    transformProperty.PropertyMeta = this;
    transformProperty.Settings_Property("Transform", 1, 1073741824);
    transformProperty.Settings_Offsets(0, 0);
    transformProperty.Settings_Space(Bolt.TransformSpaces.Local);
    transformProperty.Settings_Vector(Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), Bolt.PropertyFloatCompressionSettings.Create(), false);
    transformProperty.Settings_Quaternion(Bolt.PropertyFloatCompressionSettings.Create(), false);
    transformProperty.Settings_Interpolation(10, true);
    AddProperty(0, 0, transformProperty, -1);
    // As in HorseState_Meta, base.InitMeta runs after the property is added, and the pool is
    // created after that.
    base.InitMeta();
    _pool = new Bolt.ObjectPool<UnitState>();
  }
  object IFactory.Create()
  {
    return _pool.Get();
  }
  /// <summary>
  /// Anything that is not a UnitState is passed on as null.
  /// </summary>
  void IFactory.Return(object objToReturn)
  {
    _pool.Return(objToReturn as UnitState);
  }
}
