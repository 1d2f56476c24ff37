/*
 * Options for reading point coordinates: which file format to parse, and how delimited columns map
 * to X, Y and Z. Each member carries UiName, UiInfo and UiTint attributes holding a display name,
 * a description and a colour name.
 */
using Grasshopper2.UI;

namespace Grasshopper2.Components.Standard;

/// <summary>
/// Auto is the first member, so it is 0 and the default for an unset field.
/// </summary>
public enum CoordinateFormat
{
  [UiInfo("Determine the format automatically from the file extension and content.")] [UiTint("Green4")]
  Auto,

  [UiName("Delimited Text")]
  [UiInfo("Comma, tab, semicolon or whitespace delimited text (csv, txt, dat, tsv, xyz).")]
  [UiTint("Lime4")]
  Delimited,

  [UiName("KML")]
  [UiInfo("Keyhole Markup Language placemarks (kml).")]
  [UiTint("Cyan4")]
  Kml,

  [UiName("GeoJSON")]
  [UiInfo("GeoJSON feature collection (geojson, json).")]
  [UiTint("Teal4")]
  GeoJson,

  [UiName("GPX")]
  [UiInfo("GPS Exchange Format waypoint, route and track points (gpx, xml).")]
  [UiTint("Blue4")]
  Gpx,

  [UiName("LandXML")]
  [UiInfo("LandXML survey points / CgPoints (xml).")]
  [UiTint("Violet4")]
  LandXml,

  [UiName("WKT")]
  [UiInfo("Well-Known Text POINT and MULTIPOINT geometry (wkt).")]
  [UiTint("Purple4")]
  Wkt,
}

public enum CoordinateLayout
{
  /// <summary>
  /// Auto is 0 here too, so an unset layout falls back to the header-or-XYZ rule.
  /// </summary>
  [UiInfo("Determine the column mapping from the header row, or assume X Y Z for headerless files.")] [UiTint("Gray3")]
  Auto,

  [UiName("X Y Z")]
  [UiInfo("Columns 0, 1 and 2 are X, Y and Z.")]
  [UiTint("Pink5")]
  Xyz,

  [UiName("X Y")]
  [UiInfo("Columns 0 and 1 are X and Y. Z is zero.")]
  [UiTint("Red5")]
  Xy,

  /// <summary>
  /// Pnezd and Penzd differ only in whether the northing or the easting column comes first.
  /// </summary>
  [UiName("P N E Z D")]
  [UiInfo("Point, Northing, Easting, Elevation, Description (common survey export).")]
  [UiTint("Orange5")]
  Pnezd,

  [UiName("P E N Z D")]
  [UiInfo("Point, Easting, Northing, Elevation, Description.")]
  [UiTint("Yellow6")]
  Penzd,

  /// <summary>
  /// Latitude goes to Y and longitude to X, which is the reverse of the column order.
  /// </summary>
  [UiName("Lat Lon Elev")]
  [UiInfo("Columns 0, 1 and 2 are Latitude, Longitude, Elevation. Mapped to Y, X, Z.")]
  [UiTint("Gray7")]
  LatLonElev,

  /// <summary>
  /// Only this layout relies on the separate X, Y and Z column index inputs.
  /// </summary>
  [UiName("Custom")]
  [UiInfo("Use the X, Y and Z column index inputs.")]
  [UiTint("Grape7")]
  Custom,
}
