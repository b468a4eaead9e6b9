namespace ylands
{
    /// <summary>
    /// Lockable module is basically an interface, which can possess lock module.
    /// </summary>
    public interface ILockableModule
    {
        /// <summary>
        /// Gets a value indicating whether this instance can be locked with lock module.
        /// </summary>
        bool CanLock { get;}

        /// <summary>
        /// Gets the lock instance, which can control the state of this module.
        /// </summary>
        ILockModule Lock { get; }

        /// <summary>
        /// Assigns the lock module.
        /// </summary>
        /// <param name="lockModule">The lock module.</param>
        void AssignLock(ILockModule lockModule);
    }
}
