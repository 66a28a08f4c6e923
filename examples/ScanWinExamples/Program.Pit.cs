/*
 * Decodes one file twice, once from its path and once from bytes read here, and prints each result
 * with its entry list. If either decode fails, it prints the shared logger's text and returns 1.
 */
using System;
using System.IO;
using WELVAVEX.Common.AutodeskPitFileDecoder;
using WELVAVEX.Common.Logger;

namespace ScanWinExamples
{
    public static partial class Program
    {
        /// <summary>pit &lt;file&gt;: decodes the file by path and by its bytes.</summary>
        private static int PitVerb(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: pit <file>");
                return 2;
            }
            var decoder = new AutodeskPitDecoder();
            var byPath = decoder.DecodePitFile(args[0], out var pathEntries);
            Console.WriteLine($"By path: {byPath}, {pathEntries.Count} entries");
            pathEntries.ForEach(e => Console.WriteLine(e));
            // A missing file becomes an empty byte array, so the byte overload still runs instead
            // of ReadAllBytes throwing.
            var bytes = File.Exists(args[0]) ? File.ReadAllBytes(args[0]) : Array.Empty<byte>();
            var byBytes = decoder.DecodePitFile(bytes, out var byteEntries);
            Console.WriteLine($"By bytes: {byBytes}, {byteEntries.Count} entries");
            byteEntries.ForEach(e => Console.WriteLine(e));
            if (!byPath || !byBytes)
            {
                Console.WriteLine(BasicLogger.Instance.GetAsText());
                return 1;
            }
            return 0;
        }
    }
}
