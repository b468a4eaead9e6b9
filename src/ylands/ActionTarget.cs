/*
 * Describes what an action aims at: nothing, an entity, or a precise position with orientation.
 * Each constructor sets exactly one kind and only the fields that kind uses, so callers check the
 * Is properties before reading Entity or the precise pose.
 */
using UnityEngine;

namespace ylands
{
    public class ActionTarget
    {
        public readonly Entity m_Entity;

        public readonly Quaternion m_Orientation;

        public readonly Vector3 m_Position;

        public readonly ActionTargetFlags m_Type;

        /// <summary>
        /// Shared instance for target-less actions; the private constructor prevents any other
        /// unspecified targets from being made.
        /// </summary>
        static public readonly ActionTarget Unspecified = new ActionTarget();

        ActionTarget()
        {
            m_Type = ActionTargetFlags.UNSPECIFIED;
        }

        public ActionTarget(Entity entity)
        {
            m_Type = ActionTargetFlags.ENTITY;
            m_Entity = entity;
        }

        public ActionTarget(Vector3 position, Quaternion orientation)
        {
            m_Type = ActionTargetFlags.PRECISE;
            m_Position = position;
            m_Orientation = orientation;
        }

        public ActionTargetFlags TargetType => m_Type;

        public Entity Entity => m_Entity;

        public Vector3 PrecisePosition => m_Position;

        public Quaternion PreciseOrientation => m_Orientation;

        public bool IsPrecise => m_Type == ActionTargetFlags.PRECISE;

        public bool IsUnspecified => m_Type == ActionTargetFlags.UNSPECIFIED;

        public bool IsEntity => m_Type == ActionTargetFlags.ENTITY;
    }
}
