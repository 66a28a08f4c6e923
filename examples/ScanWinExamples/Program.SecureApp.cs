/*
 * Prints the licence check without and with a product name, then the diagnostics text; it returns
 * 0 whatever the checks say.
 */
using System;

namespace ScanWinExamples
{
    public static partial class Program
    {
        /// <summary>secureapp [product]: the licence check, as the programs make it.</summary>
        private static int SecureAppVerb(string[] args)
        {
            var secureApp = new WELVAVEX.Common.SecureApp.SecureApp();
            Console.WriteLine($"IsValid()          : {secureApp.IsValid()}");
            // With no argument, null is passed.
            var product = args.Length > 0 ? args[0] : null;
            Console.WriteLine($"IsValid({product}) : {secureApp.IsValid(product)}");
            Console.Write(secureApp.Diagnostics());
            return 0;
        }
    }
}
