/*
 * Holds a scenario's world data, which is either nothing or an ExactYland. It serializes that data
 * as a one-byte type tag, followed, for EXACT_YLAND, by the ExactYland's bytes. Changing
 * YlandDataType keeps the ExactYland reference in line with the type, while the ExactYland setter
 * assigns without touching the type. FromBytes chooses a reader by scenario version and falls back
 * to an empty state on any error.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class ScenarioWorld
    {
        private ScenarioWorld.DataType _dataType;

        private ExactYland _exactYland;

        public ScenarioWorld.DataType YlandDataType
        {
            get
            {
                return this._dataType;
            }
            set
            {
                // Assigning the current value does nothing, so an existing ExactYland is kept
                // rather than replaced.
                if (this._dataType == value)
                {
                    return;
                }
                this._dataType = value;
                // Switching to EXACT_YLAND starts from a new, empty ExactYland; switching to NONE
                // drops it.
                if (value == ScenarioWorld.DataType.EXACT_YLAND)
                {
                    this._exactYland = new ExactYland();
                    return;
                }
                this._exactYland = null;
            }
        }

        public ExactYland ExactYland
        {
            get
            {
                return this._exactYland;
            }
            set
            {
                this._exactYland = value;
            }
        }

        public ScenarioWorld()
        {
            this._dataType = ScenarioWorld.DataType.NONE;
            this._exactYland = null;
        }

        public byte[] ToBytes()
        {
            BinarySerializer binarySerializer = new BinarySerializer();
            // The type is written as its byte value, NONE 0 and EXACT_YLAND 1, and FromBytesV0
            // reads this tag first.
            binarySerializer.Write((byte)this._dataType);
            if (this._dataType == ScenarioWorld.DataType.EXACT_YLAND)
            {
                binarySerializer.Write(this._exactYland.ToBytes());
            }
            return binarySerializer.Bytes;
        }

        /// <summary>
        /// Any failure, including an unknown version, is logged and swallowed, and the object is
        /// reset to NONE with no ExactYland.
        /// </summary>
        public void FromBytes(ArraySegment<byte> bytes, int scenarioVersion, int yObjectVersion)
        {
            try
            {
                BinaryDeserializer bu = new BinaryDeserializer(bytes);
                // Versions 0, 1 and 2 share one layout and go to FromBytesV0; any other version
                // throws and lands in the catch below.
                switch (scenarioVersion)
                {
                    default:
                        throw new Exception("scenario data version {0} is unsupported".Fmt(new object[]
						{
							scenarioVersion
						}));
                    case 0:
                    case 1:
                    case 2:
                        {
                            this.FromBytesV0(bu, scenarioVersion, yObjectVersion);
                            break;
                        }
                }
            }
            catch (Exception arg)
            {
                this._dataType = ScenarioWorld.DataType.NONE;
                this._exactYland = null;
                Debug.LogErrorFormat("resetting world data due to\n {0}", new object[]
				{
					arg
				});
            }
        }

        private void FromBytesV0(BinaryDeserializer bu, int scenarioVersion, int yObjectVersion)
        {
            // The type field is assigned before the payload is read; a failure in the payload read
            // is reset to NONE by FromBytes.
            this._dataType = (ScenarioWorld.DataType)bu.ReadByte();
            if (this._dataType == ScenarioWorld.DataType.EXACT_YLAND)
            {
                // The payload is read as one byte array and handed to a fresh ExactYland.
                this._exactYland = new ExactYland();
                this._exactYland.FromBytes(bu.ReadByteArray());
            }
        }

        /// <summary>
        /// Backed by byte so each value fits the single tag byte written by ToBytes.
        /// </summary>
        public enum DataType : byte
        {
            NONE,
            EXACT_YLAND
        }

        public class WaterDepthMap
        {
            public byte[] _map;

            public Vector2 _position;

            public Vector2 _size;
        }
    }
}
