/*
 * Runs the AIT.exe executable, found beside the running assembly, as a hidden child process to
 * scan, import or export. StartScan turns a ScanConfig into command-line switches, while Export
 * and Import pass a single path. Every switch value goes through QuoteArgument so paths with
 * spaces, quotes or trailing backslashes reach AIT.exe intact. These calls block until the process
 * exits, and its standard output and error lines are forwarded to the handler given to the
 * constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Data_Store;
using ScanWinUi.Model;

namespace ScanWinUi
{
    public class ScanWinRunner
    {
        private const string _scanWinAssembly = "AIT.exe";
        private readonly string _scanWinFolder;
        private readonly string _datastoreFolder;

        public event DataReceivedEventHandler OutputHandler;

        public ScanWinRunner(DataReceivedEventHandler handler)
        {
            // Subscribe a non-null handler here, because RunScanWinAsync binds
            // OutputHandler.Invoke and throws if the event has no subscribers.
            OutputHandler += handler;
            _scanWinFolder = GetApplicationFolder();
            _datastoreFolder = GetDataStoreFolder();
        }

        private static string GetApplicationFolder()
        {
            return AssemblyHelper.GetExecutingAssemblyPath();
        }

        private static string GetDataStoreFolder()
        {
            return DataStore.Instance.DATASTOREFOLDERPATH;
        }

        /// <summary>
        /// Output is read through events, but the method blocks until exit; the parameterless
        /// WaitForExit also waits until the redirected asynchronous output has been fully
        /// delivered.
        /// </summary>
        private void RunScanWinAsync(string arguments)
        {
            var fullPath = GetScanWinPath();

            using var process = new Process
            {
                StartInfo =
                {
                    FileName = fullPath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = _scanWinFolder
                }
            };
            // The method group captures the delegate as it is at this moment, so handlers added to
            // OutputHandler afterwards do not receive this run's lines.
            process.OutputDataReceived += OutputHandler.Invoke;
            process.ErrorDataReceived += OutputHandler.Invoke;
            process.Start();

            // These calls must follow Start; the handlers then run on thread-pool threads, not on
            // the caller's thread.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // waits for the app to exit before displaying 
            process.WaitForExit();
        }

        /// <summary>
        /// Reads all standard output, then all standard error, and writes both to the console
        /// instead of to OutputHandler.
        /// </summary>
        private void RunScanWinSync(string arguments)
        {
            var fullPath = GetScanWinPath();

            using var process = new Process
            {
                StartInfo =
                {
                    FileName = fullPath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = _scanWinFolder
                }
            };
            process.Start();
            // get output and display it
            Console.WriteLine(process.StandardOutput.ReadToEnd());
            // get error and display it
            Console.WriteLine(process.StandardError.ReadToEnd());

            // waits for the app to exit before displaying 
            process.WaitForExit();
        }

        /// <summary>
        /// Throws FileNotFoundException carrying the full path if AIT.exe is absent.
        /// </summary>
        public string GetScanWinPath()
        {
            var fullPath = Path.Combine(_scanWinFolder, _scanWinAssembly);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("AIT.exe was not found", fullPath);
            }
            return fullPath;
        }

        public void Export(string path)
        {
            // For example, C:\Out becomes /output="C:\Out" /export.
            var arguments = "/output=" + QuoteArgument(path) + " /export";
            RunScanWinAsync(arguments);
        }

        public void Import(string path)
        {
            var arguments = "/import=" + QuoteArgument(path);
            RunScanWinAsync(arguments);
        }

        public void StartScan(ScanConfig scanConfig)
        {
            string arguments = GetArgumentsFromScanConfig(scanConfig);
            RunScanWinAsync(arguments);
        }

        /// <summary>
        /// Starts the path through the shell, so a folder opens in its associated shell handler.
        /// </summary>
        public static void OpenExplorer(string path)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = path,
                    UseShellExecute = true
                }
            };
            process.Start();
        }

        /// <summary>
        /// Quotes a value for Windows command-line parsing; null or empty becomes "" so the switch
        /// still receives an explicit empty argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            // Backslashes before a quote are doubled and the quote is escaped, e.g. x\"y becomes
            // x\\\"y.
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote, e.g.
            // C:\Temp\ becomes "C:\Temp\\", which parses back as C:\Temp\.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        private string GetArgumentsFromScanConfig(ScanConfig scanConfig)
        {
            var argumentsBuilder = new StringBuilder();

            if (!scanConfig.IsWindowsIntegrated)
	        {
		        string credentials;
                // With a user name but an empty password, the user name is passed as is; in every
                // other case, including an empty user name, both values go through
                // EncryptionHelper.
                if (!string.IsNullOrEmpty(scanConfig.UserName) && string.IsNullOrEmpty(scanConfig.Password))
			    {
				    //Already encrypted by CLI
				    credentials = scanConfig.UserName;
			    }
			    else
			    {
				    credentials = EncryptionHelper.EncryptCredentialsCmdSafe(scanConfig.UserName, scanConfig.Password);
			    }

		        argumentsBuilder.Append("/cred=" + QuoteArgument(credentials) + " ");
	        }

            // The discovery flags are checked independently, so several discovery switches can be
            // emitted together.
            if (scanConfig.IsActiveDirectoryScan)
            {
                // The same domain value is sent for both /domain and /exchange.
                argumentsBuilder.Append("/domain=" + QuoteArgument(scanConfig.AdDomain) + " /exchange=" + QuoteArgument(scanConfig.AdDomain) + " ");
            }

            if (scanConfig.IsIpRangeScan)
            {
                argumentsBuilder.Append("/iprange=" + QuoteArgument(scanConfig.IpRange_Start + "-" + scanConfig.IpRange_End) + " ");
            }

            if (scanConfig.IsDeviceListScan)
            {
                argumentsBuilder.Append("/file=" + QuoteArgument(scanConfig.DeviceFile) + " ");
            }

            if (scanConfig.IsIndividualDeviceScan)
            {
                argumentsBuilder.Append("/computer=" + QuoteArgument(scanConfig.Device) + " ");
            }

            // Each switch ends with a space so the next one appended stays a separate argument.
            if (scanConfig.ForceReScan)
            {
                argumentsBuilder.Append("/scanall ");
            }

            if (scanConfig.IncludeAutodesk)
            {
                argumentsBuilder.Append("/autodesk ");
            }

            if (scanConfig.IncludeSiemens)
            {
                argumentsBuilder.Append("/siemens ");
            }

            if (scanConfig.IncludeSoftwareLog)
            {
                argumentsBuilder.Append("/sl ");
            }

            if (scanConfig.IncludeSoftwareLastUsed)
            {
                argumentsBuilder.Append("/lu ");
            }

            if (scanConfig.IsDiscoverOnly)
            {
                argumentsBuilder.Append("/do ");
            }

            // The output folder is always appended last, so the finished string has no trailing
            // space.
            var outputPath = Path.Combine(_datastoreFolder, "Output");
            argumentsBuilder.Append("/output=" + QuoteArgument(outputPath));

            return argumentsBuilder.ToString();
        }
    }
}
