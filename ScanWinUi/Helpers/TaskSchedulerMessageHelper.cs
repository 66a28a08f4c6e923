using System.Collections.Generic;

namespace ScanWinUi.Helpers
{
    /// <summary>
    /// Text for the result codes the Task Scheduler reports as a task's last run result.
    /// </summary>
    public static class TaskSchedulerMessageHelper
    {
        /// <summary>
        /// Keys are the codes as Int32; the HRESULTs above int.MaxValue are cast unchecked, so they
        /// are stored as negative numbers and match LastTaskResult as it is reported.
        /// </summary>
        private static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            { 0, "The operation completed successfully." },
            { 1, "Incorrect function called or unknown function called." },
            { 2, "File not found." },
            { 10, "The environment is incorrect." },
            { 267008, "The task is ready to run at its next scheduled time." },
            { 267009, "The task is currently running." },
            { 267010, "The task will not run at the scheduled times because it has been disabled." },
            { 267011, "The task has not yet run." },
            { 267012, "There are no more runs scheduled for this task." },
            { 267013, "One or more of the properties that are needed to run this task on a schedule have not been set." },
            { 267014, "The last run of the task was terminated by the user." },
            { 267015, "Either the task has no triggers or the existing triggers are disabled or not set." },
            { 267016, "Event triggers do not have set run times." },
            { unchecked((int)0x8004130F), "Credentials became corrupted." },
            { unchecked((int)0x8004131F), "An instance of this task is already running." },
            { unchecked((int)0x80041326), "The task is disabled." },
            { unchecked((int)0x800704DD), "The service is not available (is 'Run only when a user is logged on' checked?)." },
            { unchecked((int)0x800710E0), "The operator or administrator has refused the request." },
            { unchecked((int)0xC000013A), "The application terminated as a result of a CTRL+C." },
            { unchecked((int)0xC06D007E), "Unknown software exception." }
        };

        /// <summary>
        /// The text of a known code; any other code, such as a scanner's exit code, is shown as
        /// its number in decimal and hexadecimal.
        /// </summary>
        public static string ParseMessageConstant(int result)
        {
            string message;
            // An unknown code never throws; it falls through to the numeric text.
            if (Messages.TryGetValue(result, out message))
            {
                return message;
            }

            // For example 5 gives "The last run returned 5 (0x00000005)."; a negative code shows
            // its two's-complement hex, -1 as 0xFFFFFFFF.
            return "The last run returned " + result + " (0x" + result.ToString("X8") + ").";
        }
    }
}
