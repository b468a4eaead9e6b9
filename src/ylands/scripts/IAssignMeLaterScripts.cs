using System.Collections.Generic;

namespace ylands.scripts
{
    /// <summary>
    /// Interface for deserialize helper which collects all not deserialized scripts out of the a level, so it knows the transform order of the level.
    /// </summary>
    public interface IAssignMeLaterScripts
    {
        /// <summary>
        /// Assign this referencing script when all scripts are deserialized
        /// </summary>
        /// <param name="referencingEglo">The referencing script</param>
        /// <param name="uid">The Yasp-Uid of the script which should be assigned</param>
        void AssignMeLater(IReferencingEglo referencingEglo, Suid uid);

        /// <summary>
        /// Assign this referencing script when all scripts are deserialized
        /// </summary>
        /// <param name="referencingEglo">The referencing script</param>
        /// <param name="uids">The Yasp-Uids of the script which should be assigned</param>
        void AssignMeLater(IReferencingEglo referencingEglo, List<Suid> uids);

        /// <summary>
        /// Called by script when not deserialized correctly.
        /// </summary>
        void RegisterNotCorrectlyDeserializedEGLO(Suid uid);

        /// <summary>
        /// Assign this referencing entity when all scripts are deserialized
        /// </summary>
        /// <param name="referencingEntity">The referencing entity</param>
        /// <param name="uid">The entity Yuid which should be assigned</param>
        void AssignMeLater(IReferencingEntity referencingEntity, Yuid uid);
        /// <summary>
        /// The entity binary format version in effect while references are resolved later.
        /// </summary>
        int EntityBinaryFormatVersion { get; }
    }
}
