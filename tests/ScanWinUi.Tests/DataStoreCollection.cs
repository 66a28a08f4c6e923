using System;
using System.IO;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using Xunit;

namespace ScanWinUi.Tests
{
    /// <summary>
    /// The data store is a singleton bound to its path on first use: every test that touches it
    /// belongs to this collection, which points Options at a folder of its own first.
    /// </summary>
    [CollectionDefinition("DataStore")]
    public class DataStoreCollection : ICollectionFixture<DataStoreFolder>
    {
    }

    public class DataStoreFolder
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "ScanWinUiTests-" + Guid.NewGuid().ToString("N"));

        public DataStoreFolder()
        {
            Directory.CreateDirectory(Folder);
            Options.Instance.AppSetting_DataStorePath = Folder;
        }
    }
}
