/*
 * Writes an object to a file with BinaryFormatter and reads it back. Deserialize expects a file
 * written by Serialize for a compatible type.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace JALDATIX.Utils
{
    public class FileSerialization
    {
        #region Public Methods

        public static void Serialize<T>(T Data, string FilePath) where T : class
        {
            System.Runtime.Serialization.IFormatter serializer = new BinaryFormatter();

            // FileMode.Create overwrites any existing file, and FileShare.None keeps other opens
            // out until the write ends.
            using (Stream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                serializer.Serialize(stream, Data);
            }
        }

        public static T Deserialize<T>(string FilePath) where T : class
        {
            T data = default(T);

            System.Runtime.Serialization.IFormatter serializer = new BinaryFormatter();

            using (Stream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                data = (T)serializer.Deserialize(stream);
            }

            return data;
        }

        #endregion
    }
}
