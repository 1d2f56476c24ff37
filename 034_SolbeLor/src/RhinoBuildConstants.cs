/*
 * Compile-time build identity values: version strings and their numeric parts, build timestamp
 * fields, release and licensing flags, a registry path keyed by major version, license GUIDs for
 * several releases with two aliases picking the current and previous one, and an analytics
 * tracking ID.
 */
using System;

static class RhinoBuildConstants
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

  public static string RegistryRoot
  {
    // Rebuilt from MAJOR_VERSION on each read, so a major of 9 yields a path ending in \9.0; the
    // minor version is never part of the key.
    get { return String.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", MAJOR_VERSION); }
  }

  // {59FF75C9-9C71-4EF8-A290-6B590F3FC63A}
  public static readonly Guid LICENSE_GUID_V7_COMMERCIAL =
      new Guid(0x59FF75C9, 0x9C71, 0x4EF8, 0xA2, 0x90, 0x6B, 0x59, 0x0F, 0x3F, 0xC6, 0x3A);

  // {868C63F5-3760-4A45-8600-5399CC57B47C}
  public static readonly Guid LICENSE_GUID_V8_COMMERCIAL =
      new Guid(0x868c63f5, 0x3760, 0x4a45, 0x86, 0x00, 0x53, 0x99, 0xcc, 0x57, 0xb4, 0x7c);

  // {953A29B7-895D-4389-9374-F5106F10D17D}
  public static readonly Guid LICENSE_GUID_V9_COMMERCIAL =
      new Guid(0x953a29b7, 0x895d, 0x4389, 0x93, 0x74, 0xf5, 0x10, 0x6f, 0x10, 0xd1, 0x7d);  

  public static readonly Guid LICENSE_GUID_V6_WIP =
      new Guid(0x06bb1079, 0x5a56, 0x47a1, 0xad, 0x6d, 0x0b, 0x45, 0x18, 0x3d, 0x89, 0x4b);

  /// <summary>
  /// Fixed to the V9 and V8 entries rather than derived from MAJOR_VERSION, so changing
  /// MAJOR_VERSION alone leaves these two pointing at V9 and V8.
  /// </summary>
  public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
  public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;

  public const string GoogleAnalyticsRhinoTrackingID = "UA-000000-0";
}
