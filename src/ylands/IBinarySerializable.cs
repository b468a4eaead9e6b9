using System;
using System.Linq;
using ylands.persistence;

namespace ylands
{
  /// <summary>
  /// Objects that can serialize themselves into binary format.
  /// </summary>
  public interface IBinarySerializable
  {
    /// <summary>
    /// Deserializes the object from stream.
    /// </summary>
    /// <param name="bu">Deserializer that provides access to binary data of a file.</param>
    /// <param name="context">Object read context.</param>
    /// <param name="formatVersion">Version of the serialized data format.</param>
    void DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context,  int formatVersion);

    /// <summary>
    /// Serializes the object to the stream.
    /// </summary>
    /// <param name="bu">Serializer that allows writing binary data to a file.</param>
    /// <param name="ctx">Object write context.</param>
    void SerializeToBinary(BinarySerializer bu, ObjectWriteContext ctx);
  }
}
