/*
 * Holds one recurrence flag per weekday, Monday through Sunday, for a weekly scan schedule; all
 * flags start false.
 */
namespace ScanWinUi.Model
{
    public class RecuringDaysItem
    {
        public bool TaskRecuringMonday { get; set; }
        public bool TaskRecuringTuesday { get; set; }
        public bool TaskRecuringWednesday { get; set; }
        public bool TaskRecuringThursday { get; set; }
        public bool TaskRecuringFriday { get; set; }
        public bool TaskRecuringSaturday { get; set; }
        public bool TaskRecuringSunday { get; set; }
    }
}
