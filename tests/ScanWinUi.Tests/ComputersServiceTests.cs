/*
 * Checks that ComputersService.Refresh hands back the data store's own Computers collection. It
 * also checks that a later Refresh picks up computers written to the store's XML file between the
 * calls.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ScanWin.Tests;
using ScanWinUi.Model;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using Xunit;

namespace ScanWinUi.Tests
{
    [Collection("DataStore")]
    public class ComputersServiceTests
    {
        private readonly string _file;

        public ComputersServiceTests(DataStoreFolder store)
        {
            // The path sits in the folder supplied by the shared DataStore fixture, so the file
            // written below is the one the second Refresh is expected to see.
            _file = Path.Combine(store.Folder, "DataStore.xml");
        }

        [Fact]
        public async Task RefreshReturnsTheStoresComputersAndReloadsTheFileAfterwards()
        {
            var service = new ComputersService();
            // Assert.Same requires the identical instance, not an equal copy.
            Assert.Same(DataStore.Instance.Computers, await service.Refresh());

            var model = new DataStoreModel();
            model.Computers.Add(new Computer { DiscoveryName = "PC1" });
            model.Computers.Add(new Computer { DiscoveryName = "PC2" });
            XmlHelper.WriteToXmlFile(_file, model, false);

            // The computers were built with DiscoveryName only, so this expects Name to be filled
            // from DiscoveryName after the reload, in the order written.
            Assert.Equal(new[] { "PC1", "PC2" }, (await service.Refresh()).Select(c => c.Name));
        }
    }
}
