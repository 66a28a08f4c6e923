/*
 * Holds one logged message in a form that XmlSerializer writes as a log element, with level, date
 * and source attributes and the text as content.
 */
using System;
using System.Xml.Serialization;
using WELVAVEX.Common.Logger.Enums;

namespace WELVAVEX.Common.Logger 
{
    public class Message
    {
        [XmlAttribute("logLevel")]
        public MessageLevel Level { get; set; }
        [XmlAttribute("date")]
        public DateTime Time { get; set; }
        [XmlAttribute("source")]
        public string Source { get; set; }
        [XmlText]
        public string MessageText { get; set; }

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer.
        /// </summary>
        public Message()
        {
        }

        public Message(MessageLevel level, string source, string message)
        {
            Level = level;
            Source = source;
            MessageText = message;
            // Stamped with the local time at creation.
            Time = DateTime.Now;
        }
    }
}
