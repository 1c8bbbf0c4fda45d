using System;
using System.IO;
using System.Xml.Serialization;

namespace JALDATIX.Utils
{
    /// <summary>
    /// Unlike the other serializers these are instance methods. XmlSerializer needs a public T with
    /// a parameterless constructor and writes only public fields and properties.
    /// </summary>
    public class XmlSerialization
    {
        #region Public Methods

        /// <summary>
        /// Serializes the specified <paramref name="Data"/> and saves it on the file system.
        /// </summary>
        /// <typeparam name="T">Type of the generic var</typeparam>
        /// <param name="Data">Object to serialize</param>
        /// <param name="FilePath">Path of the save file name.</param>
        public void Serialize<T>(T Data, string FilePath) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // FileMode.Create overwrites an existing file. FileShare.None keeps other openers out
            // during the write.
            using (Stream stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                serializer.Serialize(stream, Data);
            }
        }

        /// <summary>
        /// Accesses the file system to load an object of type T.
        /// </summary>
        /// <typeparam name="T">Type of the generic var</typeparam>
        /// <param name="FilePath">Path of the saved file name</param>
        /// <returns>Loaded object.</returns>
        public T Deserialize<T>(string FilePath) where T : class
        {
            T Data = default(T);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (Stream stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                // Malformed or mismatched XML makes XmlSerializer throw InvalidOperationException.
                Data = (T)serializer.Deserialize(stream);
            }
            return Data;
        }
        #endregion
    }
}
