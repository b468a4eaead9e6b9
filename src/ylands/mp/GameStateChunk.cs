using System;
using System.Collections.Generic;
using ylands.persistence;

namespace ylands.mp
{
	/// <summary>
	/// One numbered slice of the saved game state a joining client downloads over the replication
	/// stream. The client sorts the slices by Sequence and joins their Data arrays back together.
	/// </summary>
	public sealed class GameStateChunk : Message
	{
		/// <summary>
		/// Bytes of game state per chunk.
		/// </summary>
		public const int ChunkSize = 64 * 1024;

		public int Sequence;

		/// <summary>
		/// Always spans the whole of its own array, so Data.Array holds exactly this chunk's bytes.
		/// </summary>
		public ArraySegment<byte> Data;

		public static void SliceGameStateToChunks(byte[] gameState, List<GameStateChunk> outChunks)
		{
			int sequence = 0;
			for (int offset = 0; offset < gameState.Length; offset += ChunkSize)
			{
				byte[] bytes = new byte[Math.Min(ChunkSize, gameState.Length - offset)];
				Buffer.BlockCopy(gameState, offset, bytes, 0, bytes.Length);
				outChunks.Add(new GameStateChunk { Sequence = sequence++, Data = new ArraySegment<byte>(bytes) });
			}
		}

		protected override void DoSerialize(BinarySerializer s)
		{
			s.Write(Sequence);
			s.Write(Data.Array);
		}

		protected override void DoDeserialize(BinaryDeserializer d)
		{
			Sequence = d.ReadInt();
			Data = new ArraySegment<byte>(d.ReadByteArray());
		}
	}
}
