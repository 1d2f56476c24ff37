/*
 * Shows a modeless window for editing preview styles, where each geometry kind gets one control
 * for its standard look and one for its selected look, grouped into collapsible Points, Curves,
 * Planes, Edges and Faces frames. A control edit reaches a handler that replaces one slot of the
 * current Semblances through With* calls and assigns the result to Modified. The Modified setter
 * reruns a fallback pass over all controls, then raises SemblancesChanged. Menu commands load
 * built-in styles from Defaults or *.ghstyle files: they push each slot into its matching control
 * first, then assign Modified. The frame builders called by the constructor create the controls,
 * so they must run before any fallback pass, because that pass reads every control field.
 */
#nullable enable

namespace Grasshopper.Preview.UI
{
  using Eto.Forms;
  using Grasshopper.Extensions;
  using Grasshopper.UI.Icon;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  /// <summary>
  /// Editor window whose state is an untouched Original style plus a working Modified style, with
  /// the controls kept in step with Modified.
  /// </summary>
  internal sealed class SemblanceForm : Form
  {
    /// <summary>
    /// Every kind has a Standard/Selected pair of controls. These fields are assigned only inside
    /// the Create*Frame builders called from the constructor, so they are non-null once
    /// construction returns.
    /// </summary>
    private PointSemblanceControl _pointsStandard;
    private PointSemblanceControl _pointsSelected;

    private PlaneSemblanceControl _planesStandard;
    private PlaneSemblanceControl _planesSelected;

    private CurveSemblanceControl _curvesStandard;
    private CurveSemblanceControl _curvesSelected;

    private CurveSemblanceControl _nakedEdgesStandard;
    private CurveSemblanceControl _nakedEdgesSelected;

    private CurveSemblanceControl _innerEdgesStandard;
    private CurveSemblanceControl _innerEdgesSelected;

    private CurveSemblanceControl _nakedTrimsStandard;
    private CurveSemblanceControl _nakedTrimsSelected;

    private CurveSemblanceControl _innerTrimsStandard;
    private CurveSemblanceControl _innerTrimsSelected;

    private CurveSemblanceControl _nonManifoldStandard;
    private CurveSemblanceControl _nonManifoldSelected;

    private FaceSemblanceControl _planarNaturalStandard;
    private FaceSemblanceControl _planarNaturalSelected;

    private FaceSemblanceControl _curvedNaturalStandard;
    private FaceSemblanceControl _curvedNaturalSelected;

    private FaceSemblanceControl _planarTrimmedStandard;
    private FaceSemblanceControl _planarTrimmedSelected;

    private FaceSemblanceControl _curvedTrimmedStandard;
    private FaceSemblanceControl _curvedTrimmedSelected;

    /// <summary>
    /// Null means nothing has been assigned, and the getter then falls back to Original. The
    /// constructor stores the incoming style here directly, so the setter's fallback pass and event
    /// are skipped during construction.
    /// </summary>
    private Semblances? _modified;

    /// <summary>
    /// Raised with the new Semblances after every accepted change to Modified, whether it comes
    /// from a control edit or from loading a style.
    /// </summary>
    public event EventHandler<Semblances> SemblancesChanged;

    /// <summary>
    /// The style passed to the constructor, kept as given so callers can compare it with or revert
    /// to it.
    /// </summary>
    public Semblances Original
    {
      get;
    }

    /// <summary>
    /// The current working style that all handlers read and replace. Reading it never yields null,
    /// because the getter falls back to Original.
    /// </summary>
    public Semblances Modified
    {
      get => this._modified ?? this.Original;
      private set
      {
        // The check is by reference, so assigning the instance already held is a no-op: no
        // fallback pass runs and no event fires. Loading the same Semblances object twice
        // therefore changes nothing the second time.
        if (Object.ReferenceEquals(this._modified, value))
          return;

        this._modified = value;

        // The controls are brought in line before subscribers are told, so any listener that reads
        // the controls sees fallbacks already applied.
        this.UpdateAllControlsToFallbackValues();

        // The null-conditional invoke makes the event safe to raise with no subscribers.
        this.SemblancesChanged?.Invoke(this, value);
      }
    }

    /// <summary>
    /// Builds the form, sets title, width and optional owner, and shows it without blocking. The
    /// form is returned so the caller can subscribe to SemblancesChanged; a listener attached right
    /// after Show misses nothing, since the event fires only on later changes.
    /// </summary>
    public static SemblanceForm Show(Semblances semblances, Window? parent = null)
    {
      var form = new SemblanceForm(semblances)
      {
        Title = "Grasshopper 2.0 Preview Styling",
        Width = 600,
        Owner = parent
      };

      form.Show();

      return form;
    }

    /// <summary>
    /// A null style throws ArgumentNullException before any control is built. The menu is created
    /// first; its lambdas capture this and run only when the user picks an item, by which time the
    /// control fields exist.
    /// </summary>
    public SemblanceForm(Semblances semblances)
    {
      this.Menu = CreateMenu();

      this.Original = semblances ?? throw new ArgumentNullException(nameof(semblances));
      this._modified = semblances;

      this.ShowInTaskbar = false;
      this.Maximizable = false;
      this.Minimizable = false;

      // Frames stack top-down in this order: Points, Curves, Planes, Edges, Faces. Each builder
      // also assigns its control fields, so all five calls must finish before the fallback pass
      // below.
      var stack = new StackLayout()
      {
        Spacing = 10,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Top,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(CreatePointsFrame(semblances), expand: false),
          new StackLayoutItem(CreateCurvesFrame(semblances), expand: false),
          new StackLayoutItem(CreatePlanesFrame(semblances), expand: false),

          new StackLayoutItem(CreateEdgesFrame(semblances), expand: false),

          new StackLayoutItem(CreateFacesFrame(semblances), expand: false),
        }
      };

      // The first fallback pass runs here, because the constructor set _modified directly and so
      // never went through the Modified setter.
      this.UpdateAllControlsToFallbackValues();

      this.Content = stack;
    }

    /// <summary>
    /// Frame variant that draws a named icon between the two controls. The icon is looked up once,
    /// and each paint reuses it.
    /// </summary>
    private static CollapsingFrame Frame(string text, string iconKey, Control left, Control right)
    {
      var icon = AbstractIcon.FromName(iconKey);

      var iconLabel = new Drawable()
      {
        Width = 24,
        Height = 24,
      };

      iconLabel.Paint += (_, e) =>
      {
        // When the lookup returned null, the 24×24 placeholder still takes its space in the row
        // but paints nothing.
        if (icon is null)
          return;

        var graphics = Eto.Drawing.Context.CreateFromGraphics(e.Graphics);
        var rectangle = new Eto.Drawing.RectangleF(0, 0, iconLabel.Width, iconLabel.Height);

        // The inner square of the 24×24 area is used with its top pinned at Y = 1, which places
        // the icon one pixel below the top edge.
        var square = rectangle.ToInnerSquare();
        square.Y = 1;

        var iconContext = new IconContext(graphics, square, iconLabel.BackgroundColor);
        icon.Draw(iconContext);
      };

      return Frame(text, left, iconLabel, right);
    }

    /// <summary>
    /// Wraps a three-part row in a collapsing frame. The false argument is passed through to
    /// CollapsingFrame unchanged, and every frame in this form passes the same value.
    /// </summary>
    private static CollapsingFrame Frame(string text, Control left, Control middle, Control right)
    {
      var stack = Stack(left, middle, right);

      return new CollapsingFrame(text, false, stack)
      {
        Styling = FrameStyling.Default,
      };
    }

    /// <summary>
    /// Only the outer controls expand, so the Standard and Selected controls share the spare width
    /// while the middle label keeps its natural size.
    /// </summary>
    private static StackLayout Stack(Control left, Control middle, Control right)
    {
      return new StackLayout()
      {
        Padding = 0,
        Spacing = 10,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(left, expand: true),
          new StackLayoutItem(middle, expand: false),
          new StackLayoutItem(right, expand: true)
        }
      };
    }

    /// <summary>
    /// Standard goes on the left and Selected on the right. The middle label is built from both
    /// controls so it can reflect the pair, and the same layout repeats in every builder.
    /// </summary>
    private CollapsingFrame CreatePointsFrame(Semblances semblances)
    {
      _pointsStandard = new PointSemblanceControl(semblances.Standard.Points, selected: false);
      _pointsSelected = new PointSemblanceControl(semblances.Selected.Points, selected: true);

      _pointsStandard.SemblanceChanged += this.PointsStandardHandler;
      _pointsSelected.SemblanceChanged += this.PointsSelectedHandler;

      var points = SemblanceLabel.CreatePoints(_pointsStandard, _pointsSelected);

      return Frame("Points", _pointsStandard, points, _pointsSelected);
    }

    /// <summary>
    /// Curves use the general curve kind. The edge controls below reuse CurveSemblanceControl with
    /// their own CurveKind values.
    /// </summary>
    private CollapsingFrame CreateCurvesFrame(Semblances semblances)
    {
      _curvesStandard = new CurveSemblanceControl(semblances.Standard.Curves, CurveKind.Curve, selected: false);
      _curvesSelected = new CurveSemblanceControl(semblances.Selected.Curves, CurveKind.Curve, selected: true);

      _curvesStandard.SemblanceChanged += this.CurvesStandardHandler;
      _curvesSelected.SemblanceChanged += this.CurvesSelectedHandler;

      var curves = SemblanceLabel.CreateCurves(_curvesStandard, _curvesSelected);

      return Frame("Curves", _curvesStandard, curves, _curvesSelected);
    }

    /// <summary>
    /// Planes get their own control type but follow the same Standard/Selected pairing and handler
    /// wiring as points.
    /// </summary>
    private CollapsingFrame CreatePlanesFrame(Semblances semblances)
    {
      _planesStandard = new PlaneSemblanceControl(semblances.Standard.Planes, selected: false);
      _planesSelected = new PlaneSemblanceControl(semblances.Selected.Planes, selected: true);

      _planesStandard.SemblanceChanged += this.PlanesStandardHandler;
      _planesSelected.SemblanceChanged += this.PlanesSelectedHandler;

      var planes = SemblanceLabel.CreatePlanes(_planesStandard, _planesSelected);

      return Frame("Planes", _planesStandard, planes, _planesSelected);
    }

    /// <summary>
    /// Builds five rows, in order naked edges, inner edges, naked trims, inner trims and
    /// non-manifold. Each row is a Standard/label/Selected stack, and all five go into a single
    /// Edges frame instead of one frame per kind.
    /// </summary>
    private CollapsingFrame CreateEdgesFrame(Semblances semblances)
    {
      _nakedEdgesStandard = new CurveSemblanceControl(semblances.Standard.NakedEdges, CurveKind.NakedEdge, selected: false);
      _nakedEdgesSelected = new CurveSemblanceControl(semblances.Selected.NakedEdges, CurveKind.NakedEdge, selected: true);

      _nakedEdgesStandard.SemblanceChanged += this.NakedEdgesStandardHandler;
      _nakedEdgesSelected.SemblanceChanged += this.NakedEdgesSelectedHandler;

      var nakedEdges = Stack(_nakedEdgesStandard, SemblanceLabel.CreateNakedEdges(_nakedEdgesStandard, _nakedEdgesSelected), _nakedEdgesSelected);

      _innerEdgesStandard = new CurveSemblanceControl(semblances.Standard.InnerEdges, CurveKind.InnerEdge, selected: false);
      _innerEdgesSelected = new CurveSemblanceControl(semblances.Selected.InnerEdges, CurveKind.InnerEdge, selected: true);

      _innerEdgesStandard.SemblanceChanged += this.InnerEdgesStandardHandler;
      _innerEdgesSelected.SemblanceChanged += this.InnerEdgesSelectedHandler;

      var innerEdges = Stack(_innerEdgesStandard, SemblanceLabel.CreateInnerEdges(_innerEdgesStandard, _innerEdgesSelected), _innerEdgesSelected);

      _nakedTrimsStandard = new CurveSemblanceControl(semblances.Standard.NakedTrims, CurveKind.NakedTrim, selected: false);
      _nakedTrimsSelected = new CurveSemblanceControl(semblances.Selected.NakedTrims, CurveKind.NakedTrim, selected: true);

      _nakedTrimsStandard.SemblanceChanged += this.NakedTrimsStandardHandler;
      _nakedTrimsSelected.SemblanceChanged += this.NakedTrimsSelectedHandler;

      var nakedTrims = Stack(_nakedTrimsStandard, SemblanceLabel.CreateNakedTrims(_nakedTrimsStandard, _nakedTrimsSelected), _nakedTrimsSelected);

      _innerTrimsStandard = new CurveSemblanceControl(semblances.Standard.InnerTrims, CurveKind.InnerTrim, selected: false);
      _innerTrimsSelected = new CurveSemblanceControl(semblances.Selected.InnerTrims, CurveKind.InnerTrim, selected: true);

      _innerTrimsStandard.SemblanceChanged += this.InnerTrimsStandardHandler;
      _innerTrimsSelected.SemblanceChanged += this.InnerTrimsSelectedHandler;

      var innerTrims = Stack(_innerTrimsStandard, SemblanceLabel.CreateInnerTrims(_innerTrimsStandard, _innerTrimsSelected), _innerTrimsSelected);

      _nonManifoldStandard = new CurveSemblanceControl(semblances.Standard.NonManifold, CurveKind.NonManifold, selected: false);
      _nonManifoldSelected = new CurveSemblanceControl(semblances.Selected.NonManifold, CurveKind.NonManifold, selected: true);

      _nonManifoldStandard.SemblanceChanged += this.NonManifoldStandardHandler;
      _nonManifoldSelected.SemblanceChanged += this.NonManifoldSelectedHandler;

      var nonManifold = Stack(_nonManifoldStandard, SemblanceLabel.CreateNonManifold(_nonManifoldStandard, _nonManifoldSelected), _nonManifoldSelected);

      // The naked and inner edge and trim bars have their style replaced with WithoutCategories().
      // The non-manifold bars are not restyled here and keep the style their controls were created
      // with.
      _nakedEdgesStandard.Bar.Style = _nakedEdgesStandard.Bar.Style.WithoutCategories();
      _nakedEdgesSelected.Bar.Style = _nakedEdgesSelected.Bar.Style.WithoutCategories();

      _innerEdgesStandard.Bar.Style = _innerEdgesStandard.Bar.Style.WithoutCategories();
      _innerEdgesSelected.Bar.Style = _innerEdgesSelected.Bar.Style.WithoutCategories();

      _nakedTrimsStandard.Bar.Style = _nakedTrimsStandard.Bar.Style.WithoutCategories();
      _nakedTrimsSelected.Bar.Style = _nakedTrimsSelected.Bar.Style.WithoutCategories();

      _innerTrimsStandard.Bar.Style = _innerTrimsStandard.Bar.Style.WithoutCategories();
      _innerTrimsSelected.Bar.Style = _innerTrimsSelected.Bar.Style.WithoutCategories();

      return new CollapsingFrame("Edges", false, nakedEdges, innerEdges, nakedTrims, innerTrims, nonManifold)
      {
        Styling = FrameStyling.Default,
      };
    }

    private CollapsingFrame CreateIsocurvesFrame(Semblances semblances)
    {
      var isocurvesStandard = new CurveSemblanceControl(semblances.Standard.Isocurves, CurveKind.Isocurve, selected: false);
      var isocurvesSelected = new CurveSemblanceControl(semblances.Selected.Isocurves, CurveKind.Isocurve, selected: true);

      isocurvesStandard.SemblanceChanged += this.CurvesStandardHandler;
      isocurvesSelected.SemblanceChanged += this.CurvesSelectedHandler;

      return Frame("Isocurves", "IsocurveSemblance", isocurvesStandard, isocurvesSelected);
    }

    /// <summary>
    /// Same pattern as the edges frame, with four face rows: planar natural, curved natural, planar
    /// trimmed and curved trimmed, all under one Faces frame.
    /// </summary>
    private CollapsingFrame CreateFacesFrame(Semblances semblances)
    {
      _planarNaturalStandard = new FaceSemblanceControl(semblances.Standard.PlanarNatural, FaceKind.PlanarNatural, selected: false);
      _planarNaturalSelected = new FaceSemblanceControl(semblances.Selected.PlanarNatural, FaceKind.PlanarNatural, selected: true);

      _planarNaturalStandard.SemblanceChanged += this.PlanarNaturalStandardHandler;
      _planarNaturalSelected.SemblanceChanged += this.PlanarNaturalSelectedHandler;

      var planarNatural = Stack(_planarNaturalStandard, SemblanceLabel.CreatePlanarNatural(_planarNaturalStandard, _planarNaturalSelected), _planarNaturalSelected);

      _curvedNaturalStandard = new FaceSemblanceControl(semblances.Standard.CurvedNatural, FaceKind.CurvedNatural, selected: false);
      _curvedNaturalSelected = new FaceSemblanceControl(semblances.Selected.CurvedNatural, FaceKind.CurvedNatural, selected: true);

      _curvedNaturalStandard.SemblanceChanged += this.CurvedNaturalStandardHandler;
      _curvedNaturalSelected.SemblanceChanged += this.CurvedNaturalSelectedHandler;

      var curvedNatural = Stack(_curvedNaturalStandard, SemblanceLabel.CreateCurvedNatural(_curvedNaturalStandard, _curvedNaturalSelected), _curvedNaturalSelected);

      _planarTrimmedStandard = new FaceSemblanceControl(semblances.Standard.PlanarTrimmed, FaceKind.PlanarTrimmed, selected: false);
      _planarTrimmedSelected = new FaceSemblanceControl(semblances.Selected.PlanarTrimmed, FaceKind.PlanarTrimmed, selected: true);

      _planarTrimmedStandard.SemblanceChanged += this.PlanarTrimmedStandardHandler;
      _planarTrimmedSelected.SemblanceChanged += this.PlanarTrimmedSelectedHandler;

      var planarTrimmed = Stack(_planarTrimmedStandard, SemblanceLabel.CreatePlanarTrimmed(_planarTrimmedStandard, _planarTrimmedSelected), _planarTrimmedSelected);

      _curvedTrimmedStandard = new FaceSemblanceControl(semblances.Standard.CurvedTrimmed, FaceKind.CurvedTrimmed, selected: false);
      _curvedTrimmedSelected = new FaceSemblanceControl(semblances.Selected.CurvedTrimmed, FaceKind.CurvedTrimmed, selected: true);

      _curvedTrimmedStandard.SemblanceChanged += this.CurvedTrimmedStandardHandler;
      _curvedTrimmedSelected.SemblanceChanged += this.CurvedTrimmedSelectedHandler;

      var curvedTrimmed = Stack(_curvedTrimmedStandard, SemblanceLabel.CreateCurvedTrimmed(_curvedTrimmedStandard, _curvedTrimmedSelected), _curvedTrimmedSelected);

      // All eight face bars are restyled with WithoutCategories(), after every row has been built.
      _planarNaturalStandard.Bar.Style = _planarNaturalStandard.Bar.Style.WithoutCategories();
      _planarNaturalSelected.Bar.Style = _planarNaturalSelected.Bar.Style.WithoutCategories();

      _curvedNaturalStandard.Bar.Style = _curvedNaturalStandard.Bar.Style.WithoutCategories();
      _curvedNaturalSelected.Bar.Style = _curvedNaturalSelected.Bar.Style.WithoutCategories();

      _planarTrimmedStandard.Bar.Style = _planarTrimmedStandard.Bar.Style.WithoutCategories();
      _planarTrimmedSelected.Bar.Style = _planarTrimmedSelected.Bar.Style.WithoutCategories();

      _curvedTrimmedStandard.Bar.Style = _curvedTrimmedStandard.Bar.Style.WithoutCategories();
      _curvedTrimmedSelected.Bar.Style = _curvedTrimmedSelected.Bar.Style.WithoutCategories();

      return new CollapsingFrame("Faces", false, planarNatural, curvedNatural, planarTrimmed, curvedTrimmed)
      {
        Styling = FrameStyling.Default,
      };
    }

    /// <summary>
    /// The menu bar has two submenus. Defaults is fixed at creation and groups its styles with
    /// separators. Custom starts empty and is rebuilt each time it opens.
    /// </summary>
    private MenuBar CreateMenu()
    {
      var defaults = new SubMenuItem()
      {
        Text = "Defaults",
        ToolTip = "Show the default Grasshopper 2.0 preview styles.",
      };

      // Each item passes a Semblances from Defaults straight to LoadStyle, so no file is read for
      // these.
      defaults.Items.Add(Cmd.Create("Standard", "Standard preview style for Grasshopper 2.0", (_, __) => this.LoadStyle(Defaults.GrasshopperDefault)));
      defaults.Items.Add(Cmd.Create("Dark", "Standard preview style suitable for dark viewport backgrounds.", (_, __) => this.LoadStyle(Defaults.GrasshopperDark)));
      defaults.Items.Add(Cmd.Create("Demo", "Modified standard style without any selection overrides.", (_, __) => this.LoadStyle(Defaults.GrasshopperDemo)));
      defaults.Items.Add(Cmd.Create("GH 1.0", "Grasshopper 1.0 style.", (_, __) => this.LoadStyle(Defaults.GrasshopperOne)));
      defaults.Items.AddSeparator();

      defaults.Items.Add(Cmd.Create("Monet", "A very faint, foggy style with minimal colours and thicknesses.", (_, __) => this.LoadStyle(Defaults.GrasshopperMonet)));
      defaults.Items.Add(Cmd.Create("Bolyai", "Modified standard style with a particular focus on planar vs. curved faces.", (_, __) => this.LoadStyle(Defaults.GrasshopperBolyai)));
      defaults.Items.Add(Cmd.Create("Matisse", "Modified standard style with a particular focus on natural vs. trimmed faces.", (_, __) => this.LoadStyle(Defaults.GrasshopperMatisse)));
      defaults.Items.Add(Cmd.Create("Shannon", "An information dense style with many different colours and properties.", (_, __) => this.LoadStyle(Defaults.GrasshopperShannon)));
      defaults.Items.AddSeparator();

      defaults.Items.Add(Cmd.Create("Calm", "A style with a predominantly green palette", (_, __) => this.LoadStyle(Defaults.GrasshopperCalm)));
      defaults.Items.Add(Cmd.Create("Cool", "A style with a predominantly blue palette.", (_, __) => this.LoadStyle(Defaults.GrasshopperCool)));
      defaults.Items.Add(Cmd.Create("Cold", "A style with a predominantly cyan palette.", (_, __) => this.LoadStyle(Defaults.GrasshopperCold)));
      defaults.Items.Add(Cmd.Create("Cozy", "A style with a predominantly warm palette.", (_, __) => this.LoadStyle(Defaults.GrasshopperCozy)));

      var custom = new SubMenuItem()
      {
        Text = "Custom",
        ToolTip = "Load previously saved, custom styles."
      };

      // Filling Custom on Opening, not once here, lets the list pick up *.ghstyle files added to
      // the styles folder while the window is open.
      custom.Opening += this.CustomOpeningHandler;

      var result = new MenuBar()
      {
        IncludeSystemItems = MenuBarSystemItems.None,
        Items =
        {
          defaults,
          custom,
        }
      };

      return result;
    }

    /// <summary>
    /// Rebuilds the Custom submenu each time it opens. Items are cleared first so entries do not
    /// pile up over repeated openings.
    /// </summary>
    private void CustomOpeningHandler(object? sender, EventArgs e)
    {
      // Any sender that is not a SubMenuItem is ignored and the menu is left as it was.
      if (sender is SubMenuItem custom)
      {
        // Delete the existing menu
        custom.Items.Clear();

        // Add the option to import and export a custom style
        custom.Items.Add(Cmd.Create("Import…", "Load a custom style from a file.", (_, __) => this.ImportCustomStyle()));
        custom.Items.Add(Cmd.Create("Export…", "Save the current style to a file.", (_, __) => this.ExportCustomStyle()));
        custom.Items.Add(Cmd.Create("Store…", "Store the currently loaded style.", (_, __) => this.StoreCustomStyle()));
        custom.Items.AddSeparator();

        // Try to access the style folder
        var files = Directory.GetFiles(Folders.StylesFolder, "*.ghstyle");

        // Regenerate an entry for every custom style in the style folder
        if (files.IsNullOrEmpty())
          custom.Items.AddLabel("No styles yet…");
        else foreach (string file in files)
        {
          // The entry shows the file name without its extension, so "Night.ghstyle" appears as
          // "Night".
          string name = System.IO.Path.GetFileNameWithoutExtension(file);
          // The foreach variable is a fresh binding on every iteration, so each lambda loads its
          // own file and not the last one in the list.
          custom.Items.Add(Cmd.Create(name, $"Load the '{name}' user style.", (_, __) => this.LoadStyle(file)));
        }
      }
    }

    /// <summary>
    /// Lets the user pick one .ghstyle file and loads it. Cancelling the dialog leaves the current
    /// style untouched.
    /// </summary>
    private void ImportCustomStyle()
    {
      var dialog = new OpenFileDialog()
      {
        Title = "Select a Grasshopper preview styling theme to load",
        MultiSelect = false,
      };

      dialog.Filters.Add(new FileFilter("Grasshopper Styling", ".ghstyle"));
      if (dialog.ShowDialog(this) != DialogResult.Ok)
        return;

      // Loading goes through the file overload, so an unreadable file, which returns null, changes
      // nothing.
      this.LoadStyle(dialog.FileName);
    }

    /// <summary>
    /// Saves the working style to a user-chosen file. Cancelling the dialog writes nothing.
    /// </summary>
    private void ExportCustomStyle()
    {
      var dialog = new SaveFileDialog()
      {
        Title = "Export the current preview styling theme",
      };

      dialog.Filters.Add(new FileFilter("Grasshopper Styling", ".ghstyle"));
      if (dialog.ShowDialog(this) != DialogResult.Ok)
        return;

      // Modified is written, which equals Original if nothing has been assigned yet, so an export
      // right after opening saves the starting style.
      GrasshopperIO.IO.WriteStorableToFile(this.Modified, dialog.FileName);
    }

    private void StoreCustomStyle()
    {
    }

    /// <summary>
    /// Applies a whole style: every control receives its slot from either the Standard or the
    /// Selected half, and only then is Modified assigned.
    /// </summary>
    private void LoadStyle(Semblances style)
    {
      // The controls are loaded before Modified is assigned so that the fallback pass the setter
      // runs works from the new values, not the old ones.
      _pointsStandard.LoadNew(style.Standard.Points);
      _pointsSelected.LoadNew(style.Selected.Points);

      _curvesStandard.LoadNew(style.Standard.Curves);
      _curvesSelected.LoadNew(style.Selected.Curves);

      _nakedEdgesStandard.LoadNew(style.Standard.NakedEdges);
      _nakedEdgesSelected.LoadNew(style.Selected.NakedEdges);

      _innerEdgesStandard.LoadNew(style.Standard.InnerEdges);
      _innerEdgesSelected.LoadNew(style.Selected.InnerEdges);

      _nakedTrimsStandard.LoadNew(style.Standard.NakedTrims);
      _nakedTrimsSelected.LoadNew(style.Selected.NakedTrims);

      _innerTrimsStandard.LoadNew(style.Standard.InnerTrims);
      _innerTrimsSelected.LoadNew(style.Selected.InnerTrims);

      _nonManifoldStandard.LoadNew(style.Standard.NonManifold);
      _nonManifoldSelected.LoadNew(style.Selected.NonManifold);

      _planesStandard.LoadNew(style.Standard.Planes);
      _planesSelected.LoadNew(style.Selected.Planes);

      _planarNaturalStandard.LoadNew(style.Standard.PlanarNatural);
      _planarNaturalSelected.LoadNew(style.Selected.PlanarNatural);

      _curvedNaturalStandard.LoadNew(style.Standard.CurvedNatural);
      _curvedNaturalSelected.LoadNew(style.Selected.CurvedNatural);

      _planarTrimmedStandard.LoadNew(style.Standard.PlanarTrimmed);
      _planarTrimmedSelected.LoadNew(style.Selected.PlanarTrimmed);

      _curvedTrimmedStandard.LoadNew(style.Standard.CurvedTrimmed);
      _curvedTrimmedSelected.LoadNew(style.Selected.CurvedTrimmed);

      // Assigning Modified here runs the fallback pass and raises SemblancesChanged once for the
      // whole style. If style is the same instance already held, the setter returns early and
      // neither happens.
      this.Modified = style;
    }

    /// <summary>
    /// Reads a Semblances from a file. A null result is ignored, so the controls and Modified stay
    /// as they were.
    /// </summary>
    private void LoadStyle(string file)
    {
      var result = GrasshopperIO.IO.ReadStorableFromFile<Semblances>(file);
      if (result is not null)
        this.LoadStyle(result);
    }

    /// <summary>
    /// Resolves inherited settings across all 24 controls in a fixed order. Each block reads
    /// controls already settled by earlier blocks, so reordering the blocks could make a control
    /// inherit from a parent that this pass has not yet updated.
    /// </summary>
    private void UpdateAllControlsToFallbackValues()
    {
      {
        // Points Standard is the root: it is first raised to Defaults.StandardPoints, and the
        // Selected points then inherit from it.
        _pointsStandard.EnsureMinimum(Defaults.StandardPoints);
        _pointsSelected.InheritSettingsSoft(_pointsStandard);
      }
      {
        _curvesStandard.EnsureMinimum(Defaults.StandardCurves);
        // Curves Standard is first given its own minimum, then inherits softly from points
        // Standard. Curves Selected inherits softly from its Standard partner and hard from points
        // Selected.
        _curvesStandard.InheritSettingsSoft(_pointsStandard);
        _curvesSelected.InheritSettingsSoft(_curvesStandard);
        _curvesSelected.InheritSettingsHard(_pointsSelected);
      }
      {
        // Every Selected control below follows one pattern: a soft inherit from its own Standard
        // partner, then hard inherits from Selected controls settled earlier, always starting with
        // points Selected.
        _planesStandard.InheritSettingsSoft(_curvesStandard);
        _planesSelected.InheritSettingsSoft(_planesStandard);
        _planesSelected.InheritSettingsHard(_pointsSelected);
        _planesSelected.InheritSettingsHard(_curvesSelected);
      }
      {
        _nakedEdgesStandard.InheritSettingsSoft(_curvesStandard);
        _nakedEdgesSelected.InheritSettingsSoft(_nakedEdgesStandard);
        _nakedEdgesSelected.InheritSettingsHard(_pointsSelected);
        _nakedEdgesSelected.InheritSettingsHard(_curvesSelected);
      }
      {
        // Standard controls form a soft chain. For inner trims the chain runs inner trims ← naked
        // trims ← naked edges ← curves ← points, so a change to points Standard can reach inner
        // trims Standard in a single pass.
        _innerEdgesStandard.InheritSettingsSoft(_nakedEdgesStandard);
        _innerEdgesSelected.InheritSettingsSoft(_innerEdgesStandard);
        _innerEdgesSelected.InheritSettingsHard(_pointsSelected);
        _innerEdgesSelected.InheritSettingsHard(_nakedEdgesSelected, _curvesSelected);
      }
      {
        _nakedTrimsStandard.InheritSettingsSoft(_nakedEdgesStandard);
        _nakedTrimsSelected.InheritSettingsSoft(_nakedTrimsStandard);
        _nakedTrimsSelected.InheritSettingsHard(_pointsSelected);
        _nakedTrimsSelected.InheritSettingsHard(_nakedEdgesSelected, _curvesSelected);
      }
      {
        _innerTrimsStandard.InheritSettingsSoft(_nakedTrimsStandard);
        _innerTrimsSelected.InheritSettingsSoft(_innerTrimsStandard);
        _innerTrimsSelected.InheritSettingsHard(_pointsSelected);
        // Several Selected sources are passed together, listed from the nearest relative in the
        // chain out to curves Selected.
        _innerTrimsSelected.InheritSettingsHard(_nakedTrimsSelected, _nakedEdgesSelected, _curvesSelected);
      }
      {
        _nonManifoldStandard.InheritSettingsSoft(_nakedEdgesStandard);
        _nonManifoldSelected.InheritSettingsSoft(_nonManifoldStandard);
        _nonManifoldSelected.InheritSettingsHard(_pointsSelected);
        _nonManifoldSelected.InheritSettingsHard(_nakedEdgesSelected, _curvesSelected);
      }

      {
        // The face chain starts from points Standard, not from curves Standard, so curve and edge
        // settings never feed the faces.
        _planarNaturalStandard.InheritSettingsSoft(_pointsStandard);
        _planarNaturalSelected.InheritSettingsSoft(_planarNaturalStandard);
        _planarNaturalSelected.InheritSettingsHard(_pointsSelected);
      }
      {
        _curvedNaturalStandard.InheritSettingsSoft(_planarNaturalStandard);
        _curvedNaturalSelected.InheritSettingsSoft(_curvedNaturalStandard);
        _curvedNaturalSelected.InheritSettingsHard(_pointsSelected);
        _curvedNaturalSelected.InheritSettingsHard(_planarNaturalSelected);
      }
      {
        _planarTrimmedStandard.InheritSettingsSoft(_planarNaturalStandard);
        _planarTrimmedSelected.InheritSettingsSoft(_planarTrimmedStandard);
        _planarTrimmedSelected.InheritSettingsHard(_pointsSelected);
        _planarTrimmedSelected.InheritSettingsHard(_planarNaturalSelected);
      }
      {
        _curvedTrimmedStandard.InheritSettingsSoft(_planarTrimmedStandard);
        _curvedTrimmedSelected.InheritSettingsSoft(_curvedTrimmedStandard);
        _curvedTrimmedSelected.InheritSettingsHard(_pointsSelected);
        _curvedTrimmedSelected.InheritSettingsHard(_planarTrimmedSelected, _planarNaturalSelected);
      }
    }

    /// <summary>
    /// Each handler replaces one slot in the Standard or Selected half of the current Modified and
    /// assigns the result. The setter then runs the fallback pass and raises the event, provided
    /// the With* calls returned a different instance.
    /// </summary>
    private void PointsStandardHandler(object? sender, PointSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithPoints(e));
    private void PointsSelectedHandler(object? sender, PointSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithPoints(e));

    private void PlanesStandardHandler(object? sender, PlaneSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithPlanes(e));
    private void PlanesSelectedHandler(object? sender, PlaneSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithPlanes(e));

    private void CurvesStandardHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithCurves(e));
    private void CurvesSelectedHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithCurves(e));

    private void NakedEdgesStandardHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithNakedEdges(e));
    private void NakedEdgesSelectedHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithNakedEdges(e));

    private void InnerEdgesStandardHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithInnerEdges(e));
    private void InnerEdgesSelectedHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithInnerEdges(e));

    private void NakedTrimsStandardHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithNakedTrims(e));
    private void NakedTrimsSelectedHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithNakedTrims(e));

    private void InnerTrimsStandardHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithInnerTrims(e));
    private void InnerTrimsSelectedHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithInnerTrims(e));

    private void NonManifoldStandardHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithNonManifold(e));
    private void NonManifoldSelectedHandler(object? sender, CurveSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithNonManifold(e));

    private void PlanarNaturalStandardHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithPlanarNatural(e));
    private void PlanarNaturalSelectedHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithPlanarNatural(e));

    private void CurvedNaturalStandardHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithCurvedNatural(e));
    private void CurvedNaturalSelectedHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithCurvedNatural(e));

    private void PlanarTrimmedStandardHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithPlanarTrimmed(e));
    private void PlanarTrimmedSelectedHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithPlanarTrimmed(e));

    private void CurvedTrimmedStandardHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithStandard(this.Modified.Standard.WithCurvedTrimmed(e));
    private void CurvedTrimmedSelectedHandler(object? sender, FaceSemblance e) => this.Modified = this.Modified.WithSelected(this.Modified.Selected.WithCurvedTrimmed(e));
  }
}
