/*
 * Replicates a batch of voxel edits. FireFrom flattens a flush into two lists: one ChunkChange per
 * chunk with its voxel count, and all VoxelChanges in the same order, so the chunk counts
 * partition the change list. A client writes the changes into its block voxel data and then passes
 * the update to the terrain engine. Instances are pooled, and OnReleased empties them for reuse.
 * Batches of more than 1500 changes are sent compressed, and the compressed bytes are cached on
 * the instance.
 */
using System;
using System.Collections.Generic;
using ylands.persistence;

namespace ylands {
    public class WuTerrainChange : PooledWorldUpdateBase<WuTerrainChange> {
        public WuTerrainChange() { }

        /// <summary>
        /// BoundsMin and BoundsMax are not set here and keep their default values.
        /// </summary>
        public static void FireFrom(FlushInfo flush) {
            var wu = Create();
            for (int i = 0; i < flush.Count; i++)
            {
                FlushInfo.ChunkInfo info = flush.PerChunk[i];
                wu.ChunkDelimiters.Add( new ChunkChange {
                        BlockCoordinates = info.Block.Coordinates,
                        Count = info.Count,
                        ChunkId = info.Chunk.ChunkId,
                } );
                for (int j = 0; j < info.Count; j++) {
                    wu.Changes.Add( new VoxelChange {
                        VoxelId = info.PerVoxel[j].VoxelId,
                        Type = info.PerVoxel[j].NewType,
                        Volume = info.PerVoxel[j].NewVolumeByte,
                    } );
                }
            }
            Dispatch(wu);
        }

        public override bool UpdateClientState(ClientGameState state) {
            ApplyToClientTerrainData();

            var engine = g.World.Engine;
            if (engine != null) {
                var om = engine.GetModificationInterface();
                om.AddTerrainChange(this);
            }

            return false;
        }

        /// <summary>
        /// currentFlushed is the start index in the change array for the current delimiter.
        /// Consecutive delimiters for the same block share one lock. Example: block A with counts 3
        /// and 2, then block B with 4, locks A once for changes 0-2 and 3-4, and then B for changes
        /// 5-8.
        /// </summary>
        private void ApplyToClientTerrainData()
        {
            VoxelChange[] changeData = Changes.GetData();
            // Taking the smaller of Count and the array length keeps every index inside both.
            int changeCount = Math.Min(Changes.Count, changeData.Length);
            for (int currentGroup = 0, currentFlushed = 0; currentGroup < ChunkDelimiters.Count; )
            {
                VectorI3 pos = ChunkDelimiters[currentGroup].BlockCoordinates;

                WorldBlockData bdata = g.World.GetBlockData(pos, true);
                var dataLayer = bdata._voxelData;

                lock (dataLayer) {
                    // merge all contiguous groups
                    while (currentGroup < ChunkDelimiters.Count && pos == ChunkDelimiters[currentGroup].BlockCoordinates)
                    {
                        // Finds the chunk entry, creating a default one if it is missing, and gets
                        // a delta buffer sized to this group's count.
                        int chunkId =  dataLayer.FindOrCreateDefault(ChunkDelimiters[currentGroup].ChunkId);
                        var data = dataLayer.Entries[chunkId].Value.GetOrAllocateDelta(ChunkDelimiters[currentGroup].Count);
                        for (int i = currentFlushed, count = Math.Min(ChunkDelimiters[currentGroup].Count + currentFlushed, changeCount); i < count; i++) // foreach changed block
                        {
                            int voxelId = changeData[i].VoxelId;
                            // Voxel ids at or beyond one chunk's volume (kVoxelsPerChunk cubed)
                            // are skipped, not written.
                            if (voxelId >= TerrainEngine.TerrainInformation.kVoxelsPerChunk * TerrainEngine.TerrainInformation.kVoxelsPerChunk * TerrainEngine.TerrainInformation.kVoxelsPerChunk) {
                                continue;
                            }
                            data[voxelId] = new TerrainEngine.ByteData(changeData[i].Type, changeData[i].Volume);
                        }
                        currentFlushed += ChunkDelimiters[currentGroup].Count;
                        ++currentGroup;
                    }
                }
            }
        }

        /// <summary>
        /// _serializedData has to be cleared as well: DoSerialize reuses any cached compressed
        /// bytes, so a recycled instance would otherwise resend the old batch.
        /// </summary>
        protected override void OnReleased() {
            Changes.Clear();
            ChunkDelimiters.Clear();
            _serializedData = default(ArraySegment<byte>);
            base.OnReleased();
        }

        public readonly List<VoxelChange> Changes = new List<VoxelChange>();
        public readonly List<ChunkChange> ChunkDelimiters = new List<ChunkChange>();
        private ArraySegment<byte> _serializedData;

        /// <summary>
        /// Layout: the delimiter count, then for each delimiter its coordinates, its count and
        /// chunk id as ushorts and six bound bytes; then the change count, then for each change its
        /// type, volume and voxel id. On the wire the count and chunk id are cut to 16 bits and the
        /// bounds to 8 bits, and ReadFromBuffer reads the fields in this order.
        /// </summary>
        private void WriteToBuffer(BinarySerializer s) {
            s.Write(ChunkDelimiters.Count);
            foreach (var c in ChunkDelimiters) {
                s.Write(c.BlockCoordinates);
                s.Write((ushort) c.Count);
                s.Write((ushort) c.ChunkId);
                s.Write((byte) c.BoundsMin.x);
                s.Write((byte) c.BoundsMin.y);
                s.Write((byte) c.BoundsMin.z);

                s.Write((byte) c.BoundsMax.x);
                s.Write((byte) c.BoundsMax.y);
                s.Write((byte) c.BoundsMax.z);
            }
            s.Write(Changes.Count);
            foreach (var change in Changes) {
                s.Write(change.Type);
                s.Write(change.Volume);
                s.Write(change.VoxelId);
            }
        }

        /// <summary>
        /// Static scratch buffers shared by every instance, so one serialization or deserialization
        /// must finish before the next begins.
        /// </summary>
        static BinarySerializer _bufferOut = new BinarySerializer();
        static BinaryDeserializer _bufferIn = new BinaryDeserializer();

        protected override void DoSerialize(BinarySerializer serializer) {
            // A leading bool selects the form: true means the raw layout follows, and false means
            // a byte length followed by the compressed bytes. Compression runs once per instance
            // and is reused if the same update is serialized again.
            if (Changes.Count > 400+1100) {
                if (_serializedData.Array == null) {
                    var ser = _bufferOut;
                    WriteToBuffer(ser);

                    _serializedData = new ArraySegment<byte>(BinaryUtil.Compress(ser.GetContentSegment(), 5));
                    ser.Reset(); // so large arrays not get stuck in buffer
                }
                serializer.Write(false);
                serializer.Write(_serializedData.Count);
                serializer.WriteRawBytes(_serializedData);
            } else {
                serializer.Write(true);
                WriteToBuffer(serializer);
            }
        }

        private void ReadFromBuffer(BinaryDeserializer d) {
            {
                int count = d.ReadInt();
                // ChunkChange is a struct, so each Add stores a copy and reusing the one variable
                // across iterations is sound.
                ChunkChange c = new ChunkChange();
                for (int i = 0; i < count; i++) {
                    c.BlockCoordinates = d.ReadVectorI3();
                    c.Count = d.ReadUShort();
                    c.ChunkId = d.ReadUShort();
                    c.BoundsMin.x = d.ReadByte();
                    c.BoundsMin.y = d.ReadByte();
                    c.BoundsMin.z = d.ReadByte();
                    c.BoundsMax.x = d.ReadByte();
                    c.BoundsMax.y = d.ReadByte();
                    c.BoundsMax.z = d.ReadByte();
                    ChunkDelimiters.Add(c);
                }

                int changeCount = d.ReadInt();
                for (int i = 0; i < changeCount; i++) {
                    Changes.Add(new VoxelChange {
                        Type = d.ReadByte(),
                        Volume = d.ReadByte(),
                        VoxelId = d.ReadUShort(),
                    });
                }
            }
        }

        /// <summary>
        /// The compressed bytes are peeked, decompressed into the shared input buffer and parsed
        /// from there, and then the outer reader is advanced past them by hand.
        /// </summary>
        protected override void DoDeserialize(BinaryDeserializer d) {
            bool raw = d.ReadBool();
            if (raw) {
                ReadFromBuffer(d);
            } else {
                int count = d.ReadInt();
                ArraySegment<byte> compressed = d.PeekArrayData(count);
                byte[] uncompressed = BinaryUtil.Decompress(compressed);
                _bufferIn.Reset(uncompressed, 0);
                ReadFromBuffer(_bufferIn);
                d.Position += count;
            }
        }

        public struct ChunkChange {
            public VectorI3 BlockCoordinates;
            public int ChunkId;
            public int Count;

            public VectorI3 BoundsMin;
            public VectorI3 BoundsMax;
        }

        public struct VoxelChange {
            public ushort VoxelId;
            public byte Volume;
            public byte Type;
        }
    }
}
