/*
 * Holds compile-time build constants: version strings and numbers, build stamp fields, release and
 * licensing flags, a registry root path, and licence GUIDs with aliases for the current and
 * previous versions.
 */
using System;

internal static class RhinoBuildConstants
{
  internal const string VERSION_STRING = "9.3.26326.06001";
  internal const string MAJOR_MINOR_VERSION_STRING = "9.3";
  internal const string MAJOR_VERSION_STRING = "9";

  internal const int MAJOR_VERSION = 9;
  internal const int MINOR_VERSION = 3;
  internal const int YEAR = 2026;
  internal const int MONTH = 11;
  internal const int DAY_OF_MONTH = 22;
  internal const int HOUR = 6;
  internal const int MINUTE = 0;
  internal const bool PRE_RELEASE = false;
  internal const bool USE_COMMERCIAL_LICENSE = true;
  internal const string GoogleAnalyticsRhinoTrackingID = "YOUR_TRACKING_ID";

  /// <summary>
  /// The registry path ends in MAJOR_VERSION followed by ".0", so it changes only when
  /// MAJOR_VERSION changes.
  /// </summary>
  internal static string RegistryRoot => string.Format(@"Software\TelteRa\Rhinoceros\{0}.0", MAJOR_VERSION);

  internal static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
  internal static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
  internal static readonly Guid LICENSE_GUID_V9_COMMERCIAL = new Guid("953A29B7-895D-4389-9374-F5106F10D17D");
  internal static readonly Guid LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");
  /// <summary>
  /// The current and previous aliases point at the V9 and V8 commercial GUIDs, so both must be
  /// changed together with MAJOR_VERSION.
  /// </summary>
  internal static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  internal static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
