/*
 * Logs each message after the folder to both targets, records their count as a statistic, and
 * saves the logger's content as XML and as text in the folder; the ScreenMessages handler echoes
 * whatever the logger sends to the screen.
 */
using System;
using System.IO;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;

namespace ScanWinExamples
{
    public static partial class Program
    {
        /// <summary>logger &lt;folder&gt; &lt;message&gt;...: logs to Both, saves log.xml and log.txt.</summary>
        private static int LoggerVerb(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: logger <folder> <message>...");
                return 2;
            }
            var logger = BasicLogger.Instance;
            logger.ScreenMessages += (s, e) => Console.WriteLine($"screen: {e.Level} {e.Source}: {e.Message}");
            // Starts at 1 because args[0] is the folder; with only a folder given, no message is
            // logged.
            for (var i = 1; i < args.Length; i++)
            {
                logger.LogMessage(LogTo.Both, MessageLevel.Information, "ScanWinExamples", args[i]);
            }
            // For example, a folder plus two messages gives "2".
            logger.LogStatistic("Messages", (args.Length - 1).ToString());
            Directory.CreateDirectory(args[0]);
            logger.Save(Path.Combine(args[0], "log.xml"));
            logger.SaveAsText(Path.Combine(args[0], "log.txt"));
            Console.WriteLine($"wrote {Path.Combine(args[0], "log.xml")} and {Path.Combine(args[0], "log.txt")}");
            return 0;
        }
    }
}
