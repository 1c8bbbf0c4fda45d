using System;
using System.IO;
using JALDATIX.Utils;
using Xunit;

namespace Tests.Utils
{
    public class SerializationTests
    {
        [Serializable]
        public class Item
        {
            public string Name;
            public int Count;
        }

        [Fact]
        public void RoundTripsThroughXmlFileAndBytes()
        {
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
        }
    }
}
