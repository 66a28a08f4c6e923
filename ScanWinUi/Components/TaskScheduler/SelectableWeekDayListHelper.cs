using System.Collections.Generic;
using System.Linq;

namespace ScanWinUi.Components.TaskScheduler
{
    public static class SelectableWeekDayListHelper
    {
        /// <summary>
        /// A weekly schedule needs at least one active day.
        /// </summary>
        public static bool IsValid(IEnumerable<SelectableWeekDay> weekDays)
        {
            return weekDays != null && weekDays.Any(x => x != null && x.IsActive);
        }
    }
}
