/*
 * Keeps the process-wide lists of messages and statistics behind a lazily created singleton and
 * serializes them to XML. AddMessage and AddStatistic append an entry and remember it as the
 * latest; Clear replaces both lists. The XML root is DataExtractLogs, holding a statistics element
 * of statistic items and a logs element of log items.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using WELVAVEX.Common.Logger.Enums;

namespace WELVAVEX.Common.Logger 
{
    [XmlRoot("DataExtractLogs")]
    public class MessagesAndStatistics
    {
        private Message lastMessage;
        private Statistic lastStatistic;
        private static MessagesAndStatistics instance;

        [XmlArray("statistics")]
        [XmlArrayItem(typeof(Statistic), ElementName ="statistic")]
        public List<Statistic> statistics;

        [XmlArray("logs")]
        [XmlArrayItem(typeof(Message), ElementName = "log")]
        public List<Message> messages;

        /// <summary>
        /// XmlSerializer skips read-only properties, so these latest entries are not written; Clear
        /// leaves them unchanged.
        /// </summary>
        public Message LastMessage => lastMessage;

        public Statistic LastStatistic => lastStatistic;

        private MessagesAndStatistics()
        {
            messages = new List<Message>();
            statistics = new List<Statistic>();
        }

        public static MessagesAndStatistics Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MessagesAndStatistics();
                }
                return instance;
            }
        }

        public void AddMessage(MessageLevel level, string source, string message)
        {
            var newMessage = new Message(level, source, message);
            messages.Add(newMessage);
            lastMessage = newMessage;
        }

        public void AddStatistic(string name, string value)
        {
            var newStatistic = new Statistic()
            {
                Name = name,
                Value = value
            };
            statistics.Add(newStatistic);
            lastStatistic = newStatistic;
        }

        public void Clear()
        {
            // New lists rather than Clear(), so a list reference taken earlier keeps its old
            // entries.
            messages = new List<Message>();
            statistics = new List<Statistic>();
        }

        public void Serialize(string filename)
        {
            var serializer = new XmlSerializer(typeof(MessagesAndStatistics));
            using(TextWriter tw = new StreamWriter(filename))
            {
                // Writes the singleton, the only instance this type creates, and overwrites any
                // existing file.
                serializer.Serialize(tw, Instance);
            }
        }
    }
}
