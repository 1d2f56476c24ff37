/*
 * An Eto window for editing a palette of named colours, laid out as a filterable, sortable grid, a
 * projection overview and a single-colour editor. The palette being edited sits in _palette. Edits
 * from the editor, removals and file loads all pass through PushPalette, which marks the form
 * modified and refreshes the overview, the title and the list. UpdateList rebuilds the shared
 * _colours list by filtering and then sorting it, and that same list backs both the grid and the
 * overview. Selection flows through SelectedColour, which pushes the choice to the editor and the
 * overview, while clicks in the grid or the overview feed back into it. The File menu can also
 * write point clouds and A4 sheets of colour chips into the active Rhino document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Grasshopper.Testing
{
  public class NamedColourPaletteForm : Form
  {
    #region Constants

    private const LuminanceMetric Metric = LuminanceMetric.YCbCrGammaAdjusted;

    #endregion

    #region Fields

    /// <summary>
    /// Filtered and sorted view of the palette. The same instance is handed to the overview's
    /// constructor and assigned as the grid's DataStore, so it is cleared and refilled in place
    /// rather than replaced.
    /// </summary>
    private readonly List<NamedColour> _colours = new List<NamedColour>();
    /// <summary>
    /// Whenever this is reassigned, the new value must also be given to _overview.Palette, or the
    /// overview keeps drawing the old palette.
    /// </summary>
    private NamedPalette _palette = new NamedPalette();
    private NamedColour _selected;
    /// <summary>
    /// Set by any palette change and cleared by a successful save or a load. It adds the "*" to the
    /// title, makes New and Open save first, and makes the X11 command do nothing.
    /// </summary>
    private bool _modified;
    /// <summary>
    /// Null or blank means the palette has no file yet. Save then asks for a path, and Directory
    /// falls back to the resource colours folder.
    /// </summary>
    private string _filepath;
    private TextBox _filter;
    private LinguisticColourEditor _editor;
    private GridView<NamedColour> _grid;
    private LinguisticDictionaryProjection _overview;

    #endregion

    #region Properties

    /// <summary>
    /// Starting folder for every file dialog: the folder of the current file if there is one,
    /// otherwise the resource folder for colours.
    /// </summary>
    private string Directory
    {
      get
      {
        if (string.IsNullOrWhiteSpace(_filepath))
        {
          return Folders.ResourceFolder(ResourceFolder.Colours);
        }

        return Path.GetDirectoryName(_filepath);
      }
    }

    /// <summary>
    /// The setter ignores an assignment of the same reference, then passes the value only to the
    /// controls that do not already hold it. These reference checks stop repeated assignments from
    /// reaching the editor and the overview again.
    /// </summary>
    private NamedColour SelectedColour
    {
      get => _selected;
      set
      {
        if (ReferenceEquals(value, _selected))
          return;

        _selected = value;

        if (!ReferenceEquals(_editor.Colour, _selected))
        {
          // CASCADE
          _editor.Colour = _selected;
        }

        if (!ReferenceEquals(_overview.SelectedColour, _selected))
        {
          // CASCADE
          _overview.SelectedColour = _selected;
          _overview.Invalidate();
        }
      }
    }

    /// <summary>
    /// Written by column header clicks and read by SortColours. The constructor sets it to
    /// HueAscending; before that it holds NameAscending, the enum's default value.
    /// </summary>
    private Sort GridSort { get; set; }

    #endregion

    #region Constructor

    /// <summary>
    /// CreateContent builds _grid, _filter, _editor and _overview. Every handler and the
    /// SelectedColour setter depend on those fields, so it must run before any of them. The grid
    /// receives no data until the first UpdateList call.
    /// </summary>
    public NamedColourPaletteForm()
    {
      ClientSize = new Size(1300, 600);
      MinimumSize = new Size(800, 400);
      Resizable = true;

      CreateMainMenu();
      CreateContent();

      UpdateTitleBarText();

      GridSort = Sort.HueAscending;
    }

    /// <summary>
    /// Shows the form modelessly, owned by the Rhino main window and kept off the taskbar. The
    /// caller gets the open form back.
    /// </summary>
    public static NamedColourPaletteForm ShowForm()
    {
      var form = new NamedColourPaletteForm
      {
        Owner = RhinoEtoApp.MainWindow,
        ShowInTaskbar = false
      };

      form.Show();

      return form;
    }

    /// <summary>
    /// Opens a multi-select .ghdic dialog and reads every chosen file. Cancelling returns an empty
    /// array, and files that read to zero colours are dropped, so picking three files of which one
    /// is empty yields two palettes.
    /// </summary>
    private NamedPalette[] LoadMultiple(string prompt)
    {
      var dialog = new OpenFileDialog
      {
        MultiSelect = true,
        Title = prompt,
        Directory = new Uri(Directory, UriKind.Absolute)
      };
      dialog.Filters.Add(new FileFilter("Colour palette", ".ghdic"));

      if (dialog.ShowDialog(this) != DialogResult.Ok)
      {
        return new NamedPalette[0];
      }

      var palettes = new List<NamedPalette>();

      foreach (var filename in dialog.Filenames)
      {
        var candidate = NamedPalette.ReadFromFile(filename);

        if (candidate.Count > 0)
        {
          palettes.Add(candidate);
        }
      }

      return palettes.ToArray();
    }

    #endregion

    #region Menu

    /// <summary>
    /// Every shortcut is built on CommonModifier, the platform's primary modifier key, so Ctrl+S on
    /// Windows becomes Cmd+S on macOS.
    /// </summary>
    private void CreateMainMenu()
    {
      var menu = new MenuBar();

      menu.Items.Add
      (
        new ButtonMenuItem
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
            Cmd.Create("Bake", "Bake the current palette as a set of A4 layouts.", BakeHandler)
          }
        }
      );

      menu.Items.Add
      (
        new ButtonMenuItem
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
            Cmd.Create("X11 standard", "Add all colours from the X11(W3C) standard to this palette.", X11StandardHandler)
          }
        }
      );

      Menu = menu;
    }

    #endregion

    #region Menu Handlers

    /// <summary>
    /// Unsaved changes first go through SaveHandler, which may show a dialog. The new empty palette
    /// is installed whatever that save does.
    /// </summary>
    private void NewHandler(object sender, EventArgs eventArgs)
    {
      if (_modified)
      {
        SaveHandler(sender, eventArgs);
      }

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
      {
        SaveHandler(sender, eventArgs);
      }

      var dialog = new OpenFileDialog
      {
        MultiSelect = false,
        Title = "Open a linguistic colour palette.",
        Directory = new Uri(Directory, UriKind.Absolute)
      };
      // Open accepts .txt as well as .ghdic, whereas Merge only offers .ghdic.
      dialog.Filters.Add(new FileFilter("Colour palette", ".txt", ".ghdic"));

      if (dialog.ShowDialog(this) != DialogResult.Ok)
      {
        return;
      }

      // The file is read and handed straight to PushPalette, which refreshes both the overview and
      // the list.
      PushPalette(NamedPalette.ReadFromFile(dialog.FileName));

      // PushPalette has just set _modified, so it is reset here because the loaded palette matches
      // its file. The path is set before the title update so the title shows the file name.
      _modified = false;
      _filepath = dialog.FileName;

      UpdateList();
      UpdateTitleBarText();
    }

    private void MergeHandler(object sender, EventArgs eventArgs)
    {
      var palettes = LoadMultiple("Linguistic colour palettes to merge.");

      if (palettes.Length == 0)
        return;

      // A merged palette has no file of its own, so it is marked modified and unnamed. A null
      // result from Merge is replaced by an empty palette so later code never sees a null
      // _palette.
      _modified = true;
      _filepath = null;
      _palette = NamedPalette.Merge(PaletteMergeBehaviour.Prompt, palettes) ?? new NamedPalette();
      _overview.Palette = _palette;

      UpdateList();
      UpdateTitleBarText();
    }

    /// <summary>
    /// Asks for a path only when none is known. If writing fails, the exception message goes to the
    /// Rhino command line and _modified stays set, so the title keeps its "*".
    /// </summary>
    private void SaveHandler(object sender, EventArgs eventArgs)
    {
      if (string.IsNullOrWhiteSpace(_filepath))
      {
        var dialog = new SaveFileDialog
        {
          Title = "Save linguistic colour palette.",
          Directory = new Uri(Directory, UriKind.Absolute)
        };
        dialog.Filters.Add(new FileFilter("Colour palette", ".ghdic"));
        dialog.Filters.Add(new FileFilter("Plain text", ".txt"));

        if (dialog.ShowDialog(this) != DialogResult.Ok)
        {
          return;
        }

        _filepath = dialog.FileName;
      }

      // Covers a dialog that returns Ok with a blank file name.
      if (string.IsNullOrWhiteSpace(_filepath))
      {
        return;
      }

      try
      {
        NamedPalette.WriteToFile(_filepath, _palette);
        _modified = false;
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine(ex.Message);
      }

      UpdateTitleBarText();
    }

    /// <summary>
    /// Always asks for a path. Cancelling leaves the current path and the modified flag untouched
    /// and writes nothing. Once Ok is pressed, the chosen path becomes current even if the write
    /// then fails.
    /// </summary>
    private void SaveAsHandler(object sender, EventArgs eventArgs)
    {
      {
        var dialog = new SaveFileDialog
        {
          Title = "Save linguistic colour palette.",
          Directory = new Uri(Directory, UriKind.Absolute)
        };
        dialog.Filters.Add(new FileFilter("Colour palette", ".ghdic"));
        dialog.Filters.Add(new FileFilter("Plain text", ".txt"));

        if (dialog.ShowDialog(this) != DialogResult.Ok)
        {
          return;
        }

        _filepath = dialog.FileName;
      }

      try
      {
        NamedPalette.WriteToFile(_filepath, _palette);
        _modified = false;
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine(ex.Message);
      }

      UpdateTitleBarText();
    }

    /// <summary>
    /// Adds two point clouds of the palette to the active document, one laid out by Rgb_Sinusoidal
    /// and one by Rgb_CubeStandard. Each point carries the colour that placed it. With no active
    /// document nothing is added.
    /// </summary>
    private void InjectHandler(object sender, EventArgs eventArgs)
    {
      {
        var cloud = new PointCloud();

        foreach (var definition in _palette.Colours)
        {
          var colour = definition.Colour;
          colour.Rgb_Sinusoidal(out var x, out var y, out var z);
          var location = new Point3d(x, y, z);
          cloud.Add(location, colour.ToGdi());
        }

        RhinoDoc.ActiveDoc?.Objects.AddPointCloud(cloud);
      }

      {
        var cloud = new PointCloud();

        foreach (var definition in _palette.Colours)
        {
          var colour = definition.Colour;
          colour.Rgb_CubeStandard(out var x, out var y, out var z);
          var location = new Point3d(x, y, z);
          cloud.Add(location, colour.ToGdi());
        }

        RhinoDoc.ActiveDoc?.Objects.AddPointCloud(cloud);
      }

      RhinoDoc.ActiveDoc?.Views.Redraw();
    }

    /// <summary>
    /// Draws a 210 by 297 page boundary on its own layer. It then sorts a copy of the palette by
    /// luminance and bakes each colour as a labelled chip onto one of eleven category layers,
    /// inside one undo record.
    /// </summary>
    private void BakeHandler(object sender, EventArgs eventArgs)
    {
      var doc = RhinoDoc.ActiveDoc;

      if (doc == null)
        return;

      var pbLayer = doc.Layers.Add("Page Boundary", Colors.DimGray.ToGdi());

      var rect = doc.Objects.AddRectangle(new Rectangle3d(Plane.WorldXY, 210, 297), new ObjectAttributes
      {
        LayerIndex = pbLayer,
        ColorSource = ObjectColorSource.ColorFromLayer
      });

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
      // The first three entries are thresholds: luminance below 0.25 is dark, luminance above 0.90
      // is light, and saturation below 0.20 is grey. The rest are hue upper bounds, each paired
      // with the layer at the same index in layers.
      var limits = new float[]
      {
        0.25f, // dark
        0.90f, // bright
        0.20f, // grey
        10, // red
        32, // orange
        65, // yellow
        150, // green
        200, // cyan
        250, // blue
        330, // purple
        350 // pink
      };
      // One counter per layer, counting the chips already placed there. BakeColour uses it as the
      // slot number of the next chip on that layer.
      var indices = new int[layers.Length];
      var copy = _palette.Colours.ToArray();

      // Because of this sort, the chips on each layer fill their slots from darkest to lightest.
      Array.Sort(copy, Comparison);

      var record = doc.BeginUndoRecord("Grasshopper colour palette");

      foreach (var colour in copy)
      {
        BakeColour(doc, colour, layers, limits, indices);
      }

      doc.EndUndoRecord(record);
      doc.Views.Redraw();
    }

    /// <summary>
    /// Sorts by ascending gamma-adjusted YCbCr luminance, the same ordering CompareLum uses for the
    /// grid.
    /// </summary>
    private int Comparison(NamedColour a, NamedColour b)
    {
      var lumA = a.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      var lumB = b.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      return lumA.CompareTo(lumB);
    }

    /// <summary>
    /// Categories are tested in a fixed order: luminance first, then saturation, then hue. A dark
    /// but saturated red therefore lands on Darks, and only mid-luminance, saturated colours reach
    /// the hue loop.
    /// </summary>
    private void BakeColour(RhinoDoc doc, NamedColour colour, int[] layers, float[] limits, int[] indices)
    {
      var index = 0;
      var lum = colour.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      if (lum < limits[0])
      {
        index = 0;
      }
      else if (lum > limits[1])
      {
        index = 1;
      }
      else if (colour.Colour.GetSaturation() < limits[2])
      {
        index = 2;
      }
      else
      {
        var hue = colour.Colour.GetHue();

        // Picks the first hue bound the hue falls below. Hues at or above the last bound (350)
        // match on the first pass, i = 3, and join the Reds. For example, hue 40 fails 10 and 32,
        // passes 65, and goes to Yellows; hue 355 goes to Reds. Every hue therefore ends up with
        // an index.
        for (var i = 3; i < limits.Length; ++i)
        {
          if (hue < limits[i] || hue >= limits.Last())
          {
            index = i;
            break;
          }
        }
      }

      // Places five chips per row, 37 apart horizontally starting at x = 15, with rows 16 apart
      // going down from y = 285. Slot n = 7 is column 2, row 1, giving a corner at (89, 269). Each
      // chip extends 35 right and 14 down from its corner.
      var n = indices[index]++;
      var corner = new Point3d(15 + (n %  5) * 37, 285 - (n / 5) * 16, 0);

      // Draw the chip
      var rect = new Rectangle3d
      (
        Plane.WorldXY,
        new Interval(corner.X, corner.X + 35),
        new Interval(corner.Y - 14, corner.Y)
      );
      // Traces the chip rectangle but replaces corner 1, the max-X/min-Y corner, with a diagonal
      // cut 2 units along each edge.
      var tab = new Polyline(new[]
      {
        rect.Corner(0),
        rect.Corner(1) - new Vector3d(2, 0, 0),
        rect.Corner(1) + new Vector3d(0, 2, 0),
        rect.Corner(2),
        rect.Corner(3),
        rect.Corner(0)
      });
      var attribs = new ObjectAttributes
      {
        Name = colour.Name,
        LayerIndex = layers[index],
        PlotColor = colour.Colour.ToGdi(),
        ObjectColor = colour.Colour.ToGdi(),
        ColorSource = ObjectColorSource.ColorFromObject,
        PlotColorSource = ObjectPlotColorSource.PlotColorFromObject
      };
      // Fills the closed outline with a hatch, using the first hatch Hatch.Create returns. The
      // attributes give the chip its object and plot colour.
      var fill = Hatch.Create(tab.ToNurbsCurve(), 0, 0, 0, 0.1)[0];
      doc.Objects.AddHatch(fill, attribs);

      // Draw the text

      var text = new Text3d(colour.Name)
      {
        Height = 2.5,
        Bold = true,
        Italic = true,
        TextPlane = Plane.WorldXY,
        FontFace = "Times New Roman"
      };
      // The bounding box is read while the text still sits on WorldXY. Half its diagonal is then
      // subtracted from the chip centre, so the label ends up centred on the chip.
      var bb = text.BoundingBox;
      text.TextPlane = new Plane
      (
        rect.Center - new Vector3d(0.5 * bb.Diagonal.X, 0.5 * bb.Diagonal.Y, 0),
        Vector3d.XAxis,
        Vector3d.YAxis
      );

      // The chip's attributes are reused for the text, keeping its name and layer but switching to
      // a contrasting colour so the label stays legible on the fill.
      attribs.PlotColor = colour.Colour.Contrast(0.4f).ToGdi();
      attribs.ObjectColor = attribs.PlotColor;

      doc.Objects.AddText(text, attribs);
    }

    /// <summary>
    /// Orderings available to the grid. Time is reached by cycling the first column's header. The
    /// Source orderings are chosen only for a fifth column index.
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
      PrimaryAscending
    }

    private void UndoHandler(object sender, EventArgs eventArgs)
    {
    }

    private void RedoHandler(object sender, EventArgs eventArgs)
    {
    }

    /// <summary>
    /// Copies the whole palette, ignoring the filter, as text. Each colour becomes a "## name"
    /// heading followed by its footnote and two blank lines.
    /// </summary>
    private void CopyAllHandler(object sender, EventArgs e)
    {
      var palette = _palette;

      if (palette == null)
        return;

      var builder = new StringBuilder();

      foreach (var candidate in palette.Colours)
      {
        builder.AppendLine($"## {candidate.Name}");
        builder.AppendLine(candidate.Footnote);
        builder.AppendLine();
        builder.AppendLine();
      }

      var result = builder.ToString();

      Clipboard.Instance.Text = result;
    }

    /// <summary>
    /// Builds a placeholder colour and loads it into the editor only; it joins the palette when the
    /// editor raises ApplyColour. Its source is seeded from Prose.Mode over every existing colour's
    /// source. SelectedColour is not changed here.
    /// </summary>
    private void CreateHandler(object sender, EventArgs eventArgs)
    {
      var sources = new string[_palette.Count];
      var i = 0;

      foreach (var candidate in _palette.Colours)
      {
        sources[i++] = candidate.Source;
      }

      var colour = new NamedColour
      (
        "…",
        string.Empty,
        Colors.White,
        ColourImportance.Secondary,
        Prose.Mode(sources),
        string.Empty
      );

      _editor.Colour = colour;
    }

    /// <summary>
    /// Removes the selected colour by name and installs the resulting palette, then clears the
    /// editor.
    /// </summary>
    private void RemoveHandler(object sender, EventArgs eventArgs)
    {
      var colour = SelectedColour;

      if (colour == null)
        return;

      PushPalette(_palette.Remove(colour.Name));
      _editor.Colour = null;
    }

    /// <summary>
    /// Does nothing while there are unsaved changes. Otherwise it installs NamedPalette.X11Palette
    /// as an unnamed, unmodified palette.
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
    /// Changes the existing colour objects in place instead of building a new palette. PushPalette
    /// is therefore bypassed and _modified is set here directly.
    /// </summary>
    private void PrimaryHandler(object sender, EventArgs eventArgs)
    {
      _modified = true;

      foreach (var colour in _palette.Colours)
      {
        colour.Importance = ColourImportance.Primary;
      }

      UpdateList();
      UpdateTitleBarText();
    }

    private void SecondaryHandler(object sender, EventArgs eventArgs)
    {
      _modified = true;

      foreach (var colour in _palette.Colours)
      {
        colour.Importance = ColourImportance.Secondary;
      }

      UpdateList();
      UpdateTitleBarText();
    }

    #endregion

    #region UI

    /// <summary>
    /// A file path of "Web.ghdic" with unsaved changes gives "Web*". With no path, the title is
    /// "unnamed" followed by the same optional "*".
    /// </summary>
    private void UpdateTitleBarText()
    {
      var prefix = _modified ? "*" : string.Empty;

      if (string.IsNullOrWhiteSpace(_filepath))
      {
        Title = $"unnamed{prefix}";
      }
      else
      {
        Title = $"{Path.GetFileNameWithoutExtension(_filepath)}{prefix}";
      }
    }

    /// <summary>
    /// The four controls are created before the layout that places them. The table has a fixed
    /// 350-wide palette column, an overview column that takes the spare width, and a 300-wide
    /// editor column, with the headings in the first row.
    /// </summary>
    private void CreateContent()
    {
      CreateGrid();
      CreateFilter();
      CreateDetailView();
      CreateOverview();

      var grid = new StackLayout
      {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Orientation = Orientation.Vertical,
        Spacing = 2
      };
      // The filter keeps its natural height and the grid stretches to fill the rest of the column.
      grid.Items.Add(new StackLayoutItem(_filter, false));
      grid.Items.Add(new StackLayoutItem(_grid, true));

      var panel = new TableLayout
      {
        Spacing = new Size(2, 2),
        Padding = new Padding(5),
        Rows =
        {
          new TableRow(new TableCell
          {
            Control = new Label { Text = @"Palette", TextAlignment = TextAlignment.Center, Width = 350 }
          }, new TableCell
          {
            Control = new Label { Text = @"Overview", TextAlignment = TextAlignment.Center },
            ScaleWidth = true
          }, new TableCell
          {
            Control = new Label { Text = @"Selected", TextAlignment = TextAlignment.Center, Width = 300 }
          })
        }
      };
      panel.Rows.Add(new TableRow
      (
        new TableCell(grid), new TableCell(_overview), new TableCell(_editor)
      ));

      Content = panel;
    }

    private void CreateFilter()
    {
      _filter = new TextBox
      {
        PlaceholderText = "Filter",
        TextAlignment = TextAlignment.Center,
        ShowBorder = true
      };
      // Every text change refilters and resorts the whole list.
      _filter.TextChanged += FilterTextChanged;
    }

    private void CreateGrid()
    {
      // CanDeleteItem returns false, so rows can only be removed through the Delete menu command.
      _grid = new GridView<NamedColour>
      {
        BackgroundColor = Colors.LightGrey,
        Border = BorderType.Line,
        AllowColumnReordering = false,
        AllowMultipleSelection = false,
        CanDeleteItem = item => false,
        RowHeight = 24
      };
      _grid.CellFormatting += GridCellFormatting;
      _grid.SelectionChanged += GridSelectionChanged;

      _grid.ColumnHeaderClick += GridColumnHeaderClick;

      _grid.Columns.Add
      (
        new GridColumn
        {
          AutoSize = true,
          Sortable = true,
          Editable = false,
          Resizable = false,
          HeaderText = "Name",
          DataCell = new TextBoxCell
          {
            TextAlignment = TextAlignment.Left,
            Binding = Binding.Property<NamedColour, string>(r => r.Name)
          }
        }
      );
      // The only editable column. Its checkbox is bound by property name to NamedColour.Primary.
      _grid.Columns.Add
      (
        new GridColumn
        {
          AutoSize = true,
          Sortable = true,
          Editable = true,
          Resizable = false,
          HeaderText = @"*",
          DataCell = new CheckBoxCell
          {
            Binding = Binding.Property<bool?>(nameof(NamedColour.Primary))
          }
        }
      );
      _grid.Columns.Add
      (
        new GridColumn
        {
          AutoSize = true,
          Sortable = true,
          Editable = false,
          Resizable = false,
          HeaderText = "Hue",
          DataCell = new TextBoxCell
          {
            TextAlignment = TextAlignment.Right,
            Binding = Binding.Property<NamedColour, string>(r => r.Hue)
          }
        }
      );
      _grid.Columns.Add
      (
        new GridColumn
        {
          AutoSize = true,
          Sortable = true,
          Editable = false,
          Resizable = false,
          HeaderText = "Lum",
          DataCell = new TextBoxCell
          {
            TextAlignment = TextAlignment.Right,
            Binding = Binding.Property<NamedColour, string>(r => r.Lum)
          }
        }
      );
    }

    private void CreateDetailView()
    {
      _editor = new LinguisticColourEditor();
      _editor.ApplyColour += EditorOnApplyColour;
    }

    /// <summary>
    /// previous is whatever the editor currently holds, either an existing colour or the
    /// placeholder from CreateHandler. The rename check runs before Replace so that a name clash
    /// shows an error and leaves the palette unchanged.
    /// </summary>
    private void EditorOnApplyColour(object sender, EventArgs eventArgs)
    {
      var previous = _editor.Colour;
      var colour = _editor.CreateColourFromState();

      if (!_palette.CanReplace(previous.Name, colour.Name))
      {
        MessageBox.Show
        (
          this,
          "The new colour name conflicts with another colour already in the palette. You must pick a unique name.",
          "Name conflict",
          MessageBoxButtons.OK,
          MessageBoxType.Error
        );
        return;
      }

      var palette = _palette.Replace(previous, colour);

      PushPalette(palette);

      // Selection happens after PushPalette has rebuilt _colours, so ScrollToColour can find the
      // new object.
      SelectedColour = colour;
      ScrollToColour(SelectedColour);
    }

    private void CreateOverview()
    {
      // The overview receives the shared _colours list at construction and reports clicks through
      // OverviewSelectionChanged.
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
    /// Each cell is painted in its row's colour, and text uses a contrast of that colour whose
    /// strength depends on the column. "Time" matches the first column after its header is
    /// relabelled. The checkbox column has no case, so it only gets the background.
    /// </summary>
    private void GridCellFormatting(object sender, GridCellFormatEventArgs e)
    {
      var colour = e.Item as NamedColour;

      if (colour == null)
        return;

      e.BackgroundColor = colour.Colour;

      switch (e.Column.HeaderText)
      {
        case "Name":
        case "Time":
          e.Font = Fonts.Sans(10);
          e.ForegroundColor = colour.Colour.Contrast(0.8f);
          break;

        case "Source":
          e.Font = Fonts.Sans(8, FontStyle.Italic);
          e.ForegroundColor = colour.Colour.Contrast(0.4f);
          break;

        case "Hue":
        case "Lum":
          e.Font = Fonts.Sans(10);
          e.ForegroundColor = colour.Colour.Contrast(0.6f);
          break;
      }
    }

    /// <summary>
    /// Column 0 cycles NameAscending, NameDescending, TimeAscending and back, relabelling its
    /// header. When some other sort is active, its first click lands in the default branch and
    /// gives NameAscending. Hue and Lum switch to descending only if their ascending order is
    /// already active. Column 1 always selects PrimaryAscending.
    /// </summary>
    private void GridColumnHeaderClick(object sender, GridColumnEventArgs e)
    {
      switch (_grid.Columns.IndexOf(e.Column))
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
    /// When the grid reports no selection but the current selection still belongs to the palette,
    /// the selection is kept. This happens, for example, when a filter hides the selected row, and
    /// the editor keeps showing that colour.
    /// </summary>
    private void GridSelectionChanged(object sender, EventArgs e)
    {
      if (_grid.SelectedItem == null)
      {
        foreach (var candidate in _palette.Colours)
        {
          if (ReferenceEquals(_selected, candidate))
            return;
        }
      }

      SelectedColour = _grid.SelectedItem;
    }

    #endregion

    #region Model

    /// <summary>
    /// Central path for installing a changed palette. Null throws. The same reference returns early
    /// so it does not set the modified flag. Anything else marks the form modified and refreshes
    /// the overview, the title and the list.
    /// </summary>
    private void PushPalette(NamedPalette palette)
    {
      if (palette == null)
      {
        throw new ArgumentNullException(nameof(palette));
      }

      if (ReferenceEquals(palette, _palette))
      {
        return;
      }

      _modified = true;
      _palette = palette;
      _overview.Palette = _palette;

      _overview.Invalidate();

      UpdateTitleBarText();
      UpdateList();
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Order matters: filtering refills _colours and sorting then reorders it. DataStore is
    /// reassigned so the grid reloads, and the overview, which shares the list, is redrawn.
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
    /// Finds the row by a linear reference search. A colour hidden by the filter is not found, so
    /// nothing scrolls.
    /// </summary>
    private void ScrollToColour(NamedColour colour)
    {
      if (colour == null)
        return;

      for (var i = 0; i < _colours.Count; ++i)
      {
        if (ReferenceEquals(colour, _colours[i]))
        {
          _grid.ScrollToRow(i);
          return;
        }
      }
    }

    /// <summary>
    /// Matching ignores case. Both the filter and each name are uppercased, and the filter is
    /// wrapped in "*" before ToRegexPattern, so typing "blue" becomes "*BLUE*". An empty or
    /// whitespace filter copies the whole palette in its stored order.
    /// </summary>
    private void FilterColours()
    {
      _colours.Clear();

      var filter = _filter.Text.Trim();

      if (string.IsNullOrWhiteSpace(filter))
      {
        foreach (var colour in _palette.Colours)
        {
          _colours.Add(colour);
        }
      }
      else
      {
        filter = filter.ToUpperInvariant();

        if (!filter.StartsWith("*"))
        {
          filter = "*" + filter;
        }

        if (!filter.EndsWith("*"))
        {
          filter = filter + "*";
        }

        var pattern = filter.ToRegexPattern();

        foreach (var colour in _palette.Colours)
        {
          if (Regex.IsMatch(colour.Name.ToUpperInvariant(), pattern))
          {
            _colours.Add(colour);
          }
        }
      }
    }

    /// <summary>
    /// Lists of zero or one colour are left as they are. Several comparers fall back to the name,
    /// so colours that tie on the main key still get a definite order.
    /// </summary>
    private void SortColours()
    {
      if (_colours.Count < 2)
        return;

      Comparison<NamedColour> comparison;

      switch (GridSort)
      {
        case Sort.NameAscending:
          comparison = CompareName;
          break;
        case Sort.NameDescending:
          comparison = CompareNameReverse;
          break;
        case Sort.HueAscending:
          comparison = CompareHue;
          break;
        case Sort.HueDescending:
          comparison = CompareHueReverse;
          break;
        case Sort.LumAscending:
          comparison = CompareLum;
          break;
        case Sort.LumDescending:
          comparison = CompareLumReverse;
          break;
        case Sort.SourceAscending:
          comparison = CompareSource;
          break;
        case Sort.SourceDescending:
          comparison = CompareSourceReverse;
          break;
        case Sort.TimeAscending:
          comparison = CompareTime;
          break;
        case Sort.TimeDescending:
          comparison = CompareTimeReverse;
          break;
        case Sort.PrimaryAscending:
          comparison = ComparePrimary;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      _colours.Sort(comparison);
    }

    private static int CompareName(NamedColour a, NamedColour b)
    {
      return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
    }

    private static int CompareNameReverse(NamedColour a, NamedColour b)
    {
      return -CompareName(a, b);
    }

    /// <summary>
    /// Equal timestamps fall back to ascending name.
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
      var cmp = string.Compare(a.Source, b.Source, StringComparison.OrdinalIgnoreCase);

      if (cmp == 0)
      {
        cmp = string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
      }

      return cmp;
    }

    /// <summary>
    /// Sources are reversed, but colours with equal sources stay in ascending name order.
    /// CompareTimeReverse instead reverses its name tie-break as well.
    /// </summary>
    private static int CompareSourceReverse(NamedColour a, NamedColour b)
    {
      var cmp = string.Compare(b.Source, a.Source, StringComparison.OrdinalIgnoreCase);

      if (cmp == 0)
      {
        cmp = string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
      }

      return cmp;
    }

    /// <summary>
    /// Near-greys, with saturation below 0.01, always sort before coloured entries and are ordered
    /// among themselves by luminance. Hues are truncated to whole numbers, so hues of 120.2 and
    /// 120.9 both become 120 and are ordered by luminance.
    /// </summary>
    private static int CompareHue(NamedColour a, NamedColour b)
    {
      var a_grey = a.Colour.GetSaturation() < 0.01;
      var b_grey = b.Colour.GetSaturation() < 0.01;

      if (a_grey)
      {
        if (b_grey)
        {
          var la = a.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
          var lb = b.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
          return la.CompareTo(lb);
        }

        // a < b
        return -1;
      }
      else if (b_grey)
      {
        // a > b
        return 1;
      }

      var hue_a = (int) a.Colour.GetHue();
      var hue_b = (int) b.Colour.GetHue();

      if (hue_a == hue_b)
      {
        return CompareLum(a, b);
      }

      return hue_a.CompareTo(hue_b);
    }

    /// <summary>
    /// Negating the whole result also moves the greys to the end.
    /// </summary>
    private static int CompareHueReverse(NamedColour a, NamedColour b)
    {
      return -CompareHue(a, b);
    }

    private static int CompareLum(NamedColour a, NamedColour b)
    {
      return a.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted).CompareTo(
        b.Colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted));
    }

    private static int CompareLumReverse(NamedColour a, NamedColour b)
    {
      return -CompareLum(a, b);
    }

    /// <summary>
    /// Orders by the numeric order of the Importance enum, then by name within each importance
    /// level.
    /// </summary>
    private static int ComparePrimary(NamedColour a, NamedColour b)
    {
      if (a.Importance == b.Importance)
        return CompareName(a, b);
      return a.Importance.CompareTo(b.Importance);
    }

    #endregion
  }
}
