/*
 * Holds build-time constants: a registry subkey path, license GUIDs for several product versions
 * with aliases for the current and previous ones, and the version and build stamp split over
 * separate string and integer constants.
 */
using System;

internal static class RhinoBuildConstants
{
  public static string RegistryRoot => $"Software\\TelteRa\\Rhinoceros\\9.0";

  public static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
  public static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
  public static readonly Guid LICENSE_GUID_V9_COMMERCIAL = new Guid("953A29B7-895D-4389-9374-F5106F10D17D");
  public static readonly Guid LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");
  
  /// <summary>
  /// Static readonly initializers run in textual order, so these aliases must stay below the fields
  /// they copy; moved above them, they would read Guid.Empty.
  /// </summary>
  public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;

  public const string VERSION_STRING = "9.3.26326.06001";
  public const string MAJOR_MINOR_VERSION_STRING = "9.3";
  public const string MAJOR_VERSION_STRING = "9";
  public const int MAJOR_VERSION = 9;
  public const int MINOR_VERSION = 3;
  public const int YEAR = 2026;
  public const int MONTH = 11;
  public const int DAY_OF_MONTH = 22;
  public const int HOUR = 6;
  public const int MINUTE = 0;
  public const bool PRE_RELEASE = false;
  public const bool USE_COMMERCIAL_LICENSE = true;
  public const string GoogleAnalyticsRhinoTrackingID = "<GOOGLE-ANALYTICS-TRACKING-ID>";
}
