/*
 * Plain settings object describing one scan: its target (AD domain, single device, device file or
 * IP range), what to collect, credentials and scheduling. No property validates its value or
 * checks that exactly one Is...Scan flag is set, so callers must keep the mode flags and the
 * matching target fields consistent.
 */
using System;

namespace ScanWinUi.Model
{
   // Defines a ScanConfigItem to use with scan _settings in this client
   public class ScanConfigItem
   {
      public string   AdDomain                 { get; set; }
      public string   Device                   { get; set; }
      public string   DeviceFile               { get; set; }
      public bool     ForceReScan              { get; set; }
      public bool     IncludeAutodesk          { get; set; }
      public bool     IncludeSerialNumbers     { get; set; }
      public bool     IncludeSiemens           { get; set; }
      public bool     IncludeSoftwareLastUsed  { get; set; }
      public bool     IncludeSoftwareLog       { get; set; }
      /// <summary>
      /// IpRange_End and IpRange_Start are plain strings; this class does not parse or order them.
      /// </summary>
      public string   IpRange_End              { get; set; }
      public string   IpRange_Start            { get; set; }
      public bool     IsActiveDirectoryScan    { get; set; }
      public bool     IsDeviceListScan         { get; set; }
      public bool     IsDiscoverOnly           { get; set; }
      public bool     IsIndividualDeviceScan   { get; set; }
      public bool     IsIpRangeScan            { get; set; }
      public bool     IsWindowsIntegrated      { get; set; }
      public string   Password                 { get; set; }
      public Guid     ScanId                   { get; set; }
      public string   UserName                 { get; set; }
      public bool     IsScheduleEnabled        { get; set; }
   }
}
