using System.IO;
using System.Xml.Serialization;

namespace DicomViewer.Common
{
    /// <summary>
    /// Reads and writes a whole object as an XML file.
    /// </summary>
    public static class CommonXmlSerializer
    {
        /// <summary>
        /// Creates the file's folder when it is missing and replaces an existing file.
        /// </summary>
        public static void SerializeToFile<T>(string path, T value)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        public static T DeserializeFromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
