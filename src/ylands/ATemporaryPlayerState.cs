using System.Linq;
using ylands;
using ylands.persistence;

namespace ylands
{
	/// <summary>
	/// An instance of an implementation of this interface represents a temporary state of a player ... e.g. sleeping, being carried, carrying somebody else ...
	/// An instance of an implementation is _global_, i.e., it does not exist per player, but one for every state.
	/// </summary>
	public abstract class ATemporaryPlayerState : ITemporaryPlayerState, IBinarySerializable
	{

		/// <summary>
		/// Called when the player's temporary state is switched to _this_ instance.
		/// </summary>
		/// <param name="player">The player on which this state is applied.</param>
		public abstract void Enter(Player player);

		/// <summary>
		/// Called when the player's temporary state is leaving _this_ state due to a switch to another state instance.
		/// This is not called when deserializing from the world file, i.e. instances should be able to properly handle Enter being
		/// called twice in a row.
		/// </summary>
		/// <param name="player">The concerned player.</param>
		public abstract void Leave(Player player);

		public virtual void OnGoAssigned(Player player)
		{
		}

		/// <summary>
		/// By default a loaded state re-enters, which is why Enter must tolerate being called
		/// twice.
		/// </summary>
		public virtual void PostDeserializeSetup(Player player)
		{
			this.Enter(player);
		}

		public virtual void Update(Player player)
		{
		}

		public virtual void DeserializeFromBinary(ylands.persistence.BinaryDeserializer bu, ObjectReadContext context, int formatVersion)
		{
		}

		public virtual void SerializeToBinary(ylands.persistence.BinarySerializer bu, ObjectWriteContext ctx)
		{
		}
	}
}
