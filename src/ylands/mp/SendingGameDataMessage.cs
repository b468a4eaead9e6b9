using System;
using ylands.persistence;

namespace ylands.mp
{
	/// <summary>
	/// Tells a joining client which player is its own, the session it joined and how many game
	/// state chunks follow on the replication stream.
	/// </summary>
	public sealed class SendingGameDataMessage : ServerToClientMessage
	{
		public Yuid LocalPlayerId;
		public Guid SessionGuid;
		public int GameStateChunkCount;

		protected override void DoSerialize(BinarySerializer s)
		{
			s.Write(LocalPlayerId);
			s.Write(SessionGuid);
			s.Write(GameStateChunkCount);
		}

		protected override void DoDeserialize(BinaryDeserializer d)
		{
			LocalPlayerId = new Yuid(d.ReadUInt());
			SessionGuid = d.ReadGuid();
			GameStateChunkCount = d.ReadInt();
		}
	}
}
