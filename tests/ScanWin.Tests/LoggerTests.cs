/*
 * Exercises the shared BasicLogger. The first test checks how LogTo sends a message to the stored
 * log, to ScreenMessages subscribers, or to both. The second checks how the stored log and
 * statistics are saved as XML and rendered as text. Since the logger keeps everything logged by
 * any test, each test tags its messages with a fresh GUID and looks for those, instead of counting
 * entries or expecting fixed positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using Xunit;

namespace ScanWin.Tests
{
    public class LoggerTests
    {
        // GetAsText reads the store under the logger's lock, while other tests log beside this one.
        private static bool Recorded(string text) =>
            BasicLogger.Instance.GetAsText().Contains(" : " + text + Environment.NewLine);

        [Fact]
        public void RoutesFileScreenAndBoth()
        {
            var logger = BasicLogger.Instance;
            var screen = new List<string>();
            EventHandler<LoggerEventArgs> handler = (s, e) => screen.Add(e.Message);
            // The handler is removed in finally, so a failed assert does not leave it attached to
            // the shared logger.
            logger.ScreenMessages += handler;
            try
            {
                var id = Guid.NewGuid().ToString();
                logger.LogMessage(LogTo.File, MessageLevel.Warning, "test", "file " + id);
                // The tab here and the CR LF below are expected to be stripped, so the recorded
                // text runs the word straight into the id.
                logger.LogMessage(LogTo.Screen, MessageLevel.Warning, "test", "screen\t" + id);
                // For an exception with an inner one, the asserts expect the inner message to be
                // logged, not the outer "outer".
                logger.LogMessage(LogTo.Both, MessageLevel.Warning, "test", new InvalidOperationException("outer", new Exception("both\r\n" + id)));

                Assert.True(Recorded("file " + id));
                Assert.False(Recorded("screen" + id));
                Assert.True(Recorded("both" + id));
                Assert.DoesNotContain("file " + id, screen);
                Assert.Contains("screen" + id, screen);
                Assert.Contains("both" + id, screen);
            }
            finally
            {
                logger.ScreenMessages -= handler;
            }
        }

        [Fact]
        public void SavesXmlAndFormatsText()
        {
            var logger = BasicLogger.Instance;
            var id = Guid.NewGuid().ToString();
            // Logged as Error but read back as Critical in both the XML and the text, which is the
            // level the logger records for it.
            logger.LogMessage(LogTo.File, MessageLevel.Error, "xmltest", id);
            logger.LogStatistic("A statistic name that is longer than forty characters", id);

            var file = Path.GetTempFileName();
            try
            {
                // The saved file has a DataExtractLogs root with statistics and logs sections.
                // Entries are picked out by their GUID value, since the file holds everything
                // logged so far.
                logger.Save(file);
                var root = XDocument.Load(file).Root;
                Assert.Equal("DataExtractLogs", root.Name.LocalName);
                var statistic = root.Element("statistics").Elements("statistic").Single(s => s.Value == id);
                Assert.Equal("A statistic name that is longer than forty characters", (string)statistic.Attribute("key"));
                var log = root.Element("logs").Elements("log").Single(l => l.Value == id);
                Assert.Equal("xmltest", (string)log.Attribute("source"));
                Assert.Equal(MessageLevel.Critical, Enum.Parse<MessageLevel>((string)log.Attribute("logLevel")));
            }
            finally
            {
                File.Delete(file);
            }

            // The text opens with a Statistics heading and a Date Run line, and its last non-empty
            // line is the total time taken.
            var lines = logger.GetAsText().Split(Environment.NewLine);
            Assert.Equal("Statistics", lines[0]);
            // Names are padded to at most 40 columns, and a longer one is not cut.
            Assert.StartsWith("Date Run".PadRight(40) + " : ", lines[1]);
            Assert.Contains("A statistic name that is longer than forty characters : " + id, lines);
            Assert.Contains(lines, l => l.EndsWith(" : xmltest : " + MessageLevel.Critical + " : " + id));
            Assert.StartsWith("Total Time Taken : ", lines.Last(l => l.Length > 0));
        }
    }
}
