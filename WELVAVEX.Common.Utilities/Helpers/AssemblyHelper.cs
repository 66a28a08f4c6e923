using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// The folder that holds the program's assemblies (this library sits beside them).
        /// </summary>
        public static string GetExecutingAssemblyPath()
        {
            string location = Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrEmpty(location))
            {
                // Single-file programs have no assembly location; their base folder is the same.
                return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            return Path.GetDirectoryName(location);
        }

        /// <summary>
        /// The version of the assembly that calls this method, e.g. "1.2.0.0".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingAssemblyVersion()
        {
            Version version = Assembly.GetCallingAssembly().GetName().Version;
            return version == null ? string.Empty : version.ToString();
        }
    }
}
