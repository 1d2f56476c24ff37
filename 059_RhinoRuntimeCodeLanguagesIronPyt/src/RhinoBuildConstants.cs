/*
    This is a file that gets generated at build time.
    Do not edit it as changes will be lost.
*/

internal static class RhinoBuildConstants
{
    /// <summary>
    /// Complete version string.
    /// Example: "9.15.26136.14400"
    /// </summary>
    public const string VERSION_STRING = "9.3.26326.06001";

    /// <summary>Major.minor version. Example: "9.15"</summary>
    public const string MAJOR_MINOR_VERSION_STRING = "9.3";

    /// <summary>Major version number. Example: "9"</summary>
    public const string MAJOR_VERSION_STRING = "9";

    /// <summary>Major version number. Example: 9</summary>
    public const int MAJOR_VERSION = 9;

    /// <summary>Minor version number. Example: 15</summary>
    public const int MINOR_VERSION = 3;

    /// <summary>4 digit year. Example: 2026</summary>
    public const int YEAR = 2026;

    /// <summary>2 digit month. Example: 06</summary>
    public const int MONTH = 11;

    /// <summary>2 digit day of month. Example: 15</summary>
    public const int DAY_OF_MONTH = 22;

    /// <summary>2 digit hour in 24 hr notation. Midnight = 0.</summary>
    public const int HOUR = 6;

    /// <summary>2 digit minutes. Example: 00</summary>
    public const int MINUTE = 0;

    /// <summary>Describes if this build is a pre-release. Pre-release is an early release build used for testing. </summary>
    public const bool PRE_RELEASE = false;

    /// <summary>Describes if this build uses a commercial license.</summary>
    public const bool USE_COMMERCIAL_LICENSE = true;
    /// <summary>Describes the tracking id for Rhino's account on Google Analytics.</summary>
    public const string GoogleAnalyticsRhinoTrackingID = "YOUR_GOOGLE_ANALYTICS_TRACKING_ID";

    /// <summary>The key under HLCU that is the root for Rhino settings.</summary>
    public static string RegistryRoot
    {
        get { return @"Software\TelteRa\Rhinoceros\" + MAJOR_VERSION + @".0"; }
    }

    
    /// <summary>Rhino version 7 commercial licensing GUID.</summary>
    public static readonly System.Guid LICENSE_GUID_V7_COMMERCIAL = new System.Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");

    /// <summary>Rhino version 8 commercial licensing GUID.</summary>
    public static readonly System.Guid LICENSE_GUID_V8_COMMERCIAL = new System.Guid("868C63F5-3760-4A45-8600-5399CC57B47C");

    /// <summary>Rhino version 9 commercial licensing GUID.</summary>
    public static readonly System.Guid LICENSE_GUID_V9_COMMERCIAL = new System.Guid("953A29B7-895D-4389-9374-F5106F10D17D");

    /// <summary>Version 6 licensing GUID.</summary>
    public static readonly System.Guid LICENSE_GUID_V6_WIP     = new System.Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");

    /// <summary>Licensing GUID for this build.</summary>
    public static readonly System.Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;

    /// <summary>Licensing GUID for the previous version of Rhino.</summary>
    public static readonly System.Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
