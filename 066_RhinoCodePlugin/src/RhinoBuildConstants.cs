static class RhinoBuildConstants
{
  /// <summary>
  /// Example: 9.3.26326.06001 breaks down as major 9, minor 3, yymmdd 26326, HHMM 06001, following
  /// the stated pattern.
  /// </summary>
  public const string VERSION_STRING = "9.3.26326.06001"; // x.y.yymmdd.HHMM
  public const string MAJOR_MINOR_VERSION_STRING = "9.3"; // x.y
  public const string MAJOR_VERSION_STRING = "9"; // x
  public const int MAJOR_VERSION = 9; // x
  public const int MINOR_VERSION = 3; // y
  public const int YEAR = 2026; // yyyy
  public const int MONTH = 11; // mm
  public const int DAY_OF_MONTH = 22; // dd
  public const int HOUR = 06; // HH
  public const int MINUTE = 00; // MM
  public const bool PRE_RELEASE = false; // Commercial, OEM, etc (not beta)
  public const bool USE_COMMERCIAL_LICENSE = true;
  public const string GoogleAnalyticsRhinoTrackingID = "UA-000000-0";

  public static string RegistryRoot
  {
    get
    {
      // Example: MAJOR_VERSION 9 gives "Software\\TelteRa\\Rhinoceros\\9.0". The minor version is
      // always written as 0.
      return string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", MAJOR_VERSION);
    }
  }

  public static readonly System.Guid LICENSE_GUID_V7_COMMERCIAL = new System.Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
  // Rhino 8 final commercial license guid
  public static readonly System.Guid LICENSE_GUID_V8_COMMERCIAL = new System.Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
  // Rhino 9 final commercial license guid
  public static readonly System.Guid LICENSE_GUID_V9_COMMERCIAL = new System.Guid("953A29B7-895D-4389-9374-F5106F10D17D");
  public static readonly System.Guid LICENSE_GUID_V6_WIP = new System.Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");
  /// <summary>
  /// Change these two together with MAJOR_VERSION so that current and previous license checks stay
  /// paired.
  /// </summary>
  public static readonly System.Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly System.Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
