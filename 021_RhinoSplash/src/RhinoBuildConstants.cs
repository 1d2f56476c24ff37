/// <summary>
/// Compile-time build identifiers: version strings and numbers, build timestamp parts, pre-release
/// and commercial-license flags, and a tracking ID string. RegistryRoot builds a registry path from
/// MAJOR_VERSION, so a value of 9 ends it in "\9.0". The license GUIDs are fixed values.
/// LICENSE_GUID_THIS_VERSION and LICENSE_GUID_PREV_VERSION alias the V9 and V8 commercial entries.
/// </summary>
internal static class RhinoBuildConstants
{
  public const string VERSION_STRING = "9.0.26237.15343";
  public const string MAJOR_MINOR_VERSION_STRING = "9.0";
  public const string MAJOR_VERSION_STRING = "9";
  public const int MAJOR_VERSION = 9;
  public const int MINOR_VERSION = 0;
  public const int YEAR = 2026;
  public const int MONTH = 8;
  public const int DAY_OF_MONTH = 25;
  public const int HOUR = 15;
  public const int MINUTE = 34;
  public const bool PRE_RELEASE = true;
  public const bool USE_COMMERCIAL_LICENSE = false;
  public const string GoogleAnalyticsRhinoTrackingID = "YOUR_GOOGLE_ANALYTICS_TRACKING_ID";

  public static string RegistryRoot
  {
    get { return string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", MAJOR_VERSION); }
  }

  public static readonly System.Guid LICENSE_GUID_V7_COMMERCIAL = new System.Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
  public static readonly System.Guid LICENSE_GUID_V8_COMMERCIAL = new System.Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
  public static readonly System.Guid LICENSE_GUID_V9_COMMERCIAL = new System.Guid("953A29B7-895D-4389-9374-F5106F10D17D");
  public static readonly System.Guid LICENSE_GUID_V6_WIP = new System.Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");
  public static readonly System.Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly System.Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
