/*
 * Serializes the Type and Volume bytes of one chunk's ByteData array as run-length encoded byte
 * streams and restores them. Compress and Decompress dispatch on a ChunkCompressionAlgorithm to a
 * pair of routines that write or read all types first and all volumes second. Both sides must
 * therefore use the same algorithm and chunk sizes. The nested Baseline, Uint7 and Delta classes
 * walk the voxels in the same y, x, z order and differ only in how a run is packed into bytes.
 * Decoding keeps a countdown of voxels left in the current run and pulls a new run from the stream
 * only when that countdown reaches zero.
 */
using System;
using UnityEngine;
using TerrainEngine;
using ylands.persistence;

public static class ChunkCompressor
{
    /// <summary>
    /// Appends the encoded chunk to bs. chunkData must hold at least sizeX*sizeY*sizeZ entries laid
    /// out as TerrainDatas.CoordToAddress expects.
    /// </summary>
    public static void Compress(ChunkCompressionAlgorithm algorithm, BinarySerializer bs, ByteData[] chunkData,
        int sizeX, int sizeY, int sizeZ)
    {
        switch (algorithm)
        {
            case ChunkCompressionAlgorithm.DefaultRle:
                ChunkCompressor.DefaultRleCompress(bs, chunkData, sizeX, sizeY, sizeZ);

                break;
            case ChunkCompressionAlgorithm.TypeIn7BitsRle:
                ChunkCompressor.TypeIn7BitsCompress(bs, chunkData, sizeX, sizeY, sizeZ);

                break;
            // Any value other than the two handled cases throws before anything is written.
            default:
                throw new Exception("unrecognized chunk compression algorithm " + algorithm);
        }
    }

    /// <summary>
    /// Overwrites the Type and Volume of every voxel in chunkData from ds. The bytes written by
    /// Compress carry no marker of the algorithm or sizes, so the caller must pass the same ones
    /// used when compressing.
    /// </summary>
    public static void Decompress(ChunkCompressionAlgorithm algorithm, BinaryDeserializer ds, ByteData[] chunkData,
        int sizeX, int sizeY, int sizeZ)
    {
        switch (algorithm)
        {
            case ChunkCompressionAlgorithm.DefaultRle:
                ChunkCompressor.DefaultRleDecompress(ds, chunkData, sizeX, sizeY, sizeZ);

                break;
            case ChunkCompressionAlgorithm.TypeIn7BitsRle:
                ChunkCompressor.TypeIn7BitsDecompress(ds, chunkData, sizeX, sizeY, sizeZ);

                break;
            default:
                throw new Exception("unrecognized chunk compression algorithm " + algorithm);
        }
    }

    /// <summary>
    /// Plain byte RLE: every run is a pair made of a count byte (1 to 255) and a value byte.
    /// </summary>
    public static class Baseline
    {
        public static void CompressTypes(BinarySerializer bs, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            // Seeds the current run with voxel (0,0,0), so the first comparison matches and no
            // empty run is written. This read needs a non-empty array even when a size is zero.
            byte lastByte = chunkData[TerrainEngine.TerrainDatas.CoordToAddress(0, 0, 0, sizeX, sizeY, sizeZ)].Type;
            int rleSinceLast = 0;

            // Voxels are visited y outermost, then x, then z, which is not the x-major memory
            // order of CoordToAddress. Every decoder repeats exactly this order, so changing it in
            // one place breaks every stored stream.
            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    // Only the row start is computed. z is the fastest-varying index, so a row's
                    // voxels are consecutive and ++coordinate steps through them.
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        // A value change closes the previous run. Example: types 5,5,5,7 write the
                        // pair (3,5) here and, after the loop, (1,7).
                        if (lastByte != chunkData[coordinate].Type)
                        {
                            WriteRleRunUint8(bs, rleSinceLast, lastByte);
                            lastByte = chunkData[coordinate].Type;
                            rleSinceLast = 0;
                        }

                        ++rleSinceLast;
                        ++coordinate;
                    }
                }
            }

            // Flushes the last run, which the loop never closes. rleSinceLast is at least 1 here
            // unless a size is zero.
            WriteRleRunUint8(bs, rleSinceLast, lastByte);
        }

        /// <summary>
        /// Reads runs lazily: a new (count, value) pair is consumed only when the previous count is
        /// used up. Decoding therefore stops at the byte right after the type section, where the
        /// volume section begins.
        /// </summary>
        public static void DecompressTypes(BinaryDeserializer ds, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            byte lastByte = 0;
            int rleSinceLast = 0;

            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        if (rleSinceLast == 0)
                        {
                            ReadRleRunUint8(ds, ref rleSinceLast, ref lastByte);
                        }

                        chunkData[coordinate].Type = lastByte;
                        --rleSinceLast;
                        ++coordinate;
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as CompressTypes applied to the Volume byte. It is a separate pass so that
        /// the volume runs follow all type runs in the stream.
        /// </summary>
        public static void CompressVolumes(BinarySerializer bs, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            byte lastByte = chunkData[TerrainEngine.TerrainDatas.CoordToAddress(0, 0, 0, sizeX, sizeY, sizeZ)].Volume;
            int rleSinceLast = 0;

            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        if (lastByte != chunkData[coordinate].Volume)
                        {
                            WriteRleRunUint8(bs, rleSinceLast, lastByte);
                            lastByte = chunkData[coordinate].Volume;
                            rleSinceLast = 0;
                        }

                        ++rleSinceLast;
                        ++coordinate;
                    }
                }
            }

            WriteRleRunUint8(bs, rleSinceLast, lastByte);
        }

        /// <summary>
        /// Must run right after the type decoder on the same stream, because it starts reading
        /// where that method's last pair ended.
        /// </summary>
        public static void DecompressVolumes(BinaryDeserializer ds, ByteData[] chunkData, int sizeX, int sizeY,
            int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            byte lastByte = 0;
            int rleSinceLast = 0;

            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        if (rleSinceLast == 0)
                        {
                            ReadRleRunUint8(ds, ref rleSinceLast, ref lastByte);
                        }

                        chunkData[coordinate].Volume = lastByte;

                        --rleSinceLast;
                        ++coordinate;
                    }
                }
            }
        }

        // [ byte: run length ] [ byte: data ] [ byte: run length ] [ byte: data ] ...
        private static void WriteRleRunUint8(BinarySerializer bs, int runLength, byte value)
        {
            // Runs longer than 255 are split into several pairs with the same value. Example: a
            // run of 600 becomes (255,v), (255,v), (90,v), which the decoder reads back as three
            // consecutive runs.
            while (runLength > 0)
            {
                int sendLength = Mathf.Min(0xFF, runLength);

                bs.Write((byte)sendLength);
                bs.Write(value);

                runLength -= sendLength;
            }
        }

        /// <summary>
        /// Reads one pair in the order WriteRleRunUint8 writes it: count first, then value.
        /// </summary>
        private static void ReadRleRunUint8(BinaryDeserializer ds, ref int runLenght, ref byte value)
        {
            runLenght = ds.ReadByte();
            value = ds.ReadByte();
        }
    }

    /// <summary>
    /// DefaultRle stream layout: the type runs of all voxels, then the volume runs.
    /// DefaultRleDecompress reads them back in the same order.
    /// </summary>
    public static void DefaultRleCompress(BinarySerializer bs, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
    {
        ChunkCompressor.Baseline.CompressTypes(bs, chunkData, sizeX, sizeY, sizeZ);
        ChunkCompressor.Baseline.CompressVolumes(bs, chunkData, sizeX, sizeY, sizeZ);
    }

    public static void DefaultRleDecompress(BinaryDeserializer ds, ByteData[] chunkData, int sizeX, int sizeY,
        int sizeZ)
    {
        ChunkCompressor.Baseline.DecompressTypes(ds, chunkData, sizeX, sizeY, sizeZ);
        ChunkCompressor.Baseline.DecompressVolumes(ds, chunkData, sizeX, sizeY, sizeZ);
    }

    /// <summary>
    /// Type encoding in which a run of length one costs a single byte. A byte with bit 7 clear is
    /// one voxel whose type is that byte. A byte with bit 7 set carries a count in its low 7 bits
    /// and is followed by a value byte.
    /// </summary>
    public static class Uint7
    {
        /// <summary>
        /// Same traversal and run detection as Baseline.CompressTypes; only the packing of each run
        /// differs.
        /// </summary>
        public static void CompressTypes(BinarySerializer bs, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            byte lastByte = chunkData[TerrainEngine.TerrainDatas.CoordToAddress(0, 0, 0, sizeX, sizeY, sizeZ)].Type;
            int rleSinceLast = 0;

            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        if (lastByte != chunkData[coordinate].Type)
                        {
                            WriteRleRunUint7(bs, rleSinceLast, lastByte);
                            lastByte = chunkData[coordinate].Type;
                            rleSinceLast = 0;
                        }

                        ++rleSinceLast;
                        ++coordinate;
                    }
                }
            }

            WriteRleRunUint7(bs, rleSinceLast, lastByte);
        }

        /// <summary>
        /// Mirrors Uint7.CompressTypes; a run is fetched only when the previous one is exhausted.
        /// </summary>
        public static void DecompressTypes(BinaryDeserializer ds, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            byte lastByte = 0;
            int rleSinceLast = 0;

            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        if (rleSinceLast == 0)
                        {
                            ReadRleRunUint7(ds, ref rleSinceLast, ref lastByte);
                        }

                        chunkData[coordinate].Type = lastByte;
                        --rleSinceLast;
                        ++coordinate;
                    }
                }
            }
        }

        /// <summary>
        /// Counts are capped at 127 because bit 7 is the flag. Example: a run of 130 writes (0xFF,
        /// v) for 127 voxels, then (0x83, v) for the remaining 3. A run of 128 writes (0xFF, v) and
        /// then the bare v for the last voxel.
        /// </summary>
        private static void WriteRleRunUint7(BinarySerializer bs, int runLength, byte value)
        {
            while (runLength > 0)
            {
                // A lone voxel, including the tail of a split run, is written as the bare value
                // byte with no count.
                if (runLength == 1)
                {
                    bs.Write(value);
                    break;
                }
                else
                {
                    int sendLength = Mathf.Min(0x7F, runLength);

                    bs.Write((byte) (sendLength | (1 << 7)));
                    bs.Write(value);

                    runLength -= sendLength;
                }
            }
        }

        private static void ReadRleRunUint7(BinaryDeserializer ds, ref int runLength, ref byte value)
        {
            runLength = ds.ReadByte();

            // A clear bit 7 means the byte itself is the value and the run is one voxel long.
            // Otherwise the flag is stripped to get the count, and the value comes from the next
            // byte.
            if ((runLength & (1 << 7)) == 0)
            {
                value = (byte) runLength;
                runLength = 1;
            }
            else
            {
                runLength = runLength & ~(1 << 7);
                value = ds.ReadByte();
            }
        }
    }

    /// <summary>
    /// TypeIn7BitsRle stream: Uint7-packed type runs followed by Baseline volume runs, so only the
    /// type section differs from DefaultRle.
    /// </summary>
    public static void TypeIn7BitsCompress(BinarySerializer bs, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
    {
        ChunkCompressor.Uint7.CompressTypes(bs, chunkData, sizeX, sizeY, sizeZ);
        ChunkCompressor.Baseline.CompressVolumes(bs, chunkData, sizeX, sizeY, sizeZ);
    }

    public static void TypeIn7BitsDecompress(BinaryDeserializer ds, ByteData[] chunkData, int sizeX, int sizeY,
        int sizeZ)
    {
        ChunkCompressor.Uint7.DecompressTypes(ds, chunkData, sizeX, sizeY, sizeZ);
        ChunkCompressor.Baseline.DecompressVolumes(ds, chunkData, sizeX, sizeY, sizeZ);
    }

    /// <summary>
    /// Volume encoding that run-length codes the difference between each voxel and the one visited
    /// before it, so a steady ramp of volumes collapses into one run.
    /// </summary>
    public static class Delta
    {
        /// <summary>
        /// Stream: the first volume as a raw byte, then (sign+count, magnitude) pairs of deltas.
        /// Example: volumes 10,10,12,14,14 give 10, then (2,0), (2,2), (1,0). The decoder adds
        /// 0,0,2,2,0 to 10 and gets the same volumes back.
        /// </summary>
        public static void CompressVolumes(BinarySerializer bs, ByteData[] chunkData, int sizeX, int sizeY, int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            // Held as int so that currentValue - lastByte can range from -255 to 255 without
            // wrapping.
            int lastByte = chunkData[TerrainEngine.TerrainDatas.CoordToAddress(0, 0, 0, sizeX, sizeY, sizeZ)].Volume;
            int delta = 0;
            int currentValue;

            int rleSinceLast = 0;

            // This is the starting value the decoder adds the first delta to. The first voxel is
            // then coded as a delta of 0 against it.
            bs.Write((byte) lastByte);

            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        currentValue = chunkData[coordinate].Volume;

                        // A run is a stretch of voxels that share the same step from their
                        // predecessor, not the same value.
                        if (currentValue - lastByte != delta)
                        {
                            WriteRleRunSint9(bs, rleSinceLast, (short) delta);
                            delta = currentValue - lastByte;
                            rleSinceLast = 0;
                        }

                        // lastByte always tracks the previous voxel's volume, whether or not a run
                        // was closed.
                        lastByte = currentValue;

                        ++rleSinceLast;
                        ++coordinate;
                    }
                }
            }

            WriteRleRunSint9(bs, rleSinceLast, (short) delta);
        }

        /// <summary>
        /// Restores volumes by adding deltas, one voxel at a time, onto the raw starting byte read
        /// first.
        /// </summary>
        public static void DecompressVolumes(BinaryDeserializer ds, ByteData[] chunkData, int sizeX, int sizeY,
            int sizeZ)
        {
            int coordinate;
            int chunkX;
            int chunkY;
            int chunkZ;
            int rleSinceLast = 0;
            short delta = 0;
            int value;

            value = ds.ReadByte();

            for (chunkY = 0; chunkY < sizeY; ++chunkY)
            {
                for (chunkX = 0; chunkX < sizeX; ++chunkX)
                {
                    coordinate = TerrainEngine.TerrainDatas.CoordToAddress(chunkX, chunkY, 0, sizeX, sizeY, sizeZ);

                    for (chunkZ = 0; chunkZ < sizeZ; ++chunkZ)
                    {
                        if (rleSinceLast == 0)
                        {
                            ReadRleRunSint9(ds, ref rleSinceLast, ref delta);
                        }

                        value += delta;
                        // The byte cast keeps only the low 8 bits of the running sum.
                        chunkData[coordinate].Volume = (byte) value;

                        --rleSinceLast;
                        ++coordinate;
                    }
                }
            }
        }

        // [ sbyte: run length (!) ] [ byte: delta0-7 ] [ sbyte: run length + sbyte: delta8 ] [ byte: delta0-7 ] ...
        private static void WriteRleRunSint9(BinarySerializer bs, int runLength, short value)
        {
            // Sign and magnitude are split. The sign goes into bit 7 of the count byte and the
            // magnitude into the following byte, which caps counts at 127.
            bool negative = value < 0;

            if (negative)
            {
                value = (short) -value;
            }

            while (runLength > 0)
            {
                int sendLength = Mathf.Min(0x7F, runLength);

                bs.Write((byte) (negative ? sendLength | (1 << 7) : sendLength));
                // Only the low 8 bits of the magnitude are sent. A difference of two bytes is
                // never larger than 255, so nothing is lost.
                bs.Write((byte) (value & 0xFF));

                runLength -= sendLength;
            }
        }

        /// <summary>
        /// Reverses WriteRleRunSint9: a set bit 7 in the count byte negates the magnitude, and
        /// clearing that bit leaves the count.
        /// </summary>
        private static void ReadRleRunSint9(BinaryDeserializer ds, ref int runLength, ref short value)
        {
            runLength = ds.ReadByte();
            value = ds.ReadByte();

            if ((runLength & (1 << 7)) != 0)
            {
                value = (short) -value;
                runLength &= ~(1 << 7);
            }
        }
    }
}
