/*
 * Holds fixed build information: the version as strings and as numbers, the parts of the build
 * time, release and licensing flags, and a set of licence GUIDs. Aliases point to the current and
 * previous GUID entries. RegistryRoot is the only computed member and is rebuilt on every read.
 */
using System;

// This file defines some static constants that are specific to each build of Rhino.
internal static class RhinoBuildConstants
{
    // As well as the constructed version string
    public const string VERSION_STRING                                   = "9.3.26326.06001";
    public const string MAJOR_MINOR_VERSION_STRING                       = "9.3";
    public const string MAJOR_VERSION_STRING                             = "9";
    /// <summary>
    /// Built from the numeric MAJOR_VERSION rather than MAJOR_VERSION_STRING; with MAJOR_VERSION 9
    /// the path ends in "\9.0".
    /// </summary>
    public static string RegistryRoot { get { return @"Software\TelteRa\Rhinoceros\" + RhinoBuildConstants.MAJOR_VERSION + ".0"; } }

    // ...and as numbers
    public const int MAJOR_VERSION                              = 9;
    public const int MINOR_VERSION                              = 3;
    /// <summary>
    /// Build time, kept as separate numeric parts.
    /// </summary>
    public const int YEAR                                       = 2026;
    public const int MONTH                                      = 11;
    public const int DAY_OF_MONTH                               = 22;
    public const int HOUR                                       = 6;
    public const int MINUTE                                     = 0;
    public const bool PRE_RELEASE                               = false;
    public const bool USE_COMMERCIAL_LICENSE                    = true;

    public const string GoogleAnalyticsRhinoTrackingID          = "UA-XXXXXX-XX";
                                                                                
    /// <summary>
    /// Static readonly rather than const, because a Guid cannot be a C# compile-time constant.
    /// </summary>
    public static readonly System.Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
    public static readonly System.Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
    public static readonly System.Guid LICENSE_GUID_V9_COMMERCIAL = new Guid("953A29B7-895D-4389-9374-F5106F10D17D");
    public static readonly System.Guid LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");

    /// <summary>
    /// Static initialisers run in declaration order, so these aliases only receive the GUIDs
    /// because the fields they reference are declared above them.
    /// </summary>
    public static readonly System.Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V9_COMMERCIAL;
    public static readonly System.Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V8_COMMERCIAL;
}
