using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class LaunchProcessHelper
    {
        /// <summary>
        /// Starts fileName with the arguments (null for none). With fromApplicationFolder the file is
        /// taken from the program's own folder; with waitForExit the task ends when the process exits.
        /// </summary>
        public static async Task LaunchProcessAsync(string fileName, string arguments, bool fromApplicationFolder, bool waitForExit)
        {
            string filePath = fromApplicationFolder ? Path.Combine(AssemblyHelper.GetExecutingAssemblyPath(), fileName) : fileName;
            ProcessStartInfo startInfo = new ProcessStartInfo(filePath)
            {
                Arguments = arguments ?? string.Empty,
                UseShellExecute = false
            };
            if (fromApplicationFolder)
            {
                startInfo.WorkingDirectory = AssemblyHelper.GetExecutingAssemblyPath();
            }

            using (Process process = Process.Start(startInfo))
            {
                if (waitForExit && process != null)
                {
                    await process.WaitForExitAsync();
                }
            }
        }
    }
}
