/*
 * Holds one named statistic, serialized as a statistic element with the name as its key attribute
 * and the value as text.
 */
using System.Xml.Serialization;

namespace WELVAVEX.Common.Logger
{
    [XmlRoot("statistic")]
    public class Statistic
    {
        [XmlAttribute("key")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }

        public Statistic()
        {
        }

        public Statistic(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
