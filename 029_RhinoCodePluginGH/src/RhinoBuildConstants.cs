/// <summary>
/// Contains a group of auto-generated constants which may be used
/// to identify various aspects about the Rhinoceros build process.
/// </summary>
using System;

/// <summary>
/// Build constants; the version string is Major.Minor.YearDay.HourMinute.
/// </summary>
internal static class RhinoBuildConstants
{
    /// <summary>
    /// A string representation of the version number, formatted as &lt;Major&gt;.&lt;Minor&gt;.&lt;YearDay&gt;.&lt;HourMinute&gt;.
    /// </summary>
    public const string VERSION_STRING = "9.3.26326.06001";

    /// <summary>
    /// A string representation of the version major and minor, formatted as &lt;Major&gt;.&lt;Minor&gt;
    /// </summary>
    public const string MAJOR_MINOR_VERSION_STRING = "9.3";

    /// <summary>
    /// A string representation of the version major, formatted as &lt;Major&gt;
    /// </summary>
    public const string MAJOR_VERSION_STRING = "9";

    /// <summary>
    /// Registry path is built from the major version, for example
    /// "Software\TelteRa\Rhinoceros\9.0".
    /// </summary>
    public static string RegistryRoot => $"Software\\TelteRa\\Rhinoceros\\{MAJOR_VERSION}.0";

    /// <summary>
    /// Numeric representation of the major version for the product.
    /// </summary>
    public const Int32 MAJOR_VERSION = 9;
    /// <summary>
    /// Numeric representation of the minor version for the product.
    /// </summary>
    public const Int32 MINOR_VERSION = 3;
    /// <summary>year the build was made</summary>
    public const Int32 YEAR = 2026;
    /// <summary>month the build was made</summary>
    public const Int32 MONTH = 11;
    /// <summary>day of the month the build was made</summary>
    public const Int32 DAY_OF_MONTH = 22;
    /// <summary>hour of the day the build was made (in 24 hour format)</summary>
    public const Int32 HOUR = 6;
    /// <summary>minute of the hour the build was made</summary>
    public const Int32 MINUTE = 0;
    /// <summary>true if the build is a beta build</summary>
    public const bool PRE_RELEASE = false;
    /// <summary>true if the build uses commercial licensing</summary>
    public const bool USE_COMMERCIAL_LICENSE = true;

    /// <summary>Guid used for license checking in Rhino v7 commercial builds.</summary>
    public static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
    /// <summary>Guid used for license checking in Rhino v8 commercial builds.</summary>
    public static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
    /// <summary>Guid used for license checking in Rhino v9 commercial builds.</summary>
    public static readonly Guid LICENSE_GUID_V9_COMMERCIAL = new Guid("953A29B7-895D-4389-9374-F5106F10D17D");
    /// <summary>Guid used for license checking in Rhino v6 WIP builds.</summary>
    public static readonly Guid LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");

    /// <summary>
    /// In commercial builds this is the application GUID associate with licensing.
    /// This is incremented with every new release
    /// </summary>
    public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
    /// <summary>
    /// In commercial builds this is the application GUID associate with the previous release licensing.
    /// This is incremented with every new release and can be used for checking if an existing license exists
    /// </summary>
    public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;

    /// <summary>Used for Google Analytic tracking.</summary>
    public const string GoogleAnalyticsRhinoTrackingID= "<tracking-id>";
}
