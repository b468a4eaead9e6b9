namespace ylands
{
    /// <summary>
    /// Interface for joints collector / structure.
    /// </summary>
    public interface IJointDataStructure
    {
        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        bool Empty { get; }

        /// <summary>
        /// Adds the specified joint.
        /// </summary>
        void Add(CaveJoint joint);

        /// <summary>
        /// Gets the next and removes joint from collection.
        /// </summary>
        CaveJoint GetAndRemoveNext();
    }
}
