/*
 * An effect target that yields its stored Position as the effect point and reports success, shifts
 * that position when the scenario is moved, and saves it in binary as a single Vector3.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{
    /// <summary>
    /// A fixed point in the world.
    /// </summary>
    [DefaultClass]
    [Script(Name = "Absolute position", Description = "")]
    public sealed class AbsolutePositionEffectTarget : EffectTarget
    {
        [Vector3Type(Type = Vector3Type.Position)]
        [Script(Name = "Position", Description = "")]
        public Vector3 Position;

        public AbsolutePositionEffectTarget()
        {
        }

        public AbsolutePositionEffectTarget(Vector3 position)
        {
            Position = position;
        }

        /// <summary>
        /// Both entities are ignored, so the point is the same on every call and success is always
        /// true.
        /// </summary>
        public override Vector3 GetRandomPoint(Entity triggerObject, Entity entity, out bool success)
        {
            success = true;
            return Position;
        }

        internal override void DeepMove(Vector3 offset)
        {
            Position += offset;
        }

        protected override void DoSerialize(BinarySerializer bs)
        {
            bs.Write(Position);
        }

        /// <summary>
        /// Version and css are unused, and the read always reports success.
        /// </summary>
        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            Position = bd.ReadVector3();
            return true;
        }
    }
}
