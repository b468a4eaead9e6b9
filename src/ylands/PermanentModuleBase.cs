namespace ylands
{
    /// <summary>
    /// A module that a prototype facet gives every instance. It owns a run of the entity's
    /// property slots, which the entity saves and replicates, and reads them by local index.
    /// </summary>
    public abstract class PermanentModuleBase : EntityModule
    {
        public Entity Entity { get; protected set; }

        public WorldData World
        {
            get { return Entity.World; }
        }

        /// <summary>
        /// Index of this module's first slot in the entity's property buffer.
        /// </summary>
        protected int _propertyBufferOffset;

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset);
        }

        /// <summary>
        /// Takes propertyCount slots from the running offset.
        /// </summary>
        protected void _SetParentAndPropertyBufferOffset(Entity parent, ref int propertyBufferOffset, int propertyCount = 0)
        {
            Entity = parent;
            _propertyBufferOffset = propertyBufferOffset;
            propertyBufferOffset += propertyCount;
        }

        protected float GetProperty(int index)
        {
            return Entity._GetProperty(_propertyBufferOffset + index);
        }

        protected void SetProperty(int index, float value)
        {
            Entity._SetProperty(_propertyBufferOffset + index, value);
        }

        /// <summary>
        /// Drops the module from an entity whose prototype no longer has the facet that made it;
        /// its propertyCount slots stay unused. Returns true when it was dropped.
        /// </summary>
        protected bool RemoveModuleIfObsolete<TFacet>(int propertyCount) where TFacet : EntityPrototypeFacet
        {
            if (Entity.Prototype.GetFacet<TFacet>() != null)
                return false;

            Entity.RemoveModule(this);
            return true;
        }
    }
}
