/*
 * Declares the contract BasicLogger implements: messages routed by destination, named statistics,
 * XML or text export, and the ScreenMessages event raised for messages sent to the screen.
 */
using System;

namespace WELVAVEX.Common.Logger
{
    /// <summary>
    ///     The interface for a basic logger
    /// </summary>
    public interface ILogger
    {
        event EventHandler<LoggerEventArgs> ScreenMessages;

        void LogMessage(Enums.LogTo logTo, Enums.MessageLevel level, string source, string message);
        void LogMessage(Enums.LogTo logTo, Enums.MessageLevel level, string source, Exception exception);

        void LogStatistic(string name, string value);

        /// <summary>
        /// Writes XML, whereas SaveAsText writes the GetAsText report.
        /// </summary>
        void Save(string fileName);

        void SaveAsText(string fileName);

        string GetAsText();
    }
}
