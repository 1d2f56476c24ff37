/*
 * Provides a window for browsing and editing a named colour palette, with a filterable, sortable
 * grid on the left, a projection overview in the middle and an editor on the right, plus menu
 * commands that open, merge, save, inject and bake palettes into the active Rhino document.
 * Palette changes either replace _palette (through PushPalette or directly) or mutate its colours
 * in place, and each is followed by UpdateList, which refills the _colours list that the grid and
 * the overview both read. Selection goes through SelectedColour, which passes a colour on to the
 * editor and overview only when it differs by reference, so their callbacks can't loop. _modified
 * and _filepath drive the title bar text and whether New and Open try to save first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using ArrayEx = Grasshopper2.Extensions.ArrayEx;
using ColourEx=Grasshopper2.Extensions.ColourExtensionMethods;
using RhinoEtoApp = Rhino.UI.RhinoEtoApp;

namespace Grasshopper2.Testing;

public class NamedColourPaletteForm : Form
{
  #region private state

  /// <summary>
  /// Backing field for SelectedColour; set it through the property so the editor and overview are
  /// kept in step.
  /// </summary>
  private NamedColour _selected;
  /// <summary>
  /// True once the palette differs from what was last loaded or saved; shows as a trailing asterisk
  /// in the title and makes New and Open call SaveHandler first.
  /// </summary>
  private bool _modified;
  /// <summary>
  /// Null or blank while the palette has no file of its own (after New, Merge or X11), which makes
  /// SaveHandler ask for a path and makes the title read "unnamed".
  /// </summary>
  private string _filepath;
  private TextBox _filter;
  private GridView<NamedColour> _grid;
  private LinguisticColourEditor _editor;
  private LinguisticDictionaryProjection _overview;

  private const LuminanceMetric Metric = LuminanceMetric.YCbCrGammaAdjusted;

  /// <summary>
  /// The visible subset of the palette, filtered and sorted by UpdateList; the same list instance
  /// is handed to the overview's constructor and assigned as the grid's data store, so it must be
  /// refilled in place, never reassigned.
  /// </summary>
  private readonly List<NamedColour> _colours = [];
  private NamedPalette _palette = new();

  #endregion

  #region constructors

  /// <inheritdoc />
  public NamedColourPaletteForm()
  {
    // CreateContent must run before anything touches SelectedColour or UpdateList, because both
    // dereference _editor, _overview, _grid and _filter, which it creates.
    ClientSize = new Size(1300, 600);
    MinimumSize = new Size(800, 400);
    Resizable = true;

    CreateMainMenu();
    CreateContent();
    UpdateTitleBarText();

    // Set after the content exists; no list is built here, so the grid stays empty until the first
    // palette change calls UpdateList.
    GridSort = Sort.HueAscending;
  }

  /// <summary>
  /// Opens the form without blocking, owned by the Rhino main window and kept out of the taskbar.
  /// </summary>
  public static NamedColourPaletteForm ShowForm()
  {
    var form = new NamedColourPaletteForm { Owner = RhinoEtoApp.MainWindow, ShowInTaskbar = false };
    form.Show();
    return form;
  }

  #endregion

  #region member access

  /// <summary>
  /// Starting folder for the file dialogs: the folder of the current file, or the colours resource
  /// folder when there is none yet; the dialogs wrap it in an absolute Uri, so it must be a rooted
  /// path.
  /// </summary>
  private string Directory
  {
    get
    {
      if (string.IsNullOrWhiteSpace(_filepath))
        return Folders.ResourceFolder(ResourceFolder.Colours);
      return Path.GetDirectoryName(_filepath);
    }
  }

  /// <summary>
  /// Single entry point for selection changes from the grid, the overview and the editor apply
  /// path.
  /// </summary>
  private NamedColour SelectedColour
  {
    get => _selected;
    set
    {
      // Reference equality stops repeat assignments, such as the overview reporting back the
      // colour it was just given, from re-triggering updates.
      if (ReferenceEquals(value, _selected))
        return;
      _selected = value;
      if (!ReferenceEquals(_editor.Colour, _selected))
        _editor.Colour = _selected;
      if (!ReferenceEquals(_overview.SelectedColour, _selected))
      {
        _overview.SelectedColour = _selected;
        _overview.Invalidate();
      }
    }
  }

  /// <summary>
  /// Order used by SortColours; it is changed only by header clicks and starts as HueAscending.
  /// </summary>
  private enum Sort
  {
    NameAscending,
    NameDescending,
    TimeAscending,
    TimeDescending,
    HueAscending,
    HueDescending,
    LumAscending,
    LumDescending,
    SourceAscending,
    SourceDescending,
    PrimaryAscending,
  };

  private Sort GridSort { get; set; }

  #endregion

  #region loading and saving

  /// <summary>
  /// Lets the user pick several palette files and returns those that contain at least one colour;
  /// cancelling returns an empty array rather than null.
  /// </summary>
  private NamedPalette[] LoadMultiple(string prompt)
  {
    OpenFileDialog dlg = new OpenFileDialog { MultiSelect = true };
    dlg.Title = prompt;
    dlg.Directory = new Uri(Directory, UriKind.Absolute);
    dlg.Filters.Add(new FileFilter("Colour palette", ".ghdic"));

    if (dlg.Show() != DialogResult.Ok)
      return [];

    var list = new List<NamedPalette>();

    foreach (var filename in dlg.Filenames)
    {
      var p = NamedPalette.ReadFromFile(filename);
      // Files that read back with no colours are dropped, so a merge never includes empty
      // palettes.
      if (p.Count > 0)
        list.Add(p);
    }

    return list.ToArray();
  }

  #endregion

  #region user interface

  private void CreateMainMenu()
  {
    MenuBar menu = new MenuBar();

    menu.Items.Add(new ButtonMenuItem
    {
      Text = "File",
      Items =
      {
        Cmd.Create("New", "Create a new, empty palette.", NewHandler, Application.Instance.CommonModifier | Keys.N),
        Cmd.Create("Open", "Load an existing palette.", OpenHandler, Application.Instance.CommonModifier | Keys.O),
        Cmd.Create("Merge", "Merge a collection of palettes.", MergeHandler, Application.Instance.CommonModifier | Keys.M),
        new SeparatorMenuItem(),
        Cmd.Create("Save", "Save the current palette.", SaveHandler, Application.Instance.CommonModifier | Keys.S),
        Cmd.Create("Save As", "Save the current palette.", SaveAsHandler, Application.Instance.CommonModifier | Keys.Shift | Keys.S),
        new SeparatorMenuItem(),
        Cmd.Create("Inject", "Create a point-cloud.", InjectHandler),
        Cmd.Create("Bake", "Bake the current palette as a set of A4 layouts.", BakeHandler),
      },
    });

    menu.Items.Add(new ButtonMenuItem
    {
      Text = "Edit",
      Items =
      {
        Cmd.Create("Undo", "Undo the last change.", UndoHandler, Application.Instance.CommonModifier | Keys.Z),
        Cmd.Create("Redo", "Redo the last undo.", RedoHandler, Application.Instance.CommonModifier | Keys.Y),
        new SeparatorMenuItem(),
        Cmd.Create("Copy All", "Copy an aggregate of the dictionary into the clipboard.", CopyAllHandler),
        new SeparatorMenuItem(),
        Cmd.Create("Add Colour", "Add a new colour definition.", CreateHandler, Application.Instance.CommonModifier | Keys.D),
        Cmd.Create("Delete", "Remove the currently selected definition.", RemoveHandler, Keys.Delete),
        new SeparatorMenuItem(),
        Cmd.Create("All Primary", "Make all colours in this palette of primary importance.", PrimaryHandler),
        Cmd.Create("All Secondary", "Make all colours in this palette of secondary importance.", SecondaryHandler),
        new SeparatorMenuItem(),
        Cmd.Create("X11 standard", "Add all colours from the X11(W3C) standard to this palette.", X11StandardHandler),
      },
    });

    Menu = menu;
  }

  #region main menu handlers

  /// <summary>
  /// Starts an empty, unnamed palette; SaveHandler's outcome is not checked, so the reset goes
  /// ahead whether or not the earlier save happened.
  /// </summary>
  private void NewHandler(object sender, EventArgs eventArgs)
  {
    if (_modified)
      SaveHandler(sender, eventArgs);

    _palette = new NamedPalette();
    _overview.Palette = _palette;
    _modified = false;
    _filepath = null;
    UpdateList();
    UpdateTitleBarText();
  }

  private void OpenHandler(object sender, EventArgs eventArgs)
  {
    if (_modified)
      SaveHandler(sender, eventArgs);

    OpenFileDialog dlg = new OpenFileDialog { MultiSelect = false };
    dlg.Title = "Open a linguistic colour palette.";
    dlg.Directory = new Uri(Directory, UriKind.Absolute);
    // Unlike the merge dialog, this one also offers plain text files.
    dlg.Filters.Add(new FileFilter("Colour palette", ".txt",".ghdic"));

    if (dlg.Show() != DialogResult.Ok)
      return;

    // The file is read and handed straight to PushPalette, which refreshes both the overview and
    // the list.
    PushPalette(NamedPalette.ReadFromFile(dlg.FileName));

    // Must come after PushPalette, which sets _modified to true; resetting it here marks a freshly
    // opened file as unchanged.
    _modified = false;
    _filepath = dlg.FileName;
    UpdateList();
    UpdateTitleBarText();
  }

  /// <summary>
  /// Combines the chosen files into one new palette, which counts as unsaved and has no file path,
  /// so the next Save asks where to write it.
  /// </summary>
  private void MergeHandler(object sender, EventArgs eventArgs)
  {
    var palettes = LoadMultiple("Linguistic colour palettes to merge.");

    if (palettes.Length == 0)
      return;

    _modified = true;
    _filepath = null;

    // A null result from Merge falls back to an empty palette, so _palette is never null
    // afterwards.
    _palette = NamedPalette.Merge(PaletteMergeBehaviour.Prompt, palettes) ?? new NamedPalette();
    _overview.Palette = _palette;

    UpdateList();
    UpdateTitleBarText();
  }

  /// <summary>
  /// Writes to the current file, asking for a path only when there is none; cancelling that dialog
  /// leaves the path and the modified flag untouched.
  /// </summary>
  private void SaveHandler(object sender, EventArgs eventArgs)
  {
    if (string.IsNullOrWhiteSpace(_filepath))
    {
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.Title = "Save linguistic colour palette.";
      dlg.Directory = new Uri(Directory, UriKind.Absolute);
      dlg.Filters.Add(new FileFilter("Colour palette", ".ghdic"));
      dlg.Filters.Add(new FileFilter("Plain text", ".txt"));

      if (dlg.Show() != DialogResult.Ok)
        return;

      _filepath = dlg.FileName;
    }

    if (string.IsNullOrWhiteSpace(_filepath))
      return;

    // A failed write is reported on the Rhino command line and leaves _modified true, so the title
    // keeps its asterisk.
    try
    {
      NamedPalette.WriteToFile(_filepath, _palette);
      _modified = false;
    }
    catch (Exception e)
    {
      RhinoApp.WriteLine(e.Message);
    }
    UpdateTitleBarText();
  }

  /// <summary>
  /// Always asks for a new path and adopts it before writing, so the title shows the new name even
  /// if the write fails.
  /// </summary>
  private void SaveAsHandler(object sender, EventArgs eventArgs)
  {
    SaveFileDialog dlg = new SaveFileDialog();
    dlg.Title = "Save linguistic colour palette.";
    dlg.Directory = new Uri(Directory, UriKind.Absolute);
    dlg.Filters.Add(new FileFilter("Colour palette", ".ghdic"));
    dlg.Filters.Add(new FileFilter("Plain text", ".txt"));

    if (dlg.Show() != DialogResult.Ok)
      return;

    _filepath = dlg.FileName;

    try
    {
      NamedPalette.WriteToFile(_filepath, _palette);
      _modified = false;
    }
    catch (Exception e)
    {
      RhinoApp.WriteLine(e.Message);
    }
    UpdateTitleBarText();
  }

  /// <summary>
  /// Adds two point clouds to the active document, each point placed by mapping the colour to 3D
  /// coordinates and tinted with that colour: first with Rgb_Sinusoidal, then with
  /// Rgb_CubeStandard.
  /// </summary>
  private void InjectHandler(object sender, EventArgs eventArgs)
  {
    var point_cloud = new PointCloud();
    foreach (var nc in _palette.Colours)
    {
      var colour = nc.Colour;
      colour.Rgb_Sinusoidal(out var x, out var y, out var z);
      Point3d p = new Point3d(x, y, z);
      point_cloud.Add(p, colour.ToGdi());
    }
    // The first cloud is skipped silently when there is no active document; the redraw happens
    // only once, after the second cloud.
    RhinoDoc.ActiveDoc?.Objects.AddPointCloud(point_cloud);

    point_cloud = new PointCloud();
    foreach (var nc in _palette.Colours)
    {
      var colour = nc.Colour;
      colour.Rgb_CubeStandard(out var x, out var y, out var z);
      Point3d p = new Point3d(x, y, z);
      point_cloud.Add(p, colour.ToGdi());
    }
    var doc = RhinoDoc.ActiveDoc;
    if (doc != null)
    {
      doc.Objects.AddPointCloud(point_cloud);
      doc.RedrawAndReturnImmediately();
    }
  }

  /// <summary>
  /// Lays the palette out as colour swatches over a 210 by 297 page outline, one layer per colour
  /// family, all inside one undo record so a single undo removes the whole bake.
  /// </summary>
  private void BakeHandler(object sender, EventArgs eventArgs)
  {
    var doc = RhinoDoc.ActiveDoc;
    if (doc is null)
      return;

    var page_layer = doc.Layers.Add("Page Boundary", Colors.DimGray.ToGdi());
    var page_attr = new ObjectAttributes();
    page_attr.LayerIndex = page_layer;
    page_attr.ColorSource = ObjectColorSource.ColorFromLayer;
    doc.Objects.AddRectangle(new Rectangle3d(Plane.WorldXY, 210.0, 297.0), page_attr);

    var layers = new[]
    {
      doc.Layers.Add("Darks", Colors.Black.ToGdi()),
      doc.Layers.Add("Lights", Colors.LightGrey.ToGdi()),
      doc.Layers.Add("Greys", Colors.DimGray.ToGdi()),
      doc.Layers.Add("Reds", Colors.Red.ToGdi()),
      doc.Layers.Add("Oranges", Colors.Orange.ToGdi()),
      doc.Layers.Add("Yellows", Colors.Gold.ToGdi()),
      doc.Layers.Add("Greens", Colors.Green.ToGdi()),
      doc.Layers.Add("Cyans", Colors.DarkCyan.ToGdi()),
      doc.Layers.Add("Blues", Colors.Blue.ToGdi()),
      doc.Layers.Add("Purples", Colors.Purple.ToGdi()),
      doc.Layers.Add("Pinks", Colors.HotPink.ToGdi()),
    };

    // The first three entries are the luminance and saturation cut-offs for the achromatic layers;
    // the rest are hue thresholds in degrees whose positions 3 to 10 match the chromatic layers at
    // the same index, so the two arrays must stay the same length and order.
    var limits = new[]
    {
      0.25f,  // darkness limit
      0.9f,   // lightness limit
      0.2f,   // saturation limit for greys
      10f, 32f, 65f, 150f, 200f, 250f, 330f, 350f,  // naming limits for the chromatic hues
    };

    // Per-category running count, used as the swatch's slot on the page; each category starts at
    // slot zero, so the families overlap on the same sheet and are told apart by layer.
    var indices = new int[layers.Length];

    var array = _palette.Colours.ToArray();
    // Sorting by luminance first makes every family fill its slots from darkest to lightest.
    Array.Sort(array, Comparison);
    var undo = doc.BeginUndoRecord("Grasshopper colour palette");
    foreach (var colour in array)
      BakeColour(doc, colour, layers, limits, indices);
    doc.EndUndoRecord(undo);
    doc.RedrawAndReturnImmediately();
  }

  /// <summary>
  /// Orders colours by gamma-adjusted luminance, darkest first, for baking.
  /// </summary>
  private int Comparison(NamedColour a, NamedColour b)
  {
    var ga = a.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
    var gb = b.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
    return ga.CompareTo(gb);
  }

  /// <summary>
  /// Picks a layer for one colour and adds a hatched swatch plus its centred name to the document
  /// at the category's next free slot.
  /// </summary>
  private void BakeColour(RhinoDoc doc, NamedColour colour, int[] layers, float[] limits, int[] indices)
  {
    int category = 0;
    var gl = colour.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
    if (gl < limits[0])
      category = 0;
    else if (gl > limits[1])
      category = 1;
    else if (colour.Colour.GetSaturation() < limits[2])
      category = 2;
    else
    {
      var hue = colour.Colour.GetHue();
      // Finds the first hue threshold the hue falls below; hues at or past the last threshold wrap
      // back to index 3. For example, hue 40 fails 10 and 32 and stops at 65, giving category 5
      // (Yellows); hue 355 stops at once at category 3 (Reds); hue 340 stops at 350, giving
      // category 10 (Pinks).
      for(var i=3;i<limits.Length;i++)
      {
        if (hue < limits[i] || hue >= limits.Last())
        {
          category = i;
          break;
        }
      }
    }

    // Slots fill five to a row, 37 units apart across and 16 units apart down; slot 7 is column 2,
    // row 1, giving x0 89 and y0 269, a swatch spanning x 89 to 124 and y 255 to 269.
    var index = indices[category]++;
    var x0 = 15.0 + (index % 5) * 37.0;
    var y0 = 285.0 - (index / 5) * 16.0;

    var bounds = new Rectangle3d(Plane.WorldXY, new Interval(x0, x0 + 35.0), new Interval(y0 - 14.0, y0));

    // The outline walks the rectangle's corners but replaces its lower right corner with two
    // points 2 units in from it, so each swatch has a small chamfer.
    var polyline =
      new Polyline(
        [
          bounds.Corner(0), bounds.Corner(1) - new Vector3d(2, 0, 0), bounds.Corner(1) + new Vector3d(0, 2, 0),
          bounds.Corner(2), bounds.Corner(3), bounds.Corner(0),
        ]);

    var attr = new ObjectAttributes
    {
      Name = colour.Name,
      LayerIndex = layers[category],
      PlotColor = colour.Colour.ToGdi(),
      ObjectColor = colour.Colour.ToGdi(),
      ColorSource = ObjectColorSource.ColorFromObject,
      PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
    };
    // Only the first region Hatch.Create returns is kept; the outline is a single closed curve.
    var hatch = Hatch.Create(polyline.ToNurbsCurve(), 0, 0, 0, 0.1)[0];
    doc.Objects.AddHatch(hatch, attr);

    var t3D = new Text3d(colour.Name)
    {
      Height = 2.5,
      Bold = true,
      Italic = true,
      TextPlane = Plane.WorldXY,
      FontFace = "Times New Roman"
    };
    var box = t3D.BoundingBox;
    // The text is moved so its bounding box centre lands on the swatch centre.
    t3D.TextPlane = new Plane(bounds.Center - new Vector3d(0.5 * box.Diagonal.X, 0.5 * box.Diagonal.Y, 0), Vector3d.XAxis,
      Vector3d.YAxis);
    // The same attributes are reused for the label, keeping its name and layer, but it is drawn in
    // a contrast colour derived from the swatch colour.
    attr.PlotColor = colour.Colour.Contrast(0.4f).ToGdi();
    attr.ObjectColor = attr.PlotColor;
    doc.Objects.AddText(t3D, attr);
  }

  private void UndoHandler(object sender, EventArgs eventArgs)
  {
    // no-op
  }

  private void RedoHandler(object sender, EventArgs eventArgs)
  {
    // no-op
  }

  /// <summary>
  /// Puts every colour's name as a heading, followed by its footnote and two blank lines, on the
  /// clipboard, in palette order rather than grid order.
  /// </summary>
  private void CopyAllHandler(object sender, EventArgs e)
  {
    var dic = _palette;
    if (dic == null)
      return;

    var sb = new StringBuilder();
    foreach (var namedColour in dic.Colours)
    {
      sb.AppendLine($"## {namedColour.Name}");
      sb.AppendLine($"{namedColour.Footnote}");
      sb.AppendLine();
      sb.AppendLine();
    }

    var text = sb.ToString();
    Clipboard.Instance.Text = text;
  }

  /// <summary>
  /// Starts a draft white, secondary colour whose source is the Prose.Mode of the sources of every
  /// existing colour; it goes only to the editor, and reaches the palette when the editor's apply
  /// event runs EditorOnApplyColour.
  /// </summary>
  private void CreateHandler(object sender, EventArgs eventArgs)
  {
    var list = new string[_palette.Count];
    var i = 0;
    foreach (var namedColour in _palette.Colours)
      list[i++] = namedColour.Source;
    var created = new NamedColour("…", string.Empty, Colors.White, ColourImportance.Secondary, Prose.Mode(list), string.Empty);
    _editor.Colour = created;
  }

  private void RemoveHandler(object sender, EventArgs eventArgs)
  {
    var selected = SelectedColour;
    if (selected is null)
      return;

    // Remove returns a palette that PushPalette installs; clearing the editor afterwards drops the
    // removed colour from the detail view.
    PushPalette(_palette.Remove(selected.Name));
    _editor.Colour = null;
  }

  /// <summary>
  /// Replaces the palette with the X11 set, but does nothing while there are unsaved changes, so
  /// edits are never overwritten here.
  /// </summary>
  private void X11StandardHandler(object sender, EventArgs eventArgs)
  {
    if (_modified)
      return;

    _palette = NamedPalette.X11Palette;
    _overview.Palette = _palette;
    _filepath = null;
    _modified = false;
    UpdateList();
    UpdateTitleBarText();
  }

  /// <summary>
  /// Changes the colours in place instead of swapping palettes, so PushPalette is bypassed and the
  /// modified flag has to be set by hand.
  /// </summary>
  private void PrimaryHandler(object sender, EventArgs eventArgs)
  {
    _modified = true;
    foreach (var colour in _palette.Colours)
      colour.Importance = ColourImportance.Primary;
    UpdateList();
    UpdateTitleBarText();
  }

  private void SecondaryHandler(object sender, EventArgs eventArgs)
  {
    _modified = true;
    foreach (var colour in _palette.Colours)
      colour.Importance = ColourImportance.Secondary;
    UpdateList();
    UpdateTitleBarText();
  }

  #endregion

  /// <summary>
  /// Shows the file name without its extension, or "unnamed", with an asterisk appended while there
  /// are unsaved changes.
  /// </summary>
  private void UpdateTitleBarText()
  {
    var modified = _modified ? "*" : string.Empty;
    if (string.IsNullOrWhiteSpace(_filepath))
    {
      Title = "unnamed" + modified;
      return;
    }
    Title = Path.GetFileNameWithoutExtension(_filepath) + modified;
  }

  /// <summary>
  /// Builds the controls before the layout so the fields exist; the filter sits above the grid in
  /// the left column, which stretches only the grid.
  /// </summary>
  private void CreateContent()
  {
    CreateGrid();
    CreateFilter();
    CreateDetailView();
    CreateOverview();

    var left = new StackLayout { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch, Orientation = Orientation.Vertical, Spacing = 2 };

    left.Items.Add(new StackLayoutItem(_filter, false));
    left.Items.Add(new StackLayoutItem(_grid,   true));

    var tl = new TableLayout();
    tl.Spacing = new Size(2, 2);
    tl.Padding = new Padding(5,5,5,5);
    tl.Rows.Add(new TableRow
    (
      new TableCell(new Label { Text = "Palette",  TextAlignment = TextAlignment.Center, Width=350 }, false),
      new TableCell(new Label { Text = "Overview", TextAlignment = TextAlignment.Center }, true),
      new TableCell(new Label { Text = "Selected", TextAlignment = TextAlignment.Center, Width = 300 }, false)
    ));
    // Column widths come from the header row: 350 for the palette list, 300 for the editor, and
    // the overview takes the rest.
    tl.Rows.Add(new TableRow(left, _overview, _editor));

    Content = tl;
  }

  private void CreateFilter()
  {
    _filter = new TextBox
    {
      PlaceholderText = "Filter",
      TextAlignment = TextAlignment.Center,
      ShowBorder = true
    };

    _filter.TextChanged += FilterTextChanged;
  }

  /// <summary>
  /// Builds a read-only, single-selection grid whose rows are coloured by GridCellFormatting and
  /// whose order is set by GridColumnHeaderClick rather than by the grid's own sorting.
  /// </summary>
  private void CreateGrid()
  {
    _grid = new GridView<NamedColour>
    {
      BackgroundColor = Colors.LightGrey,
      Border = BorderType.Line,
      AllowColumnReordering = false,
      AllowMultipleSelection = false,
      CanDeleteItem = _ => false,
      RowHeight = 24
    };

    _grid.CellFormatting += GridCellFormatting;
    _grid.SelectionChanged += GridSelectionChanged;
    _grid.ColumnHeaderClick += GridColumnHeaderClick;

    _grid.Columns.Add(new GridColumn
    {
      HeaderText = "Name",
      AutoSize = true,
      DataCell = new TextBoxCell { Binding = Binding.Property<NamedColour, string>(r => r.Name), TextAlignment = TextAlignment.Left },
      Sortable = true,
      Editable = false,
      Resizable = false,
    });

    // The primary flag is the one editable column, bound by property name instead of through a
    // lambda.
    var isPrimary = new CheckBoxCell() { Binding = Binding.Property<bool?>(nameof(NamedColour.Primary)) };
    _grid.Columns.Add(new GridColumn
    {
      HeaderText = "*",
      AutoSize = true,
      DataCell = isPrimary,
      Sortable = true,
      Editable = true,
      Resizable = false,
    });

    _grid.Columns.Add(new GridColumn
    {
      HeaderText = "Hue",
      DataCell = new TextBoxCell { Binding = Binding.Property<NamedColour, string>(r => r.Hue), TextAlignment = TextAlignment.Right },
      AutoSize = true,
      Sortable = true,
      Editable = false,
      Resizable = false,
    });
    _grid.Columns.Add(new GridColumn
    {
      HeaderText = "Lum",
      DataCell = new TextBoxCell { Binding = Binding.Property<NamedColour, string>(r => r.Lum), TextAlignment = TextAlignment.Right },
      AutoSize = true,
      Sortable = true,
      Editable = false,
      Resizable = false,
    });
  }

  private void CreateDetailView()
  {
    _editor = new LinguisticColourEditor();
    _editor.ApplyColour += EditorOnApplyColour;
  }

  /// <summary>
  /// Turns the editor's state into a new colour and swaps it for the one being edited; this relies
  /// on the editor holding a colour, since its name is read straight away.
  /// </summary>
  private void EditorOnApplyColour(object sender, EventArgs eventArgs)
  {
    NamedColour oldColour = _editor.Colour;
    NamedColour newColour = _editor.CreateColourFromState();
    // CanReplace rejects a new name that clashes with another entry; the palette stays unchanged
    // and the editor keeps its state.
    if (!_palette.CanReplace(oldColour.Name, newColour.Name))
    {
      MessageBox.Show(this,
        "The new colour name conflicts with another colour already in the palette. You must pick a unique name.",
        "Name conflict", MessageBoxButtons.OK, MessageBoxType.Warning);
      return;
    }
    PushPalette(_palette.Replace(oldColour, newColour));
    // UpdateList inside PushPalette scrolled to the old selection, so the new colour is selected
    // and scrolled to again after the palette is swapped.
    SelectedColour = newColour;
    ScrollToColour(SelectedColour);
  }

  /// <summary>
  /// The overview is given the shared visible list at construction and told about the whole palette
  /// separately.
  /// </summary>
  private void CreateOverview()
  {
    _overview = new LinguisticDictionaryProjection(_colours)
    {
      Palette = _palette,
      SelectionChanged = OverviewSelectionChanged
    };
  }

  private void OverviewSelectionChanged()
  {
    SelectedColour = _overview.SelectedColour;
    ScrollToColour(SelectedColour);
  }

  private void FilterTextChanged(object sender, EventArgs eventArgs)
  {
    UpdateList();
  }

  /// <summary>
  /// Fills each cell with the row's own colour and picks font and text colour by column header; the
  /// first column's header reads "Time" while sorting by time, hence that case, and the "*" column
  /// keeps only the background.
  /// </summary>
  private void GridCellFormatting(object sender, GridCellFormatEventArgs e)
  {
    if (e.Item is NamedColour item)
    {
      e.BackgroundColor = item.Colour;
      switch (e.Column.HeaderText)
      {
        case nameof(NamedColour.Name):
        case "Time":
          e.Font = Fonts.Sans(10);
          e.ForegroundColor = item.Colour.Contrast(0.8f);
          break;
        case nameof(NamedColour.Source):
          e.Font = Fonts.Sans(8, FontStyle.Italic);
          e.ForegroundColor = item.Colour.Contrast(0.4f);
          break;
        case nameof(NamedColour.Hue):
        case nameof(NamedColour.Lum):
          e.Font = Fonts.Sans(10);
          e.ForegroundColor = item.Colour.Contrast(0.6f);
          break;
      }
    }
  }

  /// <summary>
  /// Maps header clicks to sort orders by column position. Column 0 cycles Name ascending, Name
  /// descending, Time ascending and back, relabelling its header, and any other current order jumps
  /// to Name ascending; column 1 always sorts by importance; columns 2 and 3 toggle between
  /// ascending and descending hue or luminance.
  /// </summary>
  private void GridColumnHeaderClick(object sender, GridColumnEventArgs e)
  {
    var index = _grid.Columns.IndexOf(e.Column);
    switch (index)
    {
      case 0:
        switch (GridSort)
        {
          case Sort.NameAscending:
            GridSort = Sort.NameDescending;
            _grid.Columns[0].HeaderText = "Name";
            break;
          case Sort.NameDescending:
            GridSort = Sort.TimeAscending;
            _grid.Columns[0].HeaderText = "Time";
            break;
          case Sort.TimeAscending:
          default:
            GridSort = Sort.NameAscending;
            _grid.Columns[0].HeaderText = "Name";
            break;
        }
        break;
      case 1:
        GridSort = Sort.PrimaryAscending;
        break;
      case 2:
        GridSort = GridSort == Sort.HueAscending ? Sort.HueDescending : Sort.HueAscending;
        break;
      case 3:
        GridSort = GridSort == Sort.LumAscending ? Sort.LumDescending : Sort.LumAscending;
        break;
      case 4:
        GridSort = GridSort == Sort.SourceAscending ? Sort.SourceDescending : Sort.SourceAscending;
        break;
      default:
        throw new IndexOutOfRangeException("Unrecognised column: " + e.Column.HeaderText);
    }
    UpdateList();
  }

  /// <summary>
  /// When the grid loses its selection, such as when the list is rebuilt, the current colour is
  /// kept if it is still in the palette; otherwise the selection is cleared.
  /// </summary>
  private void GridSelectionChanged(object sender, EventArgs e)
  {
    if (_grid.SelectedItem == null)
    {
      foreach (var colour in _palette.Colours)
      {
        if (ReferenceEquals(_selected, colour))
          return;
      }
    }

    SelectedColour = _grid.SelectedItem;
  }

  #endregion

  #region user interaction logic

  /// <summary>
  /// Installs a replacement palette, marks it modified and refreshes the overview, title and list;
  /// passing the current instance back does nothing, so a no-op Remove or Replace leaves the
  /// modified flag alone.
  /// </summary>
  private void PushPalette(NamedPalette palette)
  {
    if (palette is null)
      throw new ArgumentNullException(nameof(palette));
    if (ReferenceEquals(palette, _palette))
      return;

    _modified = true;

    _palette = palette;
    _overview.Palette = _palette;
    _overview.Invalidate();
    UpdateTitleBarText();

    UpdateList();
  }

  /// <summary>
  /// Order matters: filter refills _colours, sort reorders it, then the grid and overview pick it
  /// up, and the scroll looks up the selection in the freshly built list.
  /// </summary>
  private void UpdateList()
  {
    FilterColours();
    SortColours();
    _grid.DataStore = _colours;
    _overview.Invalidate();
    ScrollToColour(_selected);
  }

  /// <summary>
  /// Scrolls by position in the visible list, so a colour hidden by the filter is silently ignored.
  /// </summary>
  private void ScrollToColour(NamedColour colour)
  {
    if (colour is null)
      return;
    for (int i = 0; i < _colours.Count; i++)
    {
      if (ReferenceEquals(colour, _colours[i]))
      {
        _grid.ScrollToRow(i);
        break;
      }
    }
  }

  /// <summary>
  /// An empty or blank filter shows every colour; otherwise the text is upper-cased on both sides
  /// for a case-insensitive match and wrapped in asterisks so it can match anywhere in the name,
  /// for example "blue" becomes "*BLUE*" before ToRegexPattern turns it into a pattern.
  /// </summary>
  private void FilterColours()
  {
    _colours.Clear();

    var query = _filter.Text.Trim();
    if (string.IsNullOrWhiteSpace(query))
    {
      foreach (var colour in _palette.Colours)
        _colours.Add(colour);
    }
    else
    {
      query = query.ToUpperInvariant();
      if (!query.StartsWith("*"))
        query = "*" + query;
      if (!query.EndsWith("*"))
        query = query + "*";

      string pattern = query.ToRegexPattern();

      foreach (var colour in _palette.Colours)
      {
        string name = colour.Name.ToUpperInvariant();
        if (Regex.IsMatch(name, pattern))
          _colours.Add(colour);
      }
    }
  }

  private void SortColours()
  {
    // already sorted.
    if (_colours.Count < 2)
      return;

    // Every Sort value has a case, so the exception is reached only by a value outside the enum.
    switch (GridSort)
    {
      case Sort.NameAscending: _colours.Sort(CompareName); break;
      case Sort.NameDescending: _colours.Sort(CompareNameReverse); break;
      case Sort.HueAscending: _colours.Sort(CompareHue); break;
      case Sort.HueDescending: _colours.Sort(CompareHueReverse); break;
      case Sort.LumAscending: _colours.Sort(CompareLum); break;
      case Sort.LumDescending: _colours.Sort(CompareLumReverse); break;
      case Sort.SourceAscending: _colours.Sort(CompareSource); break;
      case Sort.SourceDescending: _colours.Sort(CompareSourceReverse); break;
      case Sort.TimeAscending: _colours.Sort(CompareTime); break;
      case Sort.TimeDescending: _colours.Sort(CompareTimeReverse); break;
      case Sort.PrimaryAscending: _colours.Sort(ComparePrimary); break;
      default: throw new ArgumentOutOfRangeException();
    }
  }

  private static int CompareName(NamedColour a, NamedColour b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
  private static int CompareNameReverse(NamedColour a, NamedColour b) => -CompareName(a, b);

  /// <summary>
  /// Equal timestamps fall back to name order so the result stays stable between rebuilds.
  /// </summary>
  private static int CompareTime(NamedColour a, NamedColour b)
  {
    if (a.Timestamp == b.Timestamp)
      return CompareName(a, b);
    return a.Timestamp.CompareTo(b.Timestamp);
  }

  private static int CompareTimeReverse(NamedColour a, NamedColour b)
  {
    if (a.Timestamp == b.Timestamp)
      return CompareNameReverse(a, b);
    return b.Timestamp.CompareTo(a.Timestamp);
  }

  private static int CompareSource(NamedColour a, NamedColour b)
  {
    var c = string.Compare(a.Source, b.Source, StringComparison.OrdinalIgnoreCase);
    return c == 0 ? string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase) : c;
  }

  /// <summary>
  /// Only the source order is reversed; colours that share a source stay in ascending name order.
  /// </summary>
  private static int CompareSourceReverse(NamedColour a, NamedColour b)
  {
    var c = string.Compare(b.Source, a.Source, StringComparison.OrdinalIgnoreCase);
    return c == 0 ? string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase) : c;
  }

  /// <summary>
  /// Colours with saturation under 0.01 count as grey and come before all chromatic ones, greys
  /// ordered by luminance; chromatic colours compare by whole-degree hue, so hues 120.3 and 120.9
  /// both become 120 and fall back to luminance.
  /// </summary>
  private static int CompareHue(NamedColour a, NamedColour b)
  {
    // Is one of them a greyscale-like colour?
    if (a.Colour.GetSaturation() < 0.01)
    {
      if (b.Colour.GetSaturation() < 0.01)
      {
        // Both greyscale
        var gla = a.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
        var glb = b.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
        return gla.CompareTo(glb);
      }
      // a is greyscale only, it wins.
      return -1;
    }
    else if (b.Colour.GetSaturation() < 0.01)
    {
      // b is greyscale only, it wins.
      return +1;
    }

    // They are both chromatic…
    var ha = (int)a.Colour.GetHue();
    var hb = (int)b.Colour.GetHue();
    if (ha == hb)
      return CompareLum(a, b);
    return ha.CompareTo(hb);
  }

  /// <summary>
  /// Negating the whole result also moves the greys to the end.
  /// </summary>
  private static int CompareHueReverse(NamedColour a, NamedColour b) => -CompareHue(a, b);

  private static int CompareLum(NamedColour a, NamedColour b)
  {
    var gla = a.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
    var glb = b.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
    return gla.CompareTo(glb);
  }

  private static int CompareLumReverse(NamedColour a, NamedColour b) => -CompareLum(a, b);

  /// <summary>
  /// Orders by the enum order of Importance, breaking ties by name.
  /// </summary>
  private static int ComparePrimary(NamedColour a, NamedColour b)
  {
    if (a.Importance == b.Importance)
      return CompareName(a, b);
    return a.Importance.CompareTo(b.Importance);
  }

  #endregion
}
