namespace ylands
{
    /// <summary>
    /// LockModule, which can lock any application.
    /// For example(Right now the only use) it is used to lock avatar slots in EntityPieces.
    /// </summary>
    public interface ILockModule
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="ILockModule"/> is locked.
        /// </summary>
        bool IsLocked { get;}

        /// <summary>
        /// Gets the entity, which has this module attached.
        /// </summary>
        Entity Entity { get; }
    }
}
