/*
 * Turns an object into a byte array with BinaryFormatter and back, all in memory. Deserialize
 * expects bytes made by Serialize for a compatible type.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace JALDATIX.Utils
{
    public class ByteSerializer
    {
        #region Public Methods


        public static byte[] Serialize<T>(T data)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, data);
                return ms.ToArray();
            }
        }

        public static T Deserialize<T>(byte[] data)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream(data))
            {
                // The cast throws InvalidCastException if the stored object is not a T.
                return (T)bf.Deserialize(ms);
            }
        }

        #endregion

    }
}
