using System;

namespace ScanWinExamples
{
    /// <summary>
    /// One verb per library; each verb lives in its own Program.*.cs file.
    /// </summary>
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            var verb = args.Length > 0 ? args[0] : string.Empty;
            var rest = args.Length > 0 ? args[1..] : args;
            switch (verb)
            {
                case "secureapp": return SecureAppVerb(rest);
                case "pit": return PitVerb(rest);
                case "logger": return LoggerVerb(rest);
                case "audit": return AuditVerb(rest);
                default:
                    Console.Error.WriteLine("usage: ScanWinExamples secureapp [product] | pit <file> | logger <folder> <message>... | audit <folder>");
                    return 2;
            }
        }
    }
}
