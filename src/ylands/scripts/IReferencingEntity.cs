using System.Collections.Generic;

namespace ylands.scripts
{
    /// <summary>
    /// Interface for objects referencing entities.
    /// </summary>
    public interface IReferencingEntity
    {
        /// <summary>
        /// Receives the resolved entity ids once loading is done.
        /// </summary>
        void AssignEntities(List<Yuid> uids);
    }
}
