// Stand-in for MahApps.Metro (not served by NuGet here): written from ScanWinUi's callers only.
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// A named base theme (light or dark): the resource dictionary that holds its brushes.
    /// </summary>
    public class AppTheme
    {
        public AppTheme(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }
}
