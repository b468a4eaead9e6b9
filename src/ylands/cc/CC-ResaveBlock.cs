/*
 * Round-trip tests for serialization: each command writes an object to bytes and reads it straight
 * back. It reports "Ok" only when no exception escapes. tsblock tests one world block, tsplayer a
 * player entity, tsguid the focused entity and tsall the whole world. The last two use replication
 * flags when the input is "mp" and save/load flags otherwise. Exceptions are caught and sent to
 * the Unity log rather than to chat, and tsall also prints "fail". The read-back results are kept
 * only in locals and are not used further.
 */
using System;
using ylands;
using ylands.mp;
using ylands.persistence;

namespace ylands.cc
{
	internal class CCResaveBlock : ConsoleCommand
	{
		CCResaveBlock()
			: base(
				"tsblock",
				"resave block")
		{
		}

		public override void Process(ExecutionContext context)
		{
			try
			{
				// Split() with no arguments splits on whitespace. "1 -2 3" gives three parts, but
				// a doubled space adds an empty entry and fails the length check.
				string[] coordStrings = context.Input.Split();
				VectorI3 coord = new VectorI3();

				if (coordStrings.Length != 3 || !int.TryParse(coordStrings[0], out coord.x) ||
				    !int.TryParse(coordStrings[1], out coord.y) || !int.TryParse(coordStrings[2], out coord.z))
				{
					context.WarningMessage("{0} is not a block coordinate", context.Input);
					return;
				}

				WorldBlockData blockData = g.World.GetBlockData(coord, false);

				if (blockData == null)
				{
					// A null result from GetBlockData is reported as the block not being active.
					context.WarningMessage("block {0} is not active", coord);
					return;
				}

				var serializer = new BinarySerializer();
				const ObjectSerializationFlags flags = ObjectSerializationFlags.None;
				blockData.Serialize(serializer, new ObjectWriteContext(flags));

				var deserializer = new BinaryDeserializer(serializer.Bytes, 0);

				// The copy gets its own WorldData built from the current settings, so it is
				// separate from g.World.
				WorldBlockData result = new WorldBlockData(new WorldData(g.GameState.Settings), coord);
				result.Deserialize(deserializer, 21,
					new ObjectReadContext(flags, result.World));

				// Beyond avoiding exceptions, the reader must stop exactly at the last written
				// byte. Leftover or overrun bytes throw, and the error ends up in the log.
				if (deserializer.Position != serializer._bytes.Count)
				{
					throw new Exception(
						"deserialization poisition missmatch {0}!={1}".Fmt(deserializer.Position, serializer._bytes.Count));
				}
				context.SystemMessage("Ok");
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}

	internal class CCResavePlayer : ConsoleCommand
	{
		CCResavePlayer()
			: base(
				"tsplayer",
				"resave player")
		{
		}

		public override void Process(ExecutionContext context)
		{
			try
			{
				uint id = 0;


				// Empty input tests the caller's own player. Otherwise the input is parsed as a
				// uid, and a failed parse leaves id at 0.
				if (string.IsNullOrEmpty(context.Input))
				{
					id = context.Instigator.Uid.Value;
				}
				else
				{
					uint.TryParse(context.Input, out id);
				}


				Player entity = g.World.GetEntity(new Yuid(id)) as Player;

				if (entity == null)
				{
					// This branch is also reached when the uid belongs to an entity that is not a
					// Player, because the as-cast then yields null.
					context.WarningMessage("{0} is not player", context.Input);
					return;
				}

				var serializer = new BinarySerializer();
				const ObjectSerializationFlags flags = ObjectSerializationFlags.None;
				entity.SerializeToBinary(serializer, new ObjectWriteContext(flags));

				var deserializer = new BinaryDeserializer(serializer.Bytes, 0);
				Entity result = Entity.Deserialize(deserializer, new ObjectReadContext(flags, entity.World));
				context.SystemMessage("Ok");
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}

	internal class CCTestResave : ConsoleCommand
	{
		CCTestResave()
			: base(
				"tsguid",
				"test resave of an object")
		{
		}

		public override void Process(ExecutionContext context)
		{
			Yuid uid = new Yuid();

			// The focused entity takes priority. The input only matters as "mp" for the flags, or,
			// with nothing focused, to trigger the no-target warning.
			Entity target = g.Focusables.Focus.Entity;
			if (target != null)
			{
				uid = target.Uid;
			}
			else
			{
				if (context.Input.Length != 0)
				{
					context.WarningMessage("no target");
					return;
				}
			}

			ObjectSerializationFlags writeFlags = ObjectSerializationFlags.SaveLoad;

			if (context.Input == "mp")
			{
				writeFlags = ObjectSerializationFlags.MpReplicate;
			}

			Entity e = g.World.GetEntity(uid);

			try
			{
				var serializer = new BinarySerializer();
				e.SerializeToBinary(serializer, new ObjectWriteContext(writeFlags));

				var deserializer = new BinaryDeserializer(serializer.Bytes, 0);
				// Reading uses the same flags as writing, so a stream written for replication is
				// read back as replication data.
				Entity result = Entity.Deserialize(deserializer, new ObjectReadContext(writeFlags, e.World));
				context.SystemMessage("Ok");
			}
			catch (Exception exc)
			{
				UnityEngine.Debug.LogException(exc);
			}
		}
	}

	internal class CCTestSaveAll : ConsoleCommand
	{
		CCTestSaveAll()
			: base(
				"tsall",
				"test resave of the current game state")
		{
		}

		public override void Process(ExecutionContext context)
		{
			ObjectSerializationFlags writeFlags = ObjectSerializationFlags.SaveLoad;

			if (context.Input == "mp")
			{
				writeFlags = ObjectSerializationFlags.MpReplicate;
			}

			try
			{
				// The whole world is written with the chosen flags. It is read back against the
				// current runtime type table and the current settings.
				byte[] bytes = g.World.ToBytes(new ObjectWriteContext(writeFlags));

				var result = WorldData.FromBytes(new ArraySegment<byte>(bytes), g.World.Settings,
					45,
					SerializedTypeInfo.CurrentRuntimeTypes, writeFlags);
				context.SystemMessage("Ok");
			}
			catch (Exception exc)
			{
				UnityEngine.Debug.LogException(exc);
				context.WarningMessage("fail");
			}
		}
	}
}
