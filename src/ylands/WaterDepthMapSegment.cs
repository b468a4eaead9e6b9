/*
 * Stores the water depth map bytes together with the world position and size of the area they
 * cover, as a segment of a segmented save file.
 */
namespace ylands
{
    using System;
    using TerrainEngine;
    using UnityEngine;
    using ylands.persistence;
    using static ylands.persistence.SegmentedFile;

    public class WaterDepthMapSegment : ByteArraySegment
    {
        public Vector2 MapPosition;
        public Vector2 MapSize;

        public WaterDepthMapSegment() : base("water.depthmap")
        {
        }

        public override void WriteBytes(BinarySerializer bs)
        {
            // Restore expects this order: a 4-byte count, the bytes, then two Vector2 values of 8
            // bytes each.
            bs.Write(_ByteData);
            bs.Write(MapPosition);
            bs.Write(MapSize);
        }

        public void Restore(Image.Segment segmentData)
        {
            int count = BinaryDeserializer.ReadInt(segmentData.Data.Array, segmentData.Data.Offset);
            // A count of -1 marks an absent map. The segment is then left unchanged.
            if (count != -1)
            {
                // _ByteData wraps the segment's buffer rather than a copy. Position and size are
                // read just past its end.
                _ByteData = new ArraySegment<byte>(segmentData.Data.Array, segmentData.Data.Offset + 4, count);
                MapPosition = BinaryDeserializer.ReadVector2(_ByteData.Array, _ByteData.Offset + _ByteData.Count);
                MapSize = BinaryDeserializer.ReadVector2(_ByteData.Array, _ByteData.Offset + _ByteData.Count + 8);
            }
        }
    }
}
