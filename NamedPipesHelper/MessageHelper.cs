/*
 * Converts command and response objects to and from XML text for the pipe protocol. Each encode
 * call yields a single line with no XML declaration or namespace attributes, so the client and
 * server can frame messages with WriteLine and ReadLine. Each decode call parses such a line back
 * into its type.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace NamedPipesHelper
{
    public static class MessageHelper
    {
        public static MessageItem DecodeMessage(string data) => 
            Deserialize<MessageItem>(data);

        public static string EncodeMessage(MessageItem item) =>
            Serialize(item);

        public static ResponseItem DecodeResponse(string data) =>
            Deserialize<ResponseItem>(data);

        public static string EncodeResponse(ResponseItem item) =>
            Serialize(item);

        /// <summary>
        /// Builds a new serializer for T on each call; text that is not valid XML for T makes
        /// Deserialize throw an InvalidOperationException.
        /// </summary>
        private static T Deserialize<T>(string input) where T : class
        {
            var ser = new XmlSerializer(typeof(T));

            using (StringReader sr = new StringReader(input))
            {
                return (T)ser.Deserialize(sr);
            }
        }

        private static string Serialize<T>(T input)
        {            
            // Mapping an empty prefix to an empty namespace stops the serializer adding its
            // default xsi and xsd declarations to the root element.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            XmlWriterSettings settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = false,
                NewLineChars = string.Empty,
                NewLineHandling = NewLineHandling.None
            };

            // Uses the runtime type rather than T, so an instance of a derived type is written
            // with its own members.
            var ser = new XmlSerializer(input.GetType());

            using (var stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                {
                    ser.Serialize(writer, input, ns);
                    // Line breaks inside values are written as character references, so they
                    // survive and the message stays on one line.
                    return stringWriter.ToString().Replace("\r", "&#xD;").Replace("\n", "&#xA;");
                }
            }
        }
    }
}
