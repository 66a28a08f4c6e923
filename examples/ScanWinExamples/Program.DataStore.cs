using System;
using System.IO;
using WELVAVEX.Common.Logger;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;

namespace ScanWinExamples
{
    public static partial class Program
    {
        /// <summary>
        /// datastore &lt;store folder&gt; import &lt;folder&gt; | export &lt;base name&gt; | files &lt;folder&gt;:
        /// points the data store at the store folder, then imports data stores and saves, writes the
        /// reports, or saves the collected files; prints the logger's screen messages and its report.
        /// </summary>
        private static int DataStoreVerb(string[] args)
        {
            if (args.Length < 3 || (args[1] != "import" && args[1] != "export" && args[1] != "files"))
            {
                Console.Error.WriteLine("usage: datastore <store folder> import <folder> | export <base name> | files <folder>");
                return 2;
            }
            var logger = BasicLogger.Instance;
            logger.ScreenMessages += (s, e) => Console.WriteLine($"screen: {e.Level} {e.Source}: {e.Message}");
            Directory.CreateDirectory(args[0]);
            Options.Instance.AppSetting_DataStorePath = args[0];
            var dataStore = DataStore.Instance;
            switch (args[1])
            {
                case "import":
                    new Importer().ImportFromFolder(args[2]);
                    dataStore.SaveDataStore();
                    break;
                case "export":
                    new Reports().SaveReports(args[2]);
                    break;
                default:
                    new Reports().SaveCollectedFiles(args[2]);
                    break;
            }
            Console.WriteLine($"data store {dataStore.DATASTORE}: {dataStore.Computers.Count} computers, {dataStore.Log.Count} log items");
            Console.WriteLine(logger.GetAsText());
            return 0;
        }
    }
}
