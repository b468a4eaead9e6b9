using UnityEngine;

namespace ylands.scripts
{
    /// <summary>
    /// Where an action puts its effect (for example where a clone appears).
    /// </summary>
    public abstract class EffectTarget : NotSealedClassSeriazable<EffectTarget>
    {
        protected EffectTarget() : base()
        {
        }

        /// <summary>
        /// A point for the effect on the given entity, triggered by triggerObject; success is false
        /// when there is none.
        /// </summary>
        public abstract Vector3 GetRandomPoint(Entity triggerObject, Entity entity, out bool success);

        /// <summary>
        /// Moves the world positions the target holds by the offset.
        /// </summary>
        internal abstract void DeepMove(Vector3 offset);
    }
}
