/*
 * Holds a small snapshot of a world: its game time and one AvatarInfo per entry in the world's
 * player table. It converts to and from a byte form that begins with a format version.
 */
using System;
using System.Linq;
using ylands.persistence;

namespace ylands {
  public class MinimalWorldInfo {
    public const int BinaryFormatVersion = 0;

    public MinimalWorldInfo(WorldData world) {
      Initialize(world);
    }

    public MinimalWorldInfo() {
      // paramless ctor exists for serializing
    }

    public void Initialize(WorldData world) {
      GameTimeSeconds = world.GameTimeSeconds;
      PresentAvatars = world._players.Values.Select(x => new AvatarInfo(x)).ToArray();
    }

    public float GameTimeSeconds;
    /// <summary>
    /// Starts as an empty array so Write works on an instance that was never initialized.
    /// </summary>
    public AvatarInfo[] PresentAvatars = EmptyArray<AvatarInfo>.Instance;

    public void Write(BinarySerializer serializer) {
      serializer.Write(BinaryFormatVersion);

      serializer.Write(GameTimeSeconds);
      serializer.Write(PresentAvatars.Length);
      for (int i = 0; i < PresentAvatars.Length; ++i) {
        PresentAvatars[i].Write(serializer);
      }
    }

    public void Read(BinaryDeserializer ds) {
      // The version is read and discarded, so the fields must stay in the order Write uses.
      ds.ReadInt();

      GameTimeSeconds = ds.ReadFloat();
      PresentAvatars = new AvatarInfo[ds.ReadInt()];
      for (int i = 0; i < PresentAvatars.Length; ++i) {
        PresentAvatars[i] = new AvatarInfo();
        // Each avatar is read with format version 0.
        PresentAvatars[i].Read(ds, 0);
      }
    }

    public byte[] ToBytes() {
      var serializer = new BinarySerializer();
      Write(serializer);
      return serializer.Bytes;
    }

    public void FromBytes(ArraySegment<byte> bytes) {
      var ds = new BinaryDeserializer(bytes);
      Read(ds);
    }
  }
}
