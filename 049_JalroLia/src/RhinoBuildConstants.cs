/*
 * Groups build-wide constants: version numbers and strings, build time, flags, a tracking id and
 * license GUIDs, along with a registry path computed from MAJOR_VERSION.
 */
using System;

static class RhinoBuildConstants
{
  /// <summary>
  /// MAJOR_MINOR_VERSION_STRING, MAJOR_VERSION_STRING, MAJOR_VERSION and MINOR_VERSION repeat the
  /// leading parts of this string and need to be changed together with it.
  /// </summary>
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
  public const string GoogleAnalyticsRhinoTrackingID = "UA-000000-0";
  /// <summary>
  /// Formats as "Software\TelteRa\Rhinoceros\9.0" for MAJOR_VERSION 9.
  /// </summary>
  public static string RegistryRoot { get { return string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", MAJOR_VERSION); } }

  public static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59ff75c9-9c71-4ef8-a290-6b590f3fc63a");
  public static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868c63f5-3760-4a45-8600-5399cc57b47c");
  public static readonly Guid LICENSE_GUID_V9_COMMERCIAL = new Guid("953a29b7-895d-4389-9374-f5106f10d17d");
  public static readonly Guid LICENSE_GUID_V6_WIP = new Guid("06bb1079-5a56-47a1-ad6d-0b45183d894b");
  /// <summary>
  /// These are aliases of the V9 and V8 commercial GUIDs, so moving to another major version means
  /// repointing both of them.
  /// </summary>
  public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
