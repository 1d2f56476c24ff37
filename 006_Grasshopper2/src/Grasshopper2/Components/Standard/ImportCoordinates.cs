/*
 * Reads a coordinate file from the path input, chooses a reader by the Format input or by
 * detection from the path and contents, and outputs the points as one twig. Each point carries its
 * name, description and extra attributes as meta data. The culture pin, delimiter, comment prefix,
 * layout and column indices are used only for delimited text; the structured readers ignore them.
 * A failure to find, read or parse the file adds an error and leaves the output unset. A file that
 * parses but yields no points adds a warning and outputs an empty twig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard;

/// <summary>
///   Component that imports point coordinates from a variety of text and geographic files.
/// </summary>
[IoId("00000000-33d7-4125-90ae-6b7411fbe0a2")]
[Author("JordanK")]
public sealed class ImportCoordinates : ModularComponent, IPinCushion
{
  /// <summary>
  ///   Initialises a new instance of the <see cref="ImportCoordinates" /> class.
  /// </summary>
  public ImportCoordinates() : base(new Nomen("Points From File",
    "Import point coordinates from a variety of text and geographic file formats.",
    "Params", "Util", 5, Rank.Obscure))
  {
  }

  /// <summary>
  ///   Initialises a new instance of the <see cref="ImportCoordinates" /> from archival format.
  /// </summary>
  public ImportCoordinates(IReader reader) : base(reader)
  {
  }

  /// <summary>
  ///   Registers all input parameters for this component.
  /// </summary>
  protected override void AddInputs(ModularInputAdder inputs)
  {
    var file = inputs.RegularAdder.AddText("File", "Fl", "Absolute path to the coordinate file.",
      Access.Item, Requirement.MustExist);
    file.Flavour        = TextFlavour.OpenFile;
    file.FileExtensions = new[]
    {
      "CSV Files|.csv", "Text Files|.txt", "Data Files|.dat", "Tab-Separated Files|.tsv",
      "XYZ Point Files|.xyz", "KML Files|.kml", "GeoJSON Files|.geojson", "JSON Files|.json",
      "GPX Files|.gpx", "Xml Files|.xml", "WKT Files|.wkt", "All Files|.*"
    };
    // Process reads these inputs by position in the order they are added here: File 0, Format 1,
    // Delimiter 2, Comment 3, Layout 4, X, Y and Z Index 5 to 7. Reordering them changes which
    // value each GetItem call receives.
    inputs.AddHiddenEnum("Format", "Ft",
      "Source file format. Leave on Auto to detect from the file extension and content.", "Format",
      OpenColor.Blue5, CoordinateFormat.Auto, Access.Item, Requirement.MustExist);
    inputs.AddHiddenText("Delimiter", "Dl",
      "Column delimiter for delimited text files. Leave empty to detect automatically.", "Format",
      OpenColor.Violet5, Access.Item, Requirement.MayBeMissing);
    inputs.AddHiddenText("Comment", "Cm", "Comment line prefix. Lines starting with this are ignored.",
      "Format", OpenColor.Grape5, Access.Item, Requirement.MayBeMissing);
    inputs.AddHiddenEnum("Layout", "Ly",
      "Column layout for delimited text files. Auto reads the layout from the header row.", "Columns",
      OpenColor.Yellow5, CoordinateLayout.Auto, Access.Item, Requirement.MustExist);
    var xIndex = inputs.AddHiddenInteger("X Index", "Ix",
      "Zero-based column index of the X coordinate (used when Layout is Custom).", "Columns",
      OpenColor.Orange5, Access.Item, Requirement.MustExist);
    // The defaults 0, 1 and 2 put X, Y and Z in the first three columns when Layout is Custom.
    xIndex.Set(0);
    var yIndex = inputs.AddHiddenInteger("Y Index", "Iy",
      "Zero-based column index of the Y coordinate (used when Layout is Custom).", "Columns",
      OpenColor.Red5, Access.Item, Requirement.MustExist);
    yIndex.Set(1);
    var zIndex = inputs.AddHiddenInteger("Z Index", "Iz",
      "Zero-based column index of the Z coordinate (used when Layout is Custom).", "Columns",
      OpenColor.Pink5, Access.Item, Requirement.MustExist);
    zIndex.Set(2);
  }

  /// <summary>
  ///   Registers all output parameters for this component.
  /// </summary>
  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    outputs.RegularAdder.AddPoint("Points", "Pt",
      "Imported points. Names, descriptions and extra columns are attached as meta data.", Access.Twig);
  }

  /// <summary>
  /// The culture pin is the only supported pin, and Process reads it for number parsing.
  /// </summary>
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return LinguisticCulturePin.Id;
    }
  }

  /// <summary>
  ///   This is the method that actually does the work.
  /// </summary>
  /// <param name="access">
  ///   The Data Access object is used to retrieve from inputs and store in outputs.
  /// </param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out string? filePath);
    // An empty path stops quietly without adding an error, unlike a path that names a missing
    // file.
    if (string.IsNullOrWhiteSpace(filePath))
    {
      return;
    }

    if (!ValidatePath(access, filePath))
    {
      return;
    }

    // Without a culture pin, numbers are parsed with the invariant culture.
    if (!access.GetItem(LinguisticCulturePin.Id, out Language culture))
    {
      culture = Language.Invariant;
    }

    var cultureInfo = culture.Info();

    access.GetItem(1, out CoordinateFormat format);
    access.GetItem(4, out CoordinateLayout layout);
    access.GetItem(5, out int xIndex);
    access.GetItem(6, out int yIndex);
    access.GetItem(7, out int zIndex);

    // An absent optional input passes null on to the delimited reader rather than an empty string.
    string? delimiterText = access.GetItem(2, out string? delimiterInput) ? delimiterInput : null;
    var delimiterParam = CoordinateText.UnescapeDelimiter(delimiterText);
    var commentPrefix = access.GetItem(3, out string? commentInput) ? commentInput : null;

    var text = HarvestFileContents(access, filePath);
    // A null result means HarvestFileContents has already added an error.
    if (text is null)
    {
      return;
    }

    if (format == CoordinateFormat.Auto)
    {
      // Auto is resolved before the switch, so only a concrete format reaches it.
      format = CoordinateFormatDetector.Detect(filePath, text);
    }

    List<ImportedPoint> points;
    try
    {
      // Any format other than the five structured cases, including a detected delimited format,
      // goes to DelimitedReader.
      points = format switch
      {
        CoordinateFormat.Kml => KmlReader.Read(text),
        CoordinateFormat.GeoJson => GeoJsonReader.Read(text),
        CoordinateFormat.Gpx => GpxReader.Read(text),
        CoordinateFormat.LandXml => LandXmlReader.Read(text),
        CoordinateFormat.Wkt => WktReader.Read(text),
        _ => DelimitedReader.Read(text, delimiterParam, commentPrefix, layout, xIndex, yIndex, zIndex, cultureInfo)
      };
    }
    catch (Exception ex)
    {
      // Any reader exception becomes a single error naming the format. No points are output, even
      // if some were parsed before the failure.
      access.AddError("Parse Error", $"The {format} file could not be read: {ex.Message}");
      return;
    }

    if (format == CoordinateFormat.LandXml)
    {
      // The unit check runs only after a LandXML parse has succeeded, and it parses the text
      // again.
      WarnOnUnitMismatch(access, text);
    }

    if (points is null || points.Count == 0)
    {
      access.AddWarning("No Points", "No point coordinates were found in the file.");
      // An empty twig is still set, so downstream components receive empty data rather than
      // nothing.
      access.SetTwig(0, Garden.ITwigEmpty());
      return;
    }

    // One pear is created per imported point, in the order the reader returned them.
    var pears = new List<IPear>(points.Count);
    foreach (var point in points)
    {
      pears.Add(Garden.Pear(point.Location, BuildMeta(point)));
    }

    access.SetTwig(0, Garden.ITwigFromPears(pears));
  }

  static void WarnOnUnitMismatch(IDataAccess access, string text)
  {
    // Compares the file's declared unit with the LandXML name of the active document's units,
    // ignoring case. For example, a file in "meter" opened in a millimetre document gives
    // "millimeter" and so adds a remark. The remark only informs; coordinates are never scaled.
    var fileUnit = LandXmlReader.ReadLinearUnit(text);
    if (string.IsNullOrWhiteSpace(fileUnit))
    {
      return;
    }

    var (_, documentUnit, _) = LandXmlUnits.ForActiveDocument();
    if (!string.Equals(fileUnit, documentUnit, StringComparison.OrdinalIgnoreCase))
    {
      access.AddRemark("Unit Mismatch",
        $"The LandXML file declares its units as '{fileUnit}', but the active document is in '{documentUnit}'. Coordinates are imported as-is, without unit conversion.");
    }
  }

  /// <summary>
  /// Meta data is added in this order: the name under the standard Rhino name key, then
  /// "Description", then each attribute. Blank names and descriptions are skipped.
  /// </summary>
  static MetaData BuildMeta(ImportedPoint point)
  {
    var meta = MetaData.Empty;
    if (!string.IsNullOrWhiteSpace(point.Name))
    {
      meta = meta.Add(StandardNames.Rhino.Name, point.Name);
    }

    if (!string.IsNullOrWhiteSpace(point.Description))
    {
      meta = meta.Add((MetaName)"Description", point.Description);
    }

    if (point.Attributes is not null)
    {
      foreach (var pair in point.Attributes)
      {
        meta = meta.Add((MetaName)Capitalise(pair.Key), pair.Value);
      }
    }

    return meta;
  }

  /// <summary>
  /// Upper-cases only a lowercase first character. "elevation" becomes "Elevation", while "Elev",
  /// "1st" and an empty key are returned unchanged.
  /// </summary>
  static string Capitalise(string key)
  {
    if (string.IsNullOrEmpty(key) || !char.IsLower(key[0]))
    {
      return key;
    }

    return char.ToUpperInvariant(key[0]) + key.Substring(1);
  }

  bool ValidatePath(IDataAccess access, string filePath)
  {
    // File.Exists also returns false when the path cannot be queried, which is why the message
    // covers both cases.
    if (!File.Exists(filePath))
    {
      access.AddError("Missing File",
        "The indicated file does not exist, or the OS thinks Grasshopper isn't allowed to ask about it.");
      return false;
    }

    return true;
  }

  /// <summary>
  /// Returns the whole file as a string, or null after adding one error. PathTooLong,
  /// DirectoryNotFound and FileNotFound derive from IOException, so they must be caught before it.
  /// </summary>
  string? HarvestFileContents(IDataAccess access, string filePath)
  {
    try
    {
      return File.ReadAllText(filePath);
    }
    catch (PathTooLongException ptle)
    {
      access.AddError("Invalid Path", ptle.Message);
    }
    catch (DirectoryNotFoundException dnfe)
    {
      access.AddError("Missing Directory", dnfe.Message);
    }
    catch (UnauthorizedAccessException uae)
    {
      access.AddError("File Authorisation Error", uae.Message);
    }
    catch (FileNotFoundException fnfe)
    {
      access.AddError("Missing File", fnfe.Message);
    }
    catch (NotSupportedException nse)
    {
      access.AddError("File OS Error", nse.Message);
    }
    catch (IOException ioe)
    {
      access.AddError("File IO Error", ioe.Message);
    }
    catch (SecurityException se)
    {
      access.AddError("File Security Error", se.Message);
    }
    catch (Exception ex)
    {
      access.AddError("File Read Error", ex.Message);
    }

    return null;
  }
}
