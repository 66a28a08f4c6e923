using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.TaskScheduler;
using ScanWinUi.Model;
using WinForms = System.Windows.Forms;

namespace ScanWinUi.Helpers
{
    /// <summary>
    /// Registers, runs and queries the one scheduled scan task, "Autodesk_AIT" in the root folder
    /// of the Windows Task Scheduler.
    /// </summary>
    public static class TaskSchedulerHelper
    {
        private const string TaskName = "Autodesk_AIT";

        /// <summary>
        /// SCHED_S_TASK_HAS_NOT_RUN: the result reported for a task that has not yet run.
        /// </summary>
        public const int TaskHasNotRun = 267011;

        /// <summary>
        /// HRESULTs of a refused account: ERROR_LOGON_FAILURE, ERROR_ACCOUNT_RESTRICTION,
        /// ERROR_NONE_MAPPED and ERROR_LOGON_TYPE_NOT_GRANTED.
        /// </summary>
        private static readonly int[] InvalidCredentialResults =
        {
            unchecked((int)0x8007052E),
            unchecked((int)0x8007052F),
            unchecked((int)0x80070534),
            unchecked((int)0x80070569)
        };

        #region | Public Methods |

        public static bool CheckTaskScheduleExists()
        {
            return Query(task => task != null);
        }

        /// <summary>
        /// Idle unless the task is running or queued; a missing task is idle.
        /// </summary>
        public static bool CheckTaskScheduleIsIdle()
        {
            return Query(task => task == null || (task.State != TaskState.Running && task.State != TaskState.Queued));
        }

        public static string GetTaskScheduleState()
        {
            return Query(task => task == null ? "Not Scheduled" : task.State.ToString());
        }

        /// <summary>
        /// Null when the task is missing or has not run.
        /// </summary>
        public static DateTime? GetLastRunTime()
        {
            return Query(task => task == null || task.LastRunTime == DateTime.MinValue ? (DateTime?)null : task.LastRunTime);
        }

        /// <summary>
        /// Null when the task is missing or has no run to come.
        /// </summary>
        public static DateTime? GetNextRunTime()
        {
            return Query(task => task == null || task.NextRunTime == DateTime.MinValue ? (DateTime?)null : task.NextRunTime);
        }

        /// <summary>
        /// The last result code; a missing task reports "has not yet run" (267011).
        /// </summary>
        public static int GetLastRunResult()
        {
            return Query(task => task == null ? TaskHasNotRun : task.LastTaskResult);
        }

        /// <summary>
        /// Creates or replaces the task: a weekly trigger from the start time until the expiry date,
        /// repeated every HourlyInterval hours for HourlyDuration hours, running the batch file in
        /// its folder under the given account. InvalidCredentials when the account is refused, Fail
        /// on any other error (each after telling the user).
        /// </summary>
        public static Enums.TaskSchedulerSaveResults AddScheduledTask(TaskSchedule taskSchedule)
        {
            try
            {
                using (var taskService = new TaskService())
                {
                    var definition = taskService.NewTask();
                    definition.RegistrationInfo.Description = taskSchedule.Description;

                    var trigger = new WeeklyTrigger(taskSchedule.DaysOfTheWeek)
                    {
                        StartBoundary = taskSchedule.StartTime,
                        EndBoundary = taskSchedule.ExpiryDate
                    };
                    trigger.Repetition.Duration = TimeSpan.FromHours(taskSchedule.HourlyDuration);
                    trigger.Repetition.Interval = TimeSpan.FromHours(taskSchedule.HourlyInterval);
                    definition.Triggers.Add(trigger);

                    definition.Actions.Add(new ExecAction(Path.Combine(taskSchedule.Folder, taskSchedule.BatchFile), null, taskSchedule.Folder));

                    taskService.RootFolder.RegisterTaskDefinition(TaskName, definition, TaskCreation.CreateOrUpdate,
                        taskSchedule.Username, taskSchedule.Password, TaskLogonType.Password);
                }

                return Enums.TaskSchedulerSaveResults.Success;
            }
            catch (Exception ex) when (Array.IndexOf(InvalidCredentialResults, ex.HResult) >= 0 ||
                                       (ex.InnerException is COMException inner && Array.IndexOf(InvalidCredentialResults, inner.HResult) >= 0))
            {
                WinForms.MessageBox.Show("The user name or password was refused: " + ex.Message, "Invalid Credentials",
                    WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Warning);
                return Enums.TaskSchedulerSaveResults.InvalidCredentials;
            }
            catch (Exception ex)
            {
                WinForms.MessageBox.Show("The scheduled task could not be saved: " + ex.Message, "Save Task",
                    WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Error);
                return Enums.TaskSchedulerSaveResults.Fail;
            }
        }

        /// <summary>
        /// Enables or disables the task; nothing happens when it is missing.
        /// </summary>
        public static void UpdateScheduledTask(bool enabled)
        {
            Use(task =>
            {
                if (task != null)
                {
                    task.Enabled = enabled;
                }
            });
        }

        public static void StartTask()
        {
            Use(task => task?.Run());
        }

        public static void StopTask()
        {
            Use(task => task?.Stop());
        }

        /// <summary>
        /// Throws FileNotFoundException when the task does not exist.
        /// </summary>
        public static void DeleteScheduledTask()
        {
            using (var taskService = new TaskService())
            {
                if (taskService.GetTask(TaskName) == null)
                {
                    throw new FileNotFoundException("The scheduled task '" + TaskName + "' does not exist.", TaskName);
                }

                taskService.RootFolder.DeleteTask(TaskName, true);
            }
        }

        #endregion

        #region | Private Methods |

        private static T Query<T>(Func<Microsoft.Win32.TaskScheduler.Task, T> query)
        {
            using (var taskService = new TaskService())
            using (var task = taskService.GetTask(TaskName))
            {
                return query(task);
            }
        }

        private static void Use(Action<Microsoft.Win32.TaskScheduler.Task> action)
        {
            using (var taskService = new TaskService())
            using (var task = taskService.GetTask(TaskName))
            {
                action(task);
            }
        }

        #endregion
    }
}
