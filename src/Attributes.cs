/*
 * Marker attributes that carry no data and steer serialization. PersistenceUtil checks
 * HandleAsSealed to turn off dynamic handling, and checks the field attributes to decide which
 * fields GetAutoSerializedFields picks.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using DBG = UnityEngine.Debug;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
public sealed class HandleAsSealedAttribute : Attribute
{
    public HandleAsSealedAttribute() { }
}

[AttributeUsage(
    AttributeTargets.Field
    )]
public sealed class AutoSerializeAttribute : Attribute
{
    public AutoSerializeAttribute() { }
}


[AttributeUsage(
    AttributeTargets.Field
    )]
public sealed class NoAutoSerializeAttribute : Attribute
{
    public NoAutoSerializeAttribute() { }
}

[AttributeUsage(
    AttributeTargets.Field,
    AllowMultiple = true)]
public abstract class SerializationBindingAttribute : RecursiveAttributeBase
{
    protected SerializationBindingAttribute() {}
}
