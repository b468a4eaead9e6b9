// Stand-in for the middleware's property descriptions (Bolt.NetworkProperty and its kinds,
// Bolt.NetworkPropertyInfo): where a property's value lives, and how it is written to a packet.
using UdpKit;
using UnityEngine;

namespace Bolt
{
    public abstract class NetworkProperty
    {
        public NetworkObj_Meta PropertyMeta;
        public string PropertyName;
        public int PropertyPriority;
        public int PropertyFilters;
        public int OffsetProperties;
        public int OffsetStorage;
        public MecanimMode MecanimMode;
        public MecanimDirection MecanimDirection;
        public float MecanimDamping;
        public int MecanimLayer;
        public float InterpolationSnapMagnitude;
        public bool Interpolate;

        public void Settings_Property(string name, int priority, int filters)
        {
            PropertyName = name;
            PropertyPriority = priority;
            PropertyFilters = filters;
        }

        public void Settings_Offsets(int properties, int storage)
        {
            OffsetProperties = properties;
            OffsetStorage = storage;
        }

        public void Settings_Mecanim(MecanimMode mode, MecanimDirection direction, float damping, int layer)
        {
            MecanimMode = mode;
            MecanimDirection = direction;
            MecanimDamping = damping;
            MecanimLayer = layer;
        }

        public void Settings_Interpolation(float snapMagnitude, bool interpolate)
        {
            InterpolationSnapMagnitude = snapMagnitude;
            Interpolate = interpolate;
        }

        internal abstract void Write(UdpPacket packet, ref NetworkValue value);
        internal abstract void Read(UdpPacket packet, ref NetworkValue value);

        /// <summary>Copies the animator parameter of the same name into the value; true when it changed.</summary>
        internal virtual bool PullMecanim(Animator animator, ref NetworkValue value) { return false; }

        /// <summary>Sets the animator parameter of the same name to the value, on a replica.</summary>
        internal virtual void PushMecanim(Animator animator, ref NetworkValue value) { }
    }

    public class NetworkProperty_Bool : NetworkProperty
    {
        internal override void Write(UdpPacket packet, ref NetworkValue value) { packet.WriteBool(value.Bool); }
        internal override void Read(UdpPacket packet, ref NetworkValue value) { value.Bool = packet.ReadBool(); }

        internal override bool PullMecanim(Animator animator, ref NetworkValue value)
        {
            bool old = value.Bool;
            value.Bool = animator.GetBool(PropertyName);
            return old != value.Bool;
        }

        internal override void PushMecanim(Animator animator, ref NetworkValue value) { animator.SetBool(PropertyName, value.Bool); }
    }

    public class NetworkProperty_Trigger : NetworkProperty
    {
        internal override void Write(UdpPacket packet, ref NetworkValue value) { packet.WriteInt(value.Int0); }
        internal override void Read(UdpPacket packet, ref NetworkValue value) { value.Int0 = packet.ReadInt(); }
    }

    public class NetworkProperty_Integer : NetworkProperty
    {
        public PropertyIntCompressionSettings Compression;
        public void Settings_Integer(PropertyIntCompressionSettings compression) { Compression = compression; }
        /// <summary>
        /// The Compression settings are ignored here and the whole 32-bit integer is written,
        /// unlike Bolt, which packs the value with these compression settings.
        /// </summary>
        internal override void Write(UdpPacket packet, ref NetworkValue value) { packet.WriteInt(value.Int0); }
        internal override void Read(UdpPacket packet, ref NetworkValue value) { value.Int0 = packet.ReadInt(); }

        internal override bool PullMecanim(Animator animator, ref NetworkValue value)
        {
            int old = value.Int0;
            value.Int0 = animator.GetInteger(PropertyName);
            return old != value.Int0;
        }

        internal override void PushMecanim(Animator animator, ref NetworkValue value) { animator.SetInteger(PropertyName, value.Int0); }
    }

    public class NetworkProperty_Float : NetworkProperty
    {
        public PropertyFloatCompressionSettings Compression;
        public PropertyFloatSettings Settings;
        public void Settings_Float(PropertyFloatCompressionSettings compression) { Compression = compression; }
        public void Settings_Float(PropertyFloatSettings settings) { Settings = settings; }
        /// <summary>
        /// The Compression settings are ignored here and the whole 32-bit float is written, unlike
        /// Bolt, which packs the value with these compression settings.
        /// </summary>
        internal override void Write(UdpPacket packet, ref NetworkValue value) { packet.WriteFloat(value.Float0); }
        internal override void Read(UdpPacket packet, ref NetworkValue value) { value.Float0 = packet.ReadFloat(); }

        internal override bool PullMecanim(Animator animator, ref NetworkValue value)
        {
            float old = value.Float0;
            value.Float0 = animator.GetFloat(PropertyName);
            return old != value.Float0;
        }

        internal override void PushMecanim(Animator animator, ref NetworkValue value) { animator.SetFloat(PropertyName, value.Float0); }
    }

    public class NetworkProperty_Vector : NetworkProperty
    {
        public PropertyVectorCompressionSettings Compression;
        public bool StrictComparison;

        public void Settings_Vector(PropertyFloatCompressionSettings x, PropertyFloatCompressionSettings y, PropertyFloatCompressionSettings z, bool strictComparison)
        {
            Compression = PropertyVectorCompressionSettings.Create(x, y, z);
            StrictComparison = strictComparison;
        }

        /// <summary>
        /// The Compression settings are ignored here and all three components are written as full
        /// floats, unlike Bolt, which packs each axis with its compression settings.
        /// </summary>
        internal override void Write(UdpPacket packet, ref NetworkValue value) { packet.WriteVector3(value.Vector3); }
        internal override void Read(UdpPacket packet, ref NetworkValue value) { value.Vector3 = packet.ReadVector3(); }
    }

    public class NetworkProperty_Transform : NetworkProperty_Vector
    {
        public TransformSpaces Space;
        public PropertyQuaternionCompression RotationCompression;
        public bool StrictRotation;

        public void Settings_Space(TransformSpaces space) { Space = space; }

        public void Settings_Quaternion(PropertyFloatCompressionSettings compression, bool strictComparison)
        {
            RotationCompression = PropertyQuaternionCompression.Create(compression);
            StrictRotation = strictComparison;
        }

        internal override void Write(UdpPacket packet, ref NetworkValue value)
        {
            NetworkTransform nt = value.Transform;
            bool world = Space == TransformSpaces.World;
            packet.WriteVector3(nt == null || nt.Simulate == null ? value.Vector3 : world ? nt.Simulate.position : nt.Simulate.localPosition);
            packet.WriteQuaternion(nt == null || nt.Simulate == null ? value.Quaternion : world ? nt.Simulate.rotation : nt.Simulate.localRotation);
        }

        internal override void Read(UdpPacket packet, ref NetworkValue value)
        {
            value.Vector3 = packet.ReadVector3();
            value.Quaternion = packet.ReadQuaternion();
            NetworkTransform nt = value.Transform;
            if (nt == null || nt.Simulate == null)
                return;
            if (Space == TransformSpaces.World)
            {
                nt.Simulate.position = value.Vector3;
                nt.Simulate.rotation = value.Quaternion;
            }
            else
            {
                nt.Simulate.localPosition = value.Vector3;
                nt.Simulate.localRotation = value.Quaternion;
            }
        }
    }

    public class NetworkProperty_ProtocolToken : NetworkProperty
    {
        internal override void Write(UdpPacket packet, ref NetworkValue value) { Factory.WriteToken(packet, value.ProtocolToken); }
        internal override void Read(UdpPacket packet, ref NetworkValue value) { value.ProtocolToken = Factory.ReadToken(packet); }
    }

    public struct NetworkPropertyInfo
    {
        public NetworkProperty Property;
        public int OffsetObjects;
        public string Path;
        public int ArrayIndex;
    }
}
