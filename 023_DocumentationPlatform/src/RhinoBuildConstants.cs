/*
 * Holds fixed build values: version numbers, build time parts, release and license flags, a
 * tracking identifier and license GUIDs. The GUID fields are set once in the static constructor,
 * and a key path is built from the major version each time it is read.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

static class RhinoBuildConstants
{
  public const String VERSION_STRING = "9.3.26326.06001";
  public static string RegistryRoot
  {
    // Appends ".0" to the major version, so MAJOR_VERSION 9 gives a path ending in "\9.0".
    get { return string.Format(@"Software\TelteRa\Rhinoceros\{0}.0", MAJOR_VERSION); }
  }

  public const String MAJOR_MINOR_VERSION_STRING = "9.3";
  public const String MAJOR_VERSION_STRING = "9";
  public const int MAJOR_VERSION = 9;
  public const int MINOR_VERSION = 3;
  public const int YEAR = 2026;
  public const int MONTH = 11;
  public const int DAY_OF_MONTH = 22;
  public const int HOUR = 6;
  public const int MINUTE = 0;
  public const bool PRE_RELEASE = false;
  public const bool USE_COMMERCIAL_LICENSE = true;
  public const string GoogleAnalyticsRhinoTrackingID = "UA-XXXXXXX-X";

  static RhinoBuildConstants()
  {
    LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
    LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
    LICENSE_GUID_V9_COMMERCIAL = new Guid("953A29B7-895D-4389-9374-F5106F10D17D");
    LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");
    // These two fields copy fields assigned just above, so those assignments must stay before
    // them.
    LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
    LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
  }

  public static readonly Guid LICENSE_GUID_V7_COMMERCIAL;
  public static readonly Guid LICENSE_GUID_V8_COMMERCIAL;
  public static readonly Guid LICENSE_GUID_V9_COMMERCIAL;
  public static readonly Guid LICENSE_GUID_V6_WIP;
  public static readonly Guid LICENSE_GUID_THIS_VERSION;
  public static readonly Guid LICENSE_GUID_PREV_VERSION;
}
