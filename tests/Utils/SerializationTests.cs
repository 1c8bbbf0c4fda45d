/*
 * Checks that XmlSerialization, FileSerialization and ByteSerializer each return an object equal
 * to the one they were given. ByteSerializer output must hold exactly one object with no trailing
 * bytes. Deserializing a file must still work while another handle holds it open for reading.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using JALDATIX.Utils;
using Xunit;

namespace Tests.Utils
{
    public class SerializationTests
    {
        /// <summary>
        /// Item is marked Serializable, which binary formatters require. Its public fields and
        /// implicit default constructor let both serializers fill it in.
        /// </summary>
        [Serializable]
        public class Item
        {
            public string Name;
            public int Count;
        }

        [Fact]
        public void RoundTripsThroughXmlFileAndBytes()
        {
            // One temp file is used for the XML round trip and then overwritten by
            // FileSerialization. The finally block deletes it even when an assertion fails.
            string path = Path.GetTempFileName();
            try
            {
                var xml = new XmlSerialization();
                xml.Serialize(new Item { Name = "probe", Count = 3 }, path);
                Item a = xml.Deserialize<Item>(path);
                Assert.Equal("probe", a.Name);
                Assert.Equal(3, a.Count);

                FileSerialization.Serialize(new Item { Name = "cell", Count = 5 }, path);
                Item b = FileSerialization.Deserialize<Item>(path);
                Assert.Equal("cell", b.Name);
                Assert.Equal(5, b.Count);
            }
            finally
            {
                File.Delete(path);
            }
            Assert.Equal(new[] { 1.5, -2 }, ByteSerializer.Deserialize<double[]>(ByteSerializer.Serialize(new[] { 1.5, -2 })));
            // the bytes hold the serialized object and nothing after it
            var bytes = new MemoryStream(ByteSerializer.Serialize("probe"));
            // Reading the bytes with BinaryFormatter and finding the stream at its end shows that
            // ByteSerializer writes one formatted object and nothing after it.
            new BinaryFormatter().Deserialize(bytes);
            Assert.Equal(bytes.Length, bytes.Position);
        }

        [Fact]
        public void DeserializesAFileOthersHoldOpenForReading()
        {
            string path = Path.GetTempFileName();
            try
            {
                new XmlSerialization().Serialize(new Item { Name = "x" }, path);
                // The handle shares the file for reading only, so the deserializer succeeds only
                // if it opens the file for reading alone, without asking for write access.
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.Equal("x", new XmlSerialization().Deserialize<Item>(path).Name);
                FileSerialization.Serialize(new Item { Name = "y" }, path);
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    Assert.Equal("y", FileSerialization.Deserialize<Item>(path).Name);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
