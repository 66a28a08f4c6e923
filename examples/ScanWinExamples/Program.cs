/*
 * Dispatches on the first argument to one verb method and passes it the remaining arguments; an
 * unknown or missing verb prints the usage line and returns 2.
 */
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
            // The range args[1..] drops the verb, so "pit a.pit" gives ["a.pit"]; with no
            // arguments the empty args array itself is reused.
            var rest = args.Length > 0 ? args[1..] : args;
            switch (verb)
            {
                case "secureapp": return SecureAppVerb(rest);
                case "pit": return PitVerb(rest);
                case "logger": return LoggerVerb(rest);
                case "pipes": return PipesVerb(rest);
                case "audit": return AuditVerb(rest);
                case "datastore": return DataStoreVerb(rest);
                default:
                    Console.Error.WriteLine("usage: ScanWinExamples secureapp [product] | pit <file> | logger <folder> <message>... | pipes | audit <folder> | datastore <store folder> import <folder> | export <base name> | files <folder>");
                    return 2;
            }
        }
    }
}
