using System.Collections.Generic;

namespace ylands.scripts
{
    /// <summary>
    /// Interface for referencing Gamelogic GameLogic Objects.
    /// </summary>
    public interface IReferencingEglo
    {
        /// <summary>
        /// Used by the IAssignMeLaterScripts interface to link the former loaded Gamelogic Object to the referencing script
        /// </summary>
        /// <param name="eglos"></param>
        void AssignEditGameLogicObjects(List<EditGameLogicObject> eglos);
    }
}
