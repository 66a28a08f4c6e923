/*
 * Holds the schedule and output options for scans, together with the list of scan configurations
 * they apply to.
 */
using System;
using System.Collections.Generic;

namespace ScanWinUi.Model
{
   public class ScanSettingsStore
   {
      public DateTime TaskStartTime { get; set; }
      public int      TaskHourlyDuration { get; set; }
      public int      TaskHourlyInterval { get; set; }

      //Weekly Settings
      public RecuringDaysItem RecuringDays { get; set; }

      public DateTime     TaskExpiryDate              { get; set; }
      public string       TaskOutputFolder            { get; set; }
      public bool         TaskExportAfterScanCompleted { get; set; }
      public List<ScanConfigItem> ScanConfigs { get; set; }

      /// <summary>
      /// Creates the weekday flags and an empty config list, so neither is null on a new instance;
      /// the dates and counters keep their default values until they are set.
      /// </summary>
      public ScanSettingsStore()
      {
         RecuringDays = new RecuringDaysItem();
         ScanConfigs = new List<ScanConfigItem>();
      }
   }
}
