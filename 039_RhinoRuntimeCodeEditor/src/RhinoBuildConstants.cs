/// <summary>
/// Holds compile-time build metadata: version strings with their numeric major and minor parts,
/// build-time fields, release and licensing flags, an analytics tracking identifier, and a registry
/// root path that string.Format rebuilds on every read. The license identifiers are static readonly
/// rather than const because a Guid cannot be a C# constant. The last two fields select the current
/// and previous entries from that set.
/// </summary>
internal static class RhinoBuildConstants
{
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
  public const string GoogleAnalyticsRhinoTrackingID = "UA-000000-00";

  public static string RegistryRoot => string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", 9);

  public static readonly System.Guid LICENSE_GUID_V7_COMMERCIAL = new System.Guid("00000000-0000-0000-0000-000000000007");
  public static readonly System.Guid LICENSE_GUID_V8_COMMERCIAL = new System.Guid("00000000-0000-0000-0000-000000000008");
  public static readonly System.Guid LICENSE_GUID_V9_COMMERCIAL = new System.Guid("00000000-0000-0000-0000-000000000009");
  public static readonly System.Guid LICENSE_GUID_V6_WIP = new System.Guid("00000000-0000-0000-0000-000000000006");
  public static readonly System.Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly System.Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
