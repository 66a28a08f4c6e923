/*
 * Defines the logger's option sets: exit codes, message severity and output destination, each with
 * alias names that share the values of the core members.
 */
namespace WELVAVEX.Common.Logger
{
    namespace Enums
    {
        public enum ExitStatus
        {
            Success = 0,
            Error = 1
        }

        /// <summary>
        ///     The severity of logged issues
        /// </summary>
        public enum MessageLevel
        {
            Critical = 0,
            Warning = 1,
            Information = 2,
            Verbose = 3,
            Debug = Verbose,
            Info = Information,
            /// <summary>
            /// Aliases share numeric values, so Enum.ToString and XML output may emit any name with
            /// that value, such as Critical for a message logged as Error.
            /// </summary>
            Error = Critical,
            Fatal = Critical,
            Exception = Critical
        }

        public enum LogTo
        {
            Screen = 0,
            File = 1,
            Both = 2,
            UI = Screen,
            Console = Screen,
            RawData = File,
            Logger = File,
            Everything = Both,
            All = Both
        }
        
    }
}
