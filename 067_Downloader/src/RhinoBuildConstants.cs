using System;

/// <summary>
/// Various build constants, etc
/// </summary>
internal static class RhinoBuildConstants
{
  /// <summary>
  /// The key path is built from MAJOR_VERSION on every read, so each major release gets its own
  /// registry key, e.g. "...\Rhinoceros\9.0" for version 9.
  /// </summary>
  public static string RegistryRoot
  {
    get
    {
      return string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", RhinoBuildConstants.MAJOR_VERSION);
    }
  }

  /// Whole version string according to MSI: http://msdn.microsoft.com/library/windows/desktop/aa370859(v=vs.85).aspx
  public const string VERSION_STRING="9.3.26326.06001";

  /// Simple major.minor version string
  public const string MAJOR_MINOR_VERSION_STRING = "9.3";

  /// Simple major version string
  public const string MAJOR_VERSION_STRING = "9";

  /// Major product version, 2 for Rhino 2, 4 for Rhino 4 and so on
  public const int MAJOR_VERSION = 9;

  /// Minor product version, 2 for Rhino 2.2, 0 for Rhino 4.0
  public const int MINOR_VERSION = 3;
  /// Day that this build was created
  public const int YEAR = 2026;
  /// <summary>
  /// These parts of the build time are kept as separate integers, with no check that they match
  /// VERSION_STRING.
  /// </summary>
  public const int MONTH = 11;
  public const int DAY_OF_MONTH = 22;
  public const int HOUR = 6;
  public const int MINUTE = 0;

  /// Whether this is a pre-release build, false for a release build
  public const bool PRE_RELEASE = false;

  /// <summary>
  /// The values in this list are fixed identifiers; changing one stops it matching wherever that
  /// licence is looked up by its Guid.
  /// </summary>
  public static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
  public static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
  public static readonly Guid LICENSE_GUID_V9_COMMERCIAL = new Guid("953A29B7-895D-4389-9374-F5106F10D17D");
  public static readonly Guid LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");

  // Which one to use for this version
  public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  /// <summary>
  /// This must stay one major version behind LICENSE_GUID_THIS_VERSION and be moved along with it
  /// when the major version changes.
  /// </summary>
  public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;

  /// Google Analytics Rhino Tracking ID.
  public const string GoogleAnalyticsRhinoTrackingID = "UA-XXXXXX-XX";

  public const bool USE_COMMERCIAL_LICENSE = true;
}
