/*
 * Grasshopper component that writes a twig of points to a file. Process reads the path, the
 * points, a culture from the linguistic culture pin (invariant when absent), the format, the
 * header flag and the delimiter. It then turns each non-null point and its meta data into an
 * ImportedPoint and picks a delimiter when none is given. Next it resolves an Auto format from the
 * path, raises remarks for formats that drop meta data, and renders the text through
 * CoordinateWriter before writing it. The Overwrite setting lives in CustomValues and is toggled
 * from the input panel; the File output is set only after a successful write.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI.Icon;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Path = System.IO.Path;

namespace Grasshopper2.Components.Standard
{
  [IoId("00000000-5e21-4c9a-bf3d-7c1a2b9e6f44")]
  [Author("PatQ")]
  public sealed class ExportCoordinates : ModularComponent, IPinCushion
  {
    /// <summary>
    /// The meta data name that FromPear maps onto the point's Description rather than onto a free
    /// attribute.
    /// </summary>
    private const string DescriptionKey = "Description";

    public ExportCoordinates() : base(new UI.Nomen("Points To File",
                                                   "Export point coordinates to a variety of text and geographic file formats.",
                                                   "Params", "Util", 5, UI.Rank.Obscure))
    { }

    public ExportCoordinates(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      // Process reads the inputs by index in the order they are added here (file, points, format,
      // delimiter, header), so reordering them changes what each index means.
      var file = inputs.RegularAdder.AddText("File", "Fl", "Absolute path of the file to write.", Access.Item, Requirement.MustExist);
      file.Flavour = TextFlavour.SaveFile;
      file.FileExtensions = new[]
      {
        "CSV Files|.csv", "Text Files|.txt", "Tab-Separated Files|.tsv", "KML Files|.kml",
        "GeoJSON Files|.geojson", "GPX Files|.gpx", "LandXML Files|.xml", "WKT Files|.wkt", "All Files|.*"
      };

      inputs.RegularAdder.AddPoint("Points", "Pt", "Points to export. Their meta data (name, description, attributes) is written where the format allows.",
                                   Access.Twig, Requirement.MustExist);

      inputs.AddHiddenEnum("Format", "Ft", "Output file format. Leave on Auto to choose from the file extension.", "Format",
                           OpenColor.Blue5, CoordinateFormat.Auto, Access.Item, Requirement.MustExist);

      inputs.AddHiddenText("Delimiter", "Dl", "Column delimiter for delimited text formats. Defaults to a comma.", "Format",
                           OpenColor.Violet5, Access.Item, Requirement.MayBeMissing);

      var headerIn = inputs.AddHiddenBoolean("Header", "Hd", "Write a header row for delimited text formats.", "Format",
                                             OpenColor.Grape5, Access.Item, Requirement.MustExist);

      // The Header input starts out true, so delimited output gets a heading row unless it is
      // switched off.
      headerIn.Set(true);
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddText("File", "Fl", "Path of the file that was written.", Access.Item);
    }

    public bool Overwrite
    {
      // When no value has been stored yet, overwriting is allowed.
      get => CustomValues.Get("Overwrite", true);
      set => CustomValues.Set("Overwrite", value);
    }

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      AppendFileOptions(panel);
    }

    private void AppendFileOptions(UI.InputPanel.InputPanel panel)
    {
      using (panel.BeginCategory("File Content"))
      {
        panel.AddBar(false, 24)
             .AddRadioToggle(AbstractIcon.FromName("SaveFile"), new UI.Nomen("Overwrite File",
                                                                             "Allow this component to overwrite the target file if it already exists."),
                             Overwrite, state =>
             {
               AddUndoRecord(new VerbNoun("Overwrite", "File"),
                             new CustomValueAction(this, "Overwrite", Effects.ExpireSolution));

               // The toggle ignores the state it is handed and inverts the stored value, then
               // schedules a delayed expiry so the solution runs again with the new setting.
               Overwrite = !Overwrite;
               Document?.Solution.DelayedExpire(this);
             });
      }

      panel.MoveCategoryBelow("File Content", "State");
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        // Declaring the culture pin lets Process read a Language that controls number formatting
        // and the default delimiter.
        yield return LinguisticCulturePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem(0, out string path) || string.IsNullOrWhiteSpace(path))
      {
        access.AddWarning("No File", "Specify an output file path before this component can write.");
        return;
      }

      if (!access.GetTwig(1, out Twig<Point3d> pointsTwig))
      {
        return;
      }

      if (!access.GetItem(LinguisticCulturePin.Id, out Language language))
      {
        language = Language.Invariant;
      }

      var culture = language.Info();

      access.GetItem(2, out CoordinateFormat format);

      access.GetItem(4, out bool includeHeader);

      // A missing Delimiter input passes null here, which leads to the defaults below.
      string delimiter = CoordinateText.UnescapeDelimiter(access.GetItem(3, out string rawDelimiter) ? rawDelimiter : null);

      if (string.IsNullOrEmpty(delimiter))
      {
        // The extension test ignores case, so both data.tsv and DATA.TSV get a tab; a culture
        // whose decimal mark is a comma (such as de-DE) gets a semicolon.
        if (string.Equals(Path.GetExtension(path), ".tsv", StringComparison.OrdinalIgnoreCase))
        {
          delimiter = "\t";
        }
        else
        {
          // In locales where the comma is the decimal mark CSV files conventionally use a
          // semicolon delimiter so that the separators remain distinguishable.
          delimiter = culture.NumberFormat.NumberDecimalSeparator == "," ? ";" : ",";
        }
      }

      var points = new List<ImportedPoint>();

      // Null items are skipped, so a twig holding only nulls ends in the No Points warning below.
      foreach (var pear in pointsTwig.NonNullPears)
      {
        points.Add(FromPear(pear));
      }

      if (points.Count == 0)
      {
        access.AddWarning("No Points", "There are no points to export.");
        return;
      }

      if (format == CoordinateFormat.Auto)
      {
        // Auto is resolved before the lossy-format check, so that check and the error text see the
        // concrete format.
        format = CoordinateFormatDetector.Detect(path, string.Empty);

        if (string.Equals(Path.GetExtension(path), ".xml", StringComparison.OrdinalIgnoreCase))
        {
          access.AddRemark("Ambiguous Extension",
                           $"A .xml file could be KML, GPX or LandXML; auto-detection chose {format}. " +
                           "Set the Format input explicitly to choose a different one.");
        }
      }

      // These are remarks only; the export still goes ahead.
      WarnAboutLossyFormats(access, format, points);

      // With overwriting off and the file already present, the component returns before writing
      // and leaves the output unset.
      if (File.Exists(path) && !Overwrite)
      {
        access.AddRemark("File Exists", "The file '" + path + "' already exists and overwriting is disabled.");
        return;
      }

      string text;

      try
      {
        text = CoordinateWriter.Write(format, points, delimiter, includeHeader, culture, LandXmlUnits.ForActiveDocument());
        // CRLF is replaced before lone CR; "a\r\nb\rc" becomes "a\nb\nc", whereas the reverse
        // order would turn each CRLF into two newlines.
        text = text.Replace("\r\n", "\n").Replace("\r", "\n");

        // Cancellation is checked after rendering and before touching the disk, so a cancelled
        // solution leaves the file as it was.
        if (access.Solution.Token.IsCancellationRequested)
        {
          return;
        }

        File.WriteAllText(path, text);
      }
      catch (Exception ex)
      {
        // Any exception from rendering or writing becomes a component error, and the output is
        // left unset.
        access.AddError("Write Error", $"The {format} file could not be written: {ex.Message}");
        return;
      }

      access.SetItem(0, path);
    }

    private static readonly string NameKey = StandardNames.Rhino.Name.ToString();

    /// <summary>
    /// Copies the point and sorts its meta data: the standard Rhino name goes to Name, the
    /// Description key to Description, and every other entry becomes an attribute holding its
    /// value's string form. A point without meta data keeps only its location.
    /// </summary>
    private static ImportedPoint FromPear(Pear<Point3d> pear)
    {
      var point = new ImportedPoint(pear.Item!);

      var meta = pear.Meta;
      if (meta is null)
      {
        return point;
      }

      foreach (var name in meta.Names())
      {
        string key = name.ToString();
        string value = meta[name].ToString();

        if (key == NameKey)
        {
          point.Name = value;
          continue;
        }

        if (key == DescriptionKey)
        {
          point.Description = value;
          continue;
        }

        point.AddAttribute(key, value);
      }

      return point;
    }

    /// <summary>
    /// Only WKT and LandXML raise remarks here. WKT does so when any point has a name, description
    /// or attribute; LandXML does so only for attributes, because it keeps names and descriptions.
    /// </summary>
    private static void WarnAboutLossyFormats(IDataAccess access, CoordinateFormat format, List<ImportedPoint> points)
    {
      bool hasMeta = points.Exists(p => !string.IsNullOrWhiteSpace(p.Name) ||
                                        !string.IsNullOrWhiteSpace(p.Description));

      bool hasAttributes = points.Exists(p => p.Attributes is not null && p.Attributes.Count > 0);

      if (format == CoordinateFormat.Wkt && (hasMeta || hasAttributes))
      {
        access.AddRemark("Meta Data Not Written",
                         "WKT stores geometry only; point names, descriptions and attributes are not saved.");
      }
      else if (format == CoordinateFormat.LandXml && hasAttributes)
      {
        access.AddRemark("Attributes Not Written",
                         "LandXML export saves names and descriptions but not arbitrary attributes.");
      }
    }
  }
}
