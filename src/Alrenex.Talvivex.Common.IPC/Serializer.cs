/*
 * Wraps protobuf-net to turn a message into a Base128 length-prefixed byte array and back, mapping
 * null to null in both directions.
 */
using System.IO;
using ProtoBuf;

namespace Alrenex.Talvivex.Common.IPC
{
    public class Serializer
    {
        public static byte[] Serialize<RQ>(RQ request)
        {
            if (request == null)
            {
                return null;
            }
            using (var stream = new MemoryStream())
            {
                // The varint length prefix lets Deserialize read exactly one message, so both
                // methods must use the same PrefixStyle.
                ProtoBuf.Serializer.SerializeWithLengthPrefix(stream, request, PrefixStyle.Base128);
                return stream.ToArray();
            }
        }

        public static RS Deserialize<RS>(byte[] bytes)
        {
            if (bytes == null)
            {
                return default;
            }
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoBuf.Serializer.DeserializeWithLengthPrefix<RS>(stream, PrefixStyle.Base128);
            }
        }
    }
}
