using System.IO;
using System.Xml.Serialization;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class XmlHelper
    {
        /// <summary>
        /// Writes the object to the file with <see cref="XmlSerializer"/>; append adds to an existing file instead of replacing it.
        /// </summary>
        public static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = new StreamWriter(filePath, append))
            {
                serializer.Serialize(writer, objectToWrite);
            }
        }

        /// <summary>
        /// Reads an object of type T from the file; a file of another root type throws <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public static T ReadFromXmlFile<T>(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(filePath))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
