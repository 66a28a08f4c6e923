using System;
using Microsoft.Win32.TaskScheduler;

namespace ScanWinUi.Model
{
    /// <summary>
    /// What TaskSchedulerHelper.AddScheduledTask registers: a weekly trigger on the given days,
    /// starting at StartTime and repeated every HourlyInterval hours for HourlyDuration hours, until
    /// ExpiryDate; the action runs BatchFile in Folder under the given account.
    /// </summary>
    public class TaskSchedule
    {
        public TaskSchedule(string description, DaysOfTheWeek daysOfTheWeek, DateTime startTime, int hourlyInterval,
            int hourlyDuration, DateTime expiryDate, string folder, string batchFile, string username, string password)
        {
            Description = description;
            DaysOfTheWeek = daysOfTheWeek;
            StartTime = startTime;
            HourlyInterval = hourlyInterval;
            HourlyDuration = hourlyDuration;
            ExpiryDate = expiryDate;
            Folder = folder;
            BatchFile = batchFile;
            Username = username;
            Password = password;
        }

        public string Description { get; }
        public DaysOfTheWeek DaysOfTheWeek { get; }
        public DateTime StartTime { get; }
        public int HourlyInterval { get; }
        public int HourlyDuration { get; }
        public DateTime ExpiryDate { get; }
        public string Folder { get; }
        public string BatchFile { get; }
        public string Username { get; }
        public string Password { get; }
    }
}
