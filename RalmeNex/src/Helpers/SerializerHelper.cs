/*
 * Converts objects to and from protobuf-net byte arrays through a MemoryStream.
 */
using System.IO;
using System.Linq;
using ProtoBuf;

namespace RalmeNex.Helpers
{
    public static class SerializerHelper
    {
        public static byte[] Serialize<T>(T tData)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Serializer.Serialize<T>(ms, tData);
                // ToArray copies only the written bytes, not the stream's spare capacity.
                return ms.ToArray();
            }
        }

        public static T Deserialize<T>(byte[] tData)
        {

            using (var ms = new MemoryStream(tData))
            {
                return Serializer.Deserialize<T>(ms);
            }
        }
    }
}
