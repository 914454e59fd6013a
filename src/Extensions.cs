/*
 * Serializes any object with BinaryFormatter into a byte array; the RabbitMQ interceptor uses it
 * to ship Type objects inside each request.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace JalviNo.Common
{
    internal static class Extensions
    {
        internal static byte[] SerializeObjectToBytes(this object obj)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                var binFormatter = new BinaryFormatter();
                binFormatter.Serialize(memStream, obj);
                return memStream.ToArray();
            }
        }
    }
}
