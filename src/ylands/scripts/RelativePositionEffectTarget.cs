using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{
    /// <summary>
    /// A point offset from the entity the action works on, in world axes or in the entity's own.
    /// </summary>
    [Script(Name = "Relative position", Description = "")]
    public sealed class RelativePositionEffectTarget : EffectTarget
    {
        [Vector3Type(Type = Vector3Type.Dimension)]
        [Script(Name = "Offset", Description = "")]
        public Vector3 Offset;

        [Script(Name = "Local coordinate system", Description = "Offset is turned with the entity")]
        public bool LocalCoordinateSystem;

        public RelativePositionEffectTarget()
        {
        }

        public override Vector3 GetRandomPoint(Entity triggerObject, Entity entity, out bool success)
        {
            success = entity != null;
            if (!success)
            {
                return Vector3.zero;
            }
            return entity.Position + (LocalCoordinateSystem ? entity.Orientation * Offset : Offset);
        }

        /// <summary>
        /// The point moves with its entity, so there is nothing to move here.
        /// </summary>
        internal override void DeepMove(Vector3 offset)
        {
        }

        protected override void DoSerialize(BinarySerializer bs)
        {
            bs.Write(Offset);
            bs.Write(LocalCoordinateSystem);
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            Offset = bd.ReadVector3();
            LocalCoordinateSystem = bd.ReadBool();
            return true;
        }
    }
}
