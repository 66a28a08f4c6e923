/*
 * Provides a process-wide logger that records messages and named statistics and can pass messages
 * on to subscribers. Callers get the single instance through Instance. Each log call strips tabs
 * and line breaks. Then, under one lock, it appends to the shared MessagesAndStatistics store for
 * File or Both, and raises ScreenMessages for Screen or Both. Save writes the store as XML, while
 * GetAsText and SaveAsText render statistics, messages and the time elapsed since the logger was
 * created as plain text. After Dispose, the save and text methods report an error through
 * ScreenMessages instead of producing output.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WELVAVEX.Common.Logger
{
    public class BasicLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Guards every read and write of the shared store and the raising of ScreenMessages. C#
        /// lock is reentrant, so SaveAsText can call GetAsText, and a handler on the same thread
        /// can log again, without deadlocking.
        /// </summary>
        private readonly object _lock = new object();
        private static BasicLogger _instance;
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// The process-wide store, so anything else using MessagesAndStatistics.Instance sees, and
        /// can clear, the same entries.
        /// </summary>
        private MessagesAndStatistics _mas;
        private Stopwatch _stopWatch;

        public event EventHandler<LoggerEventArgs> ScreenMessages;

        private BasicLogger()
        {
            _stopWatch = new Stopwatch();
            // Started at construction, so TimeTaken measures from the first access to Instance.
            _stopWatch.Start();
            _mas = MessagesAndStatistics.Instance;
            // These two statistics are appended once, when the singleton is first created.
            _mas.AddStatistic("Date Run", DateTime.Now.ToShortDateString());
            _mas.AddStatistic("Time Run", DateTime.Now.ToShortTimeString());
        }

        public static ILogger Instance
        {
            get
            {
                // The lock is taken on every read, not just the first, so two threads cannot both
                // create an instance.
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new BasicLogger();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Explicit implementation, reachable only through an ILogger reference such as the one
        /// Instance returns. A null message throws from Regex.Replace before the lock is taken.
        /// LogTo aliases resolve to Screen, File or Both, so Console, for example, goes only to
        /// subscribers.
        /// </summary>
        void ILogger.LogMessage(Enums.LogTo logTo, Enums.MessageLevel level, string source, string message)
        {
            message = RemoveExtendedCharacters(message);
            lock (_lock)
            {
                if (logTo == Enums.LogTo.File || logTo == Enums.LogTo.Both)
                {
                    _mas.AddMessage(level, source, message);
                }

                if (logTo == Enums.LogTo.Screen || logTo == Enums.LogTo.Both)
                {
                    LogToScreen(level, source, message);
                }
            }
        }

        public void LogMessage(Enums.LogTo logTo, Enums.MessageLevel level, string source, Exception exception)
        {
            // Only the innermost exception's message is logged, so the outer messages of a wrapper
            // and any stack trace are dropped; a null exception throws here.
            var exceptionBase = exception.GetBaseException();
            var message = RemoveExtendedCharacters(exceptionBase.Message);

            lock (_lock)
            {
                if (logTo == Enums.LogTo.File || logTo == Enums.LogTo.Both)
                {
                    _mas.AddMessage(level, source, message);
                }

                if (logTo == Enums.LogTo.Screen || logTo == Enums.LogTo.Both)
                {
                    LogToScreen(level, source, message);
                }
            }
        }

        private void LogToScreen(Enums.MessageLevel level, string source, string message)
        {
            // Time is taken here, separately from the time the stored Message records, so the two
            // can differ slightly.
            var loggerargs = new LoggerEventArgs
            {
                Level = level,
                Source = source,
                Message = message,
                Time = DateTime.Now
            };
            LogToScreen(loggerargs);
        }

        void ILogger.LogStatistic(string name, string value)
        {
            value = RemoveExtendedCharacters(value);
            lock (_lock)
            {
                _mas.AddStatistic(name, value);
            }
        }

        void ILogger.Save(string fileName)
        {
            lock (_lock)
            {
                // Reports through ScreenMessages rather than throwing, so with no subscribers the
                // call does nothing visible.
                if (_mas == null || disposedValue)
                {
                    LogToScreen(Enums.MessageLevel.Critical, "BasicLogger.Save",
                        "Error: Logger is in the process of being disposed.");
                    return;
                }

                // Overwrites the file with the whole store as XML; I/O exceptions reach the
                // caller.
                _mas.Serialize(fileName);
            }
        }

        /// <summary>
        /// Handlers run synchronously on the logging thread while _lock is held; a derived class
        /// can override this to send screen output elsewhere.
        /// </summary>
        protected virtual void LogToScreen(LoggerEventArgs e)
        {
            ScreenMessages?.Invoke(this, e);
        }

        string ILogger.GetAsText()
        {
            lock (_lock)
            {
                if (_mas == null || disposedValue)
                {
                    LogToScreen(Enums.MessageLevel.Critical, "BasicLogger.GetAsText",
                        "Error: Logger is in the process of being disposed.");
                    return string.Empty;
                }

                try
                {
                    var sb = new StringBuilder();
                    if (_mas.statistics != null && _mas.statistics.Any())
                    {
                        var maxLength = _mas.statistics.Select(s => s.Name.Length).Max();
                        // The name column is the longest name plus one, at least 10 and at most
                        // 40: a longest name of 8 gives 10, 20 gives 21, and 50 gives 40. PadRight
                        // does not truncate, so names over 40 characters push their colon further
                        // right.
                        var wantedLength = Math.Max(10, maxLength + 1);
                        if (wantedLength > 40)
                        {
                            wantedLength = 40;
                        }

                        sb.AppendLine("Statistics");
                        foreach (var statistic in _mas.statistics)
                        {
                            sb.AppendLine(statistic.Name.PadRight(wantedLength, ' ') + " : " + statistic.Value);
                        }
                        sb.AppendLine();
                    }

                    if (_mas.messages != null && _mas.messages.Any())
                    {
                        sb.AppendLine("Messages");
                        foreach (var log in _mas.messages)
                        {
                            // Level.ToString on an enum with aliased values may print any name
                            // that shares the value, such as Error rather than Critical.
                            sb.AppendLine(log.Time.ToString() + " : " + log.Source + " : " +
                                          log.Level.ToString() + " : " +
                                          log.MessageText);
                        }
                        sb.AppendLine();
                    }

                    sb.AppendLine("Total Time Taken : " + TimeTaken.ToString());

                    return sb.ToString();
                }
                catch (Exception ex)
                {
                    // A formatting failure is logged to both file and screen, and the method then
                    // falls through to return an empty string.
                    Instance.LogMessage(Enums.LogTo.Both, Enums.MessageLevel.Critical, "BasicLogger.GetAsText",
                        "Error: 3:" + ex.Message);
                }
            }

            return string.Empty;
        }


        void ILogger.SaveAsText(string fileName)
        {
            lock (_lock)
            {
                if (_mas == null || disposedValue)
                {
                    LogToScreen(Enums.MessageLevel.Critical, "BasicLogger.GetAsText",
                        "Error: Logger is in the process of being disposed.");
                    return;
                }

                // GetAsText takes _lock again, which works because the lock is reentrant on the
                // same thread; if it returns an empty string, an empty file is written.
                System.IO.File.WriteAllText(fileName, ((ILogger) this).GetAsText());
            }
        }


        public TimeSpan TimeTaken => StopWatch_GetElapsed();
        private TimeSpan StopWatch_GetElapsed()
        {
            // Returns a zero TimeSpan if the stopwatch is null.
            return _stopWatch?.Elapsed ?? new TimeSpan();
        }

        private string RemoveExtendedCharacters(string value)
        {
            // Tabs, line feeds and carriage returns are removed outright, not turned into spaces:
            // "a\r\nb" becomes "ab", which keeps each report entry on one line.
            var r = new Regex(@"\t|\n|\r");
            return r.Replace(value, "");
        }

        #region IDisposable Support

        /// <summary>
        /// Set by Dispose and never cleared; only Save, GetAsText and SaveAsText check it, so
        /// messages and statistics are still recorded after disposal.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Disposal only sets the flag; the stopwatch and the shared store stay in use, and
                // repeated calls change nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
