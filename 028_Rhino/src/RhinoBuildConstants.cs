/*
 * Holds compile-time build constants and license identifiers for other code to read; none of it
 * keeps state or needs any order of calls.
 */
using System;
using System.Runtime.CompilerServices;

// ReSharper disable SuggestVarOrType_BuiltInTypes
// ReSharper disable InconsistentNaming

internal static class RhinoBuildConstants
{
  public const string VERSION_STRING = "9.0.26021.12305";
  public const string MAJOR_MINOR_VERSION_STRING = "9.0";
  public const string MAJOR_VERSION_STRING = "9";
  public const int MAJOR_VERSION = 9;
  public const int MINOR_VERSION = 0;
  public const int YEAR = 2026;
  public const int MONTH = 1;
  public const int DAY_OF_MONTH = 21;
  public const int HOUR = 12;
  public const int MINUTE = 30;
  public const bool PRE_RELEASE = true;
  public const bool USE_COMMERCIAL_LICENSE = false;
  public const string GoogleAnalyticsRhinoTrackingID = "UA-000000-0";

  public static string RegistryRoot
  {
    // Builds the path from MAJOR_VERSION each time it is read, so changing that constant moves the
    // registry root; the doubled backslashes become single separators in the string.
    get { return string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", MAJOR_VERSION); }
  }

  public static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
  public static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
  public static readonly Guid LICENSE_GUID_V9_COMMERCIAL = new Guid("953A29B7-895D-4389-9374-F5106F10D17D");
  public static readonly Guid LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");

  /// <summary>
  /// Points the current and previous license fields at per-version identifiers, so callers need not
  /// choose among them; a version change means updating both.
  /// </summary>
  public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
