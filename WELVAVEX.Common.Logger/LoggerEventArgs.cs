/*
 * Carries one screen-bound log entry to ScreenMessages handlers, stamped with the time it was
 * raised.
 */
using System;

namespace WELVAVEX.Common.Logger
{
    public class LoggerEventArgs : EventArgs
    {
        public Enums.MessageLevel Level { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }

        public DateTime Time { get; set; }
    }
}
