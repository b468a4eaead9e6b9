using System.Linq;

namespace ylands
{
    /// <summary>
    /// Interface for a temporary context that works at the Player level and influences
    /// gameplay lifecycle.
    /// </summary>
    public interface ITemporaryPlayerState : IBinarySerializable
    {
        /// <summary>
        /// Enter and Leave bracket the state on the given player and should be called in pairs.
        /// </summary>
        void Enter(Player player);
        void Leave(Player player);

        /// <summary>
        /// Called after deserialization from binary
        /// so states can acquire / assert correct references
        /// </summary>
        void PostDeserializeSetup(Player player);

        /// <summary>
        /// Called after GO was initialized
        /// </summary>
        void OnGoAssigned(Player player);

        /// <summary>
        /// Called every frame while the state is active.
        /// </summary>
        void Update(Player player);
    }
}
