// Stand-in for MahApps.Metro (not served by NuGet here): written from ScanWinUi's callers only.
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// A named accent: the resource dictionary that holds its colours and brushes.
    /// </summary>
    public class Accent
    {
        public Accent(string name, ResourceDictionary resources)
        {
            Name = name;
            Resources = resources;
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }
}
