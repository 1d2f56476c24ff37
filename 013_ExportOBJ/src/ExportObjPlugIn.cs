/*
 * Exports a Rhino document to the OBJ format. Every export option is persisted in the plug-in's
 * Settings store under a string key and exposed as a typed property with a default. Through the
 * static Instance, the tabbed Eto dialog, the command-line option loop and the writer all share
 * that one state. WriteFile first gathers options by dialog, by command line or not at all,
 * depending on headless mode, suppressed dialogs and the don't-show flag. It then copies the
 * properties into FileObjWriteOptions, calls FileObj.Write, and persists the resulting meshing
 * settings unless the write was cancelled.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using Rhino.UI.Controls;
using Eto.Drawing;
using Rhino.Runtime;

namespace Export_OBJ
{
  /// <summary>
  /// The export plug-in's typed properties double as the settings model. Each getter reads the
  /// plug-in's Settings store with a fallback default and each setter writes straight back, so
  /// nothing is cached in fields. A change made by either UI is therefore what the next WriteFile
  /// sees.
  /// </summary>
  public class ExportObjPlugIn : FileExportPlugIn
  {
    public ExportObjPlugIn()
    {
      // Set this to be the one and only plug-in instance
      Instance = this;
    }

    // The only instance of this plug-in.
    public static ExportObjPlugIn Instance { get; private set; }

    /// <summary>
    /// Registers a single file type with the extension obj; the list returned here is what Rhino
    /// offers for this export.
    /// </summary>
    protected override FileTypeList AddFileTypes(FileWriteOptions options)
    {
      var rc = new FileTypeList();
      rc.AddFileType("OBJ (*.obj)", "obj", true);
      return rc;
    }

    /// <summary>
    /// Meshing parameters are not stored as one object but as sixteen separate keys sharing the
    /// MeshingParameters. prefix, and they are rebuilt on every get.
    /// </summary>
    public MeshingParameters MeshingParameters
    {
      get
      {
        // Starts from the default parameters and passes each field's current value as the
        // fallback, so any key never stored keeps the default's value. For example, if only
        // GridMinCount has been stored, as 16, every other field stays at its default and only
        // GridMinCount becomes 16.
        var rc = MeshingParameters.Default;
        rc.JaggedSeams = Settings.GetBool("MeshingParameters.JaggedSeams", rc.JaggedSeams);
        rc.RefineGrid = Settings.GetBool("MeshingParameters.RefineGrid", rc.RefineGrid);
        rc.SimplePlanes = Settings.GetBool("MeshingParameters.SimplePlanes", rc.SimplePlanes);
        rc.ComputeCurvature = Settings.GetBool("MeshingParameters.ComputeCurvature", rc.ComputeCurvature);
        rc.ClosedObjectPostProcess = Settings.GetBool("MeshingParameters.ClosedObjectPostProcess", rc.ClosedObjectPostProcess);
        rc.GridMinCount = Settings.GetInteger("MeshingParameters.GridMinCount", rc.GridMinCount);
        rc.GridMaxCount = Settings.GetInteger("MeshingParameters.GridMaxCount", rc.GridMaxCount);
        rc.GridAngle = Settings.GetDouble("MeshingParameters.GridAngle", rc.GridAngle);
        rc.GridAspectRatio = Settings.GetDouble("MeshingParameters.GridAspectRatio", rc.GridAspectRatio);
        rc.GridAmplification = Settings.GetDouble("MeshingParameters.GridAmplification", rc.GridAmplification);
        rc.Tolerance = Settings.GetDouble("MeshingParameters.Tolerance", rc.Tolerance);
        rc.MinimumTolerance = Settings.GetDouble("MeshingParameters.MinimumTolerance", rc.MinimumTolerance);
        rc.RelativeTolerance = Settings.GetDouble("MeshingParameters.RelativeTolerance", rc.RelativeTolerance);
        rc.MinimumEdgeLength = Settings.GetDouble("MeshingParameters.MinimumEdgeLength", rc.MinimumEdgeLength);
        rc.MaximumEdgeLength = Settings.GetDouble("MeshingParameters.MaximumEdgeLength", rc.MaximumEdgeLength);
        rc.RefineAngle = Settings.GetDouble("MeshingParameters.RefineAngle", rc.RefineAngle);
        return rc;
      }
      set
      {
        // Writes all sixteen fields, so a later get returns exactly these values; WriteFile calls
        // this after every write that was not cancelled.
        Settings.SetBool("MeshingParameters.JaggedSeams", value.JaggedSeams);
        Settings.SetBool("MeshingParameters.RefineGrid", value.RefineGrid);
        Settings.SetBool("MeshingParameters.SimplePlanes", value.SimplePlanes);
        Settings.SetBool("MeshingParameters.ComputeCurvature", value.ComputeCurvature);
        Settings.SetBool("MeshingParameters.ClosedObjectPostProcess", value.ClosedObjectPostProcess);
        Settings.SetInteger("MeshingParameters.GridMinCount", value.GridMinCount);
        Settings.SetInteger("MeshingParameters.GridMaxCount", value.GridMaxCount);
        Settings.SetDouble("MeshingParameters.GridAngle", value.GridAngle);
        Settings.SetDouble("MeshingParameters.GridAspectRatio", value.GridAspectRatio);
        Settings.SetDouble("MeshingParameters.GridAmplification", value.GridAmplification);
        Settings.SetDouble("MeshingParameters.Tolerance", value.Tolerance);
        Settings.SetDouble("MeshingParameters.MinimumTolerance", value.MinimumTolerance);
        Settings.SetDouble("MeshingParameters.RelativeTolerance", value.RelativeTolerance);
        Settings.SetDouble("MeshingParameters.MinimumEdgeLength", value.MinimumEdgeLength);
        Settings.SetDouble("MeshingParameters.MaximumEdgeLength", value.MaximumEdgeLength);
        Settings.SetDouble("MeshingParameters.RefineAngle", value.RefineAngle);
      }
    }
    /// <summary>
    /// Defaults to true. It is copied into FileObjWriteOptions.UseSimpleDialog before writing and
    /// read back from it afterwards.
    /// </summary>
    public bool UseSimpleMeshDialog
    {
      get { return Settings.GetBool("UseSimpleMeshDialog", true); }
      set { Settings.SetBool("UseSimpleMeshDialog", value); }
    }
    /// <summary>
    /// Enum options are stored as their integer value and cast back on read. The dialog and the
    /// command line also cast list positions straight to these enums, so each list's item order
    /// must follow the enum's integer order.
    /// </summary>
    public FileObjWriteOptions.GeometryType ObjectType
    {
      // Defaults to Mesh when nothing is stored. The code treats index 0 as Nurbs: trim-curve
      // controls are enabled only for dialog index 0, and the command line adds them only when
      // ObjectType is Nurbs.
      get { return (FileObjWriteOptions.GeometryType)Settings.GetInteger("ObjectType", (int)FileObjWriteOptions.GeometryType.Mesh); }
      set
      {
        Settings.SetInteger("ObjectType", (int)value);
      }
    }
    /// <summary>
    /// Only matters for NURBS output: the command line offers it only then and the dialog disables
    /// its controls otherwise. The dialog still saves whatever item is selected.
    /// </summary>
    public FileObjWriteOptions.CurveType TrimCurveType
    {
      get { return (FileObjWriteOptions.CurveType)Settings.GetInteger("TrimCurveType", (int)FileObjWriteOptions.CurveType.Nurbs); }
      set
      {
        Settings.SetInteger("TrimCurveType", (int)value);
      }
    }
    /// <summary>
    /// The line ending written to the file, defaulting to Crlf. Both UIs list CRLF, LF and CR in
    /// that order and cast the position directly to this enum.
    /// </summary>
    public FileObjWriteOptions.AsciiEol EolType
    {
      get { return (FileObjWriteOptions.AsciiEol)Settings.GetInteger("EolType", (int)FileObjWriteOptions.AsciiEol.Crlf); }
      set
      {
        Settings.SetInteger("EolType", (int)value);
      }
    }
    /// <summary>
    /// Defaults to true. When it is off, the dialog disables the display-colour and underscore
    /// options and the command line hides them.
    /// </summary>
    public bool ExportMaterialDefinitions
    {
      get { return Settings.GetBool("ExportMaterialDefinitions", true); }
      set { Settings.SetBool("ExportMaterialDefinitions", value); }
    }
    /// <summary>
    /// Editable only while ExportMaterialDefinitions is on, in both UIs.
    /// </summary>
    public bool UseDisplayColorForMaterial
    {
      get { return Settings.GetBool("UseDisplayColorForMaterial", true); }
      set { Settings.SetBool("UseDisplayColorForMaterial", value); }
    }
    /// <summary>
    /// Defaults to true and is passed through unchanged to FileObjWriteOptions.MapZtoY.
    /// </summary>
    public bool MapZtoY
    {
      get { return Settings.GetBool("MapZtoY", true); }
      set
      {
        Settings.SetBool("MapZtoY", value);
      }
    }

    /// <summary>
    /// Defaults to 17. The dialog spinner and the command-line integer both bound it to 1..17, but
    /// the property itself stores any int it is given.
    /// </summary>
    public int SignificantDigits
    {
      get { return Settings.GetInteger("SignificantDigits", 17); }
      set { Settings.SetInteger("SignificantDigits", value); }
    }

    public bool WrapLongLines
    {
      get { return Settings.GetBool("WrapLongLines", false); }
      set { Settings.SetBool("WrapLongLines", value); }
    }
    /// <summary>
    /// Stored as the enum's integer. The dialog maps its two-item list with an offset of one
    /// because its checkbox stands for the no-names choice. The command line's three-item list
    /// casts its position directly.
    /// </summary>
    public FileObjWriteOptions.ObjObjectNames ExportObjectNames
    {
      get { return (FileObjWriteOptions.ObjObjectNames)Settings.GetInteger("ExportObjectNames", (int)FileObjWriteOptions.ObjObjectNames.NoObjects); }
      set
      {
        Settings.SetInteger("ExportObjectNames", (int)value);
      }
    }

    /// <summary>
    /// The settings key is ExportGroupLayerNames, not the property name, so a rename of the
    /// property must keep that key or previously saved values are lost.
    /// </summary>
    public FileObjWriteOptions.ObjGroupNames ExportGroupNameLayerNames
    {
      get { return (FileObjWriteOptions.ObjGroupNames)Settings.GetInteger("ExportGroupLayerNames", (int)FileObjWriteOptions.ObjGroupNames.NoGroups); }
      set
      {
        Settings.SetInteger("ExportGroupLayerNames", (int)value);
      }
    }
    /// <summary>
    /// The command line offers this only while group/layer names are exported and objects are not
    /// exported as OBJ groups. The dialog enables it under the same condition.
    /// </summary>
    public bool MergeNestedGroupingNames
    {
      get { return Settings.GetBool("MergeNestedGroupingNames", false); }
      set
      {
        Settings.SetBool("MergeNestedGroupingNames", value);
      }
    }
    /// <summary>
    /// Defaults to true. The command line shows it only when group/layer names are exported, while
    /// the dialog always offers it.
    /// </summary>
    public bool SortObjGroups
    {
      get { return Settings.GetBool("SortObjGroups", true); }
      set
      {
        Settings.SetBool("SortObjGroups", value);
      }
    }
    /// <summary>
    /// The settings key is PolylineExportType. The dialog lists the three layouts in enum order;
    /// the command line has no option for this setting, so only the dialog changes it.
    /// </summary>
    public FileObjWriteOptions.PolylineExportType PolylineType
    {
      get { return (FileObjWriteOptions.PolylineExportType)Settings.GetInteger("PolylineExportType", (int)FileObjWriteOptions.PolylineExportType.ExportDegenerateFormat); }
      set
      {
        Settings.SetInteger("PolylineExportType", (int)value);
      }
    }
    /// <summary>
    /// Defaults to Normal. The dialog lists Unmodified, Welded and Completely unwelded and casts
    /// the position; the command line uses the same three labels in the same order.
    /// </summary>
    public FileObjWriteOptions.VertexWelding VertexWelding
    {
      get
      {
        return (FileObjWriteOptions.VertexWelding)Settings.GetInteger("VertexWelding",
          (int)FileObjWriteOptions.VertexWelding.Normal);
      }
      set
      {
        Settings.SetInteger("VertexWelding", (int)value);
      }
    }
    /// <summary>
    /// Either Surface or ControlNet. The dialog shows it as a single 'Use control net' checkbox,
    /// the command line as a two-item list.
    /// </summary>
    public FileObjWriteOptions.SubDMeshing SubDMeshing
    {
      get { return (FileObjWriteOptions.SubDMeshing)Settings.GetInteger("SubDMeshing", (int)FileObjWriteOptions.SubDMeshing.Surface); }
      set
      {
        Settings.SetInteger("SubDMeshing", (int)value);
      }
    }

    /// <summary>
    /// Maps a zero-based UI position to a density: 0..4 become 1..5. Any other input, such as 7 or
    /// -1, falls into the case shared with 3 and returns 4.
    /// </summary>
    public int ConvertUIToSubDSurfaceMeshingDensity(int ui)
    {
      switch (ui)
      {
        case 0:
          return 1;
        case 1:
          return 2;
        case 2:
          return 3;
        case 3:
        default:
          return 4;
        case 4:
          return 5;
      }
    }

    /// <summary>
    /// The inverse mapping: densities 1..5 become positions 0..4, and anything else, for example 0
    /// or 9, returns 3, the position of density 4. The two methods round-trip for 1..5, and for any
    /// other input both land on the default.
    /// </summary>
    public int ConvertSubDSurfaceMeshingDensityToUI(int density)
    {
      switch (density)
      {
        case 1:
          return 0;
        case 2:
          return 1;
        case 3:
          return 2;
        default:
        case 4:
          return 3;
        case 5:
          return 4;
      }
    }

    /// <summary>
    /// Defaults to 4. Every reader clamps it to 1..5 (the slider and the command-line integer), so
    /// an out-of-range stored value appears as the nearest bound. Its controls are disabled or
    /// hidden unless SubDMeshing is Surface.
    /// </summary>
    public int SubDSurfaceMeshingDensity
    {
      get { return Settings.GetInteger("SubDSurfaceMeshingDensity", 4); }
      set { Settings.SetInteger("SubDSurfaceMeshingDensity", value); }
    }

    /// <summary>
    /// Marked obsolete in favour of NgonMode; it has its own key, so setting one does not change
    /// the other.
    /// </summary>
    [System.Obsolete("Use NgonMode.")]
    public bool CreateNgons
    {
      get { return Settings.GetBool("CreateNgons", true); }
      set
      {
        Settings.SetBool("CreateNgons", value);
      }
    }
    /// <summary>
    /// Defaults to NgonNone. Position 2 of the three-item list, labelled Create, is the only mode
    /// that exposes MinFaceCount, IncludeUnweldedEdges and CullUnnecessaryVertexes in both UIs.
    /// </summary>
    public FileObjWriteOptions.NGons NgonMode
    {
      get { return (FileObjWriteOptions.NGons)Settings.GetInteger("NgonMode", (int)FileObjWriteOptions.NGons.NgonNone); }
      set
      {
        Settings.SetInteger("NgonMode", (int)value);
      }
    }
    public bool IncludeUnweldedEdges
    {
      get { return Settings.GetBool("IncludeUnweldedEdges", true); }
      set
      {
        Settings.SetBool("IncludeUnweldedEdges", value);
      }
    }
    public bool CullUnnecessaryVertexes
    {
      get { return Settings.GetBool("CullUnnecessaryVertexes", true); }
      set
      {
        Settings.SetBool("CullUnnecessaryVertexes", value);
      }
    }

    /// <summary>
    /// Defaults to 2. The dialog spinner and the command-line integer both have a lower bound of 2
    /// and no upper bound; it is copied into MinNgonFaceCount.
    /// </summary>
    public int MinFaceCount
    {
      get { return Settings.GetInteger("MinFaceCount", 2); }
      set { Settings.SetInteger("MinFaceCount", value); }
    }

    /// <summary>
    /// The settings key is ExportTCs, capitalised differently from the property, so the two must
    /// not be assumed to match.
    /// </summary>
    public bool ExportTcs
    {
      get { return Settings.GetBool("ExportTCs", true); }
      set
      {
        Settings.SetBool("ExportTCs", value);
      }
    }
    public bool ExportNormals
    {
      get { return Settings.GetBool("ExportNormals", true); }
      set
      {
        Settings.SetBool("ExportNormals", value);
      }
    }
    public bool ExportVcs
    {
      get { return Settings.GetBool("ExportVcs", false); }
      set
      {
        Settings.SetBool("ExportVcs", value);
      }
    }

    /// <summary>
    /// A zero-based position in the colour format list: 0 is the 0.0-1.0 range and 1 is the 0-255
    /// range, with 1 as the default. The command line shows it as a toggle that is on when the
    /// value is 1.
    /// </summary>
    public int VcsFormat
    {
      get { return Settings.GetInteger("VcsFormat", 1); }
      set { Settings.SetInteger("VcsFormat", value); }
    }
    public bool ExportOpenMeshes
    {
      get { return Settings.GetBool("ExportOpenMeshes", true); }
      set
      {
        Settings.SetBool("ExportOpenMeshes", value);
      }
    }
    public bool UseRenderMeshes
    {
      get { return Settings.GetBool("UseRenderMeshes", false); }
      set
      {
        Settings.SetBool("UseRenderMeshes", value);
      }
    }
    public bool ExportAsTriangles
    {
      get { return Settings.GetBool("ExportAsTriangles", false); }
      set
      {
        Settings.SetBool("ExportAsTriangles", value);
      }
    }
    public bool UnderbarMaterialNames
    {
      get { return Settings.GetBool("UnderbarMaterialNames", false); }
      set
      {
        Settings.SetBool("UnderbarMaterialNames", value);
      }
    }
    /// <summary>
    /// Defaults to true. The dialog's don't-show checkbox stores the inverse, and while this is
    /// false RunUi skips the dialog unless it is called from a command.
    /// </summary>
    public bool ShowOptionsDialog
    {
      get { return Settings.GetBool("ShowOptionsDialog", true); }
      set { Settings.SetBool("ShowOptionsDialog", value); }
    }

    /// <summary>
    /// When Rhino resets suppressed messages, the options dialog is turned back on by restoring
    /// ShowOptionsDialog to true.
    /// </summary>
    protected override void ResetMessageBoxes()
    {
      Settings.SetBool("ShowOptionsDialog", true);
    }

    /// <summary>
    /// A modal Eto dialog that returns a Result. The constructor builds five tabs whose builder
    /// methods also load each control from the plug-in properties and attach change handlers.
    /// ShowDlg then synchronises the enabled states, and the OK path writes every control back
    /// through SaveSettings.
    /// </summary>
    class ExportObjDialog : Dialog<Result>, IHelp
    {
      /// <summary>
      /// The topic path that the Help button passes to RhinoHelp.Show; it is also exposed through
      /// IHelp.
      /// </summary>
      public string HelpUrl
      {
        get { return "fileio/wavefront_obj_import_export.htm"; }
      }

      public ExportObjDialog()
      {
        Title = Localization.LocalizeString("OBJ Export Options", 4);
        Resizable = false;
        // Result starts as Cancel, so any way of closing other than the default button reports
        // cancellation.
        Result = Result.Cancel;
        EtoExtensions.UseRhinoStyle(this);

        // The tab order here is the display order. Each builder adds list items to shared fields,
        // so it must run only once per dialog or the lists would gain duplicate items.
        var tab = new TabControl
        {
          Pages =
          {
            new TabPage {Text = Localization.LocalizeString("Geometry", 5), Content = GeometryTab()},
            new TabPage { Text= Localization.LocalizeString("Formatting", 6), Content = FormattingTab()},
            new TabPage { Text= Localization.LocalizeString("Naming", 7), Content = NamingTab()},
            new TabPage { Text= Localization.LocalizeString("Curves", 97), Content = CurveTab()},
            new TabPage { Text= Localization.LocalizeString("Meshes", 8), Content = MeshTab()},
          }
        };
        var main_layout = new TableLayout
        {
          Spacing = new Size(5, 5),
          Rows =
          {
            tab
          }
        };
        // The default button reads OK on Windows and Apply elsewhere; either way it runs OnOk.
        var ok_text = Rhino.Runtime.HostUtils.RunningOnWindows
          ? Localization.LocalizeString("OK", 9)
          : Localization.LocalizeString("Apply", 12);
        DefaultButton = new Button((s, a) => OnOk(Result.Success)) { Text = ok_text };
        AbortButton = new Button((s, a) => Close(Result.Cancel)) { Text = Localization.LocalizeString("Cancel", 10) };
        var help_button = new Button(CallForHelpHandler) { Text = Localization.LocalizeString("Help", 11) };
        m_do_not_display_this_dialog_check.Text = Localization.LocalizeString("Always use these settings and don't show this dialog again", 15);
        // The checkbox shows the inverse of ShowOptionsDialog, and SaveSettings inverts it back.
        m_do_not_display_this_dialog_check.Checked = !ExportObjPlugIn.Instance.ShowOptionsDialog;
        // On Windows the row is a filler cell, OK, Cancel and Help; the null cell takes the spare
        // width so the buttons sit on the right.
        var help_layout = new TableRow(null, DefaultButton, AbortButton, help_button);
        // Other platforms put Help on the left with the mac-help style, and Cancel comes before
        // the default button.
        if (!Rhino.Runtime.HostUtils.RunningOnWindows)
        {
          help_button.Style = "mac-help";
          help_layout = new TableRow(help_button, null, AbortButton, DefaultButton);
        }
        var help_table = new TableLayout{Spacing = new Size(5, 5), Rows = {help_layout}};

        // Only the tab area's row scales in height; the checkbox and button rows keep their
        // natural size.
        var dlg_layout = new TableLayout
        {
          Padding = new Padding(10),
          Spacing = new Size(5, 12),
          Rows =
          {
            new TableRow(main_layout) { ScaleHeight = true },
            m_do_not_display_this_dialog_check,
            help_table
          }
        };
        Content = dlg_layout;
      }

      #region Layout

      /// <summary>
      /// Layout sizes in pixels. GroupGap separates groups within a tab, RowSpacing separates rows
      /// inside a group, InputWidth sizes the numeric spinners, and OptionIndent indents dependent
      /// options under their checkbox.
      /// </summary>
      private const int GroupGap = 12;
      private const int RowSpacing = 5;
      private const int InputWidth = 75;
      private const int OptionIndent = 20;

      /// <summary>
      /// Builds a titled group: a LabelSeparator heading followed by the given rows, spaced
      /// RowSpacing apart.
      /// </summary>
      private static TableLayout Section(string title, params TableRow[] rows)
      {
        var section = new TableLayout { Spacing = new Size(0, RowSpacing), Rows = { new LabelSeparator { Text = title } } };
        foreach (var r in rows) section.Rows.Add(r);
        return section;
      }

      /// <summary>
      /// The same vertical stack, without a heading.
      /// </summary>
      private static TableLayout Rows(params TableRow[] rows)
      {
        var group = new TableLayout { Spacing = new Size(0, RowSpacing) };
        foreach (var r in rows) group.Rows.Add(r);
        return group;
      }

      /// <summary>
      /// Places a checkbox above its dependent options, which are indented from the left by
      /// OptionIndent. Enabling those options is handled separately by the *Changed methods, not by
      /// this layout.
      /// </summary>
      private static TableLayout CheckBoxGroup(CheckBox check, params TableRow[] options)
      {
        var opts = new TableLayout { Padding = new Padding(OptionIndent, 0, 0, 0), Spacing = new Size(0, RowSpacing) };
        foreach (var o in options) opts.Rows.Add(o);
        return new TableLayout
        {
          Spacing = new Size(0, RowSpacing),
          Rows = { check, opts }
        };
      }

      /// <summary>
      /// Chooses between placing a label above a control or beside it. RadioButtonLists and
      /// multi-row tables go under their label. A single control such as a spinner, or a one-row
      /// table such as the slider with its value label, sits beside the label. Only side-by-side
      /// labels are added to labels, so ShareWidth can align them.
      /// </summary>
      private static TableLayout LeadIn(List<Label> labels, Label label, Control options)
      {
        // Any control that is not a TableLayout counts as zero rows through ?. and ??, so only a
        // RadioButtonList or a table with two or more rows takes the stacked layout.
        if (options is RadioButtonList || ((options as TableLayout)?.Rows.Count ?? 0) > 1)
        {
          return new TableLayout { Spacing = new Size(0, RowSpacing), Rows = { label, options } };
        }

        label.VerticalAlignment = VerticalAlignment.Center;
        labels.Add(label);
        // The trailing null cell absorbs spare width so the label and its control stay aligned to
        // the left.
        return new TableLayout
        {
          Spacing = new Size(8, 0),
          Rows = { new TableRow(label, options, null) }
        };
      }

      /// <summary>
      /// Shorthand for a plain text label.
      /// </summary>
      private static Label L(string text) => new Label {Text = text};

      /// <summary>
      /// Aligns side-by-side labels by giving all of them the widest preferred width once the
      /// dialog has loaded. The list is read inside the LoadComplete handler, so labels added after
      /// this call, as in FormattingTab, are still included.
      /// </summary>
      private void ShareWidth(List<Label> labels)
      {
        LoadComplete += (sender, e) =>
        {
          var width = 0;
          // For example, preferred widths of 61.3 and 88.2 round up to 62 and 89, so both labels
          // become 89 wide. An empty list leaves the width at 0 and changes nothing.
          foreach (var l in labels)
            width = Math.Max(width, (int)Math.Ceiling(l.GetPreferredSize().Width));
          foreach (var l in labels)
            l.Width = width;
        };
      }

      /// <summary>
      /// Stacks a tab's groups GroupGap apart inside 5 px of padding. The final null row is an
      /// empty row meant to take the leftover height, so the groups stay packed at the top.
      /// </summary>
      private static Control Tab(params Control[] groups)
      {
        var tab = new TableLayout
        {
          Spacing = new Size(0, GroupGap),
          Padding = new Padding(5),
        };

        foreach (var group in groups)
          tab.Rows.Add(group);
        tab.Rows.Add(null);
        return tab;
      }

      /// <summary>
      /// Applies vertical orientation and row spacing to a list and returns the same list, so it
      /// can be nested inline.
      /// </summary>
      private static RadioButtonList Radios(RadioButtonList list)
      {
        list.Orientation = Orientation.Vertical;
        list.Spacing = new Size(0, RowSpacing);
        return list;
      }
      #endregion

      /// <summary>
      /// Runs every enable/disable handler once before showing, so controls start out consistent
      /// with the loaded values even where no change event fired during construction. EnableRadios
      /// is not among them; MeshTab calls it directly.
      /// </summary>
      public Result ShowDlg(Control owner)
      {
        MaterialDefExportChanged();
        GeometryTypeChanged();
        NgonModeChanged();
        ObjectNamingChanged();
        SubDMeshLocationChanged();

        return ShowModal(owner);
      }
      void CallForHelpHandler(object sender, EventArgs e)
      {
        CallForHelp();
      }

      void CallForHelp()
      {
        RhinoHelp.Show(HelpUrl);
      }

      /// <summary>
      /// Fills the object-type and trim-curve lists. The SelectedIndexChanged handler is attached
      /// before the saved position is assigned, so that assignment can itself run
      /// GeometryTypeChanged.
      /// </summary>
      private Control GeometryTab()
      {
        var panel = new Panel();

        // The item order must follow the GeometryType enum, because the position is cast to and
        // from it.
        m_save_objects_as_control.Items.Add(Localization.LocalizeString("NURBS objects", 13));
        m_save_objects_as_control.Items.Add(Localization.LocalizeString("Polygon mesh objects", 14));
        m_save_objects_as_control.SelectedIndexChanged += (sender, e) => GeometryTypeChanged();
        m_save_objects_as_control.SelectedIndex = (int)ExportObjPlugIn.Instance.ObjectType;

        m_save_trim_curves_as_label.Text =
          Localization.LocalizeString("Save surface trim curves as", 18);
        m_save_trim_curves_as_control.Items.Add(Localization.LocalizeString("Polylines", 16));
        m_save_trim_curves_as_control.Items.Add(Localization.LocalizeString("Curves", 17));
        m_save_trim_curves_as_control.SelectedIndex = (int)ExportObjPlugIn.Instance.TrimCurveType;

        // Both lead-ins below wrap RadioButtonLists, so both labels stack above their lists and
        // this list stays empty.
        var labels = new List<Label>();
        panel.Content = Tab(
          LeadIn(labels, L(Localization.LocalizeString("Save surfaces, polysurfaces and extrusions as", 22)),
            Radios(m_save_objects_as_control)),

          LeadIn(labels, m_save_trim_curves_as_label,
            Radios(m_save_trim_curves_as_control)));

        ShareWidth(labels);
        return panel;

      }

      private Control FormattingTab()
      {
        var panel = new Panel();

        // The line-ending items follow AsciiEol order, matching the command line's CRLF, LF, CR
        // list.
        m_eol_control.Items.Add(Localization.LocalizeString("Windows (CRLF)", 19));
        m_eol_control.Items.Add(Localization.LocalizeString("Mac OS X, Unix (LF)", 20));
        m_eol_control.Items.Add(Localization.LocalizeString("Mac OS 9 (CR)", 21));
        m_eol_control.SelectedIndex = (int)ExportObjPlugIn.Instance.EolType;

        m_material_definitions_check.Text = Localization.LocalizeString("Export material definitions", 23);
        // The handler is attached before Checked is set, so loading the saved value can already
        // update the two dependent checkboxes.
        m_material_definitions_check.CheckedChanged += (sender, e) => MaterialDefExportChanged();
        m_material_definitions_check.Checked = ExportObjPlugIn.Instance.ExportMaterialDefinitions;
        m_use_display_color_check.Text = Localization.LocalizeString("Use display color for objects with no material set", 94);
        m_use_display_color_check.Checked = ExportObjPlugIn.Instance.UseDisplayColorForMaterial;
        m_underscore_material_names_check.Text = Localization.LocalizeString("Convert white space in material names to underscores", 24);
        m_underscore_material_names_check.Checked = ExportObjPlugIn.Instance.UnderbarMaterialNames;

        m_transform_z_to_y_check.Text = Localization.LocalizeString("Map Rhino Z to OBJ Y", 25);
        m_transform_z_to_y_check.Checked = ExportObjPlugIn.Instance.MapZtoY;

        m_wrap_long_lines_check.Text = Localization.LocalizeString("Wrap long lines", 26);
        m_wrap_long_lines_check.Checked = ExportObjPlugIn.Instance.WrapLongLines;


        // The spinner accepts whole numbers from 1 to 17, the same bounds as the command-line
        // OptionInteger.
        m_significant_digits_control.Increment = 1.0;
        m_significant_digits_control.Width = InputWidth;
        m_significant_digits_control.MinValue = 1;
        m_significant_digits_control.MaxValue = 17;
        m_significant_digits_control.Value = ExportObjPlugIn.Instance.SignificantDigits;

        var labels = new List<Label>();
        // Called before the LeadIn below adds the significant-digits label; that label is still
        // sized because the list is read at load time.
        ShareWidth(labels);

        panel.Content = Tab(
          Section(Localization.LocalizeString("End of Line Character", 40),
            Radios(m_eol_control)),
          LeadIn(labels, L(Localization.LocalizeString("Significant digits", 27)), m_significant_digits_control),
          Rows(
            CheckBoxGroup(m_material_definitions_check,
              m_use_display_color_check,
              m_underscore_material_names_check
              ),
            m_transform_z_to_y_check,
            m_wrap_long_lines_check
            )
          );
        return panel;
      }

      private Control NamingTab()
      {
        var panel = new Panel();

        var rhino_object_names = ExportObjPlugIn.Instance.ExportObjectNames;
        m_object_names_check.Text = Localization.LocalizeString("Export Rhino object names", 31);
        // The checkbox stands for whether names are exported at all, and the radio list picks how.
        m_object_names_check.Checked = rhino_object_names != FileObjWriteOptions.ObjObjectNames.NoObjects;
        m_object_names_check.CheckedChanged += (sender, e) => ObjectNamingChanged();
        m_object_names_control.Items.Add(Localization.LocalizeString("As OBJ groups (use to export to 3dsMax)", 29));
        m_object_names_control.Items.Add(Localization.LocalizeString("As OBJ objects", 30));
        // NoObjects leaves the list at position 0 with the checkbox cleared. Any other stored
        // value v selects position v - 1, so value 2 selects the second item; ObjectNames reverses
        // this with + 1.
        m_object_names_control.SelectedIndex = rhino_object_names == FileObjWriteOptions.ObjObjectNames.NoObjects
          ? 0
          : ((int)rhino_object_names - 1);
        m_object_names_control.SelectedIndexChanged += (sender, e) => ObjectNamingChanged();

        var group_names = ExportObjPlugIn.Instance.ExportGroupNameLayerNames;
        m_layer_group_names_check.Text = Localization.LocalizeString("Export Rhino layer/group names", 36);
        // Uses the same scheme as object names: NoGroups clears the checkbox, and any other value
        // v selects position v - 1.
        m_layer_group_names_check.Checked = group_names != FileObjWriteOptions.ObjGroupNames.NoGroups;
        m_layer_group_names_check.CheckedChanged += (sender, e) => ObjectNamingChanged();
        m_layer_group_names_control.Items.Add(Localization.LocalizeString("Layers as OBJ groups", 33));
        m_layer_group_names_control.Items.Add(Localization.LocalizeString("Groups as OBJ groups", 34));
        m_layer_group_names_control.SelectedIndex = group_names == FileObjWriteOptions.ObjGroupNames.NoGroups
          ? 0
          : ((int)group_names - 1);

        m_merge_groups_check.Text = Localization.LocalizeString("Merge nested group/layer names", 95);
        m_merge_groups_check.Checked = ExportObjPlugIn.Instance.MergeNestedGroupingNames;
        m_group_sort_check.Text = Localization.LocalizeString("Sort by OBJ groups", 35);
        m_group_sort_check.Checked = ExportObjPlugIn.Instance.SortObjGroups;

        // The merge checkbox is nested under the layer/group checkbox, while the sort checkbox
        // stands on its own.
        panel.Content = Tab(
          CheckBoxGroup(m_object_names_check,
            Radios(m_object_names_control)
            ),
          CheckBoxGroup(m_layer_group_names_check,
            Radios(m_layer_group_names_control),
            m_merge_groups_check
            ),
          m_group_sort_check
          );
        return panel;
      }

      private Control CurveTab()
      {
        var panel = new Panel();

        // Three items in PolylineExportType order; SelectedIndex round-trips through a direct
        // cast.
        m_polyline_control.Items.Add(Localization.LocalizeString("Degree 1 bspline", 102));
        m_polyline_control.Items.Add(Localization.LocalizeString("One OBJ line with multiple OBJ vertices", 105));
        m_polyline_control.Items.Add(Localization.LocalizeString("Multiple OBJ lines with 2 OBJ vertices", 106));
        m_polyline_control.SelectedIndex = (int)ExportObjPlugIn.Instance.PolylineType;

        var labels = new List<Label>();
        ShareWidth(labels);

        panel.Content = Tab(
          LeadIn(labels, L(Localization.LocalizeString("Export polylines as", 107)), Radios(m_polyline_control))
          );
       
        return panel;
      }

      private Control MeshTab()
      {
        var panel = new Panel();

        m_vertex_welding_control.Items.Add(Localization.LocalizeString("Unmodified", 37));
        m_vertex_welding_control.Items.Add(Localization.LocalizeString("Welded", 38));
        m_vertex_welding_control.Items.Add(Localization.LocalizeString("Completely unwelded", 39));
        // The item order must match VertexWelding's integer values, just as the command line's
        // three-item list does.
        m_vertex_welding_control.SelectedIndex = (int)ExportObjPlugIn.Instance.VertexWelding;

        m_label_subd_level_control.Text =
          Localization.LocalizeString("Subdivision level", 89);
        m_check_subd_mesh_location.Text =
          Localization.LocalizeString("Use control net", 90);
        // The checkbox is on only for ControlNet; when saved, any unchecked state becomes Surface.
        m_check_subd_mesh_location.Checked =
          ExportObjPlugIn.Instance.SubDMeshing == FileObjWriteOptions.SubDMeshing.ControlNet;
        m_check_subd_mesh_location.CheckedChanged += (sender, e) => SubDMeshLocationChanged();

        m_slider_subd_level_control.SnapToTick = true;
        m_slider_subd_level_control.TickFrequency = 1;
        m_slider_subd_level_control.MinValue = 1;
        m_slider_subd_level_control.MaxValue = 5;
        // The clamp keeps an out-of-range stored density, for example 9, at the slider's bound of
        // 5.
        m_slider_subd_level_control.Value = RhinoMath.Clamp(ExportObjPlugIn.Instance.SubDSurfaceMeshingDensity, 1, 5);
        m_label_subd_level_value.VerticalAlignment = VerticalAlignment.Center;
        m_label_subd_level_value.Text = m_slider_subd_level_control.Value.ToString();
        // The value label is set once above for the initial value and kept in step with the slider
        // here.
        m_slider_subd_level_control.ValueChanged += (sender, e) =>
          m_label_subd_level_value.Text = m_slider_subd_level_control.Value.ToString();
        m_slider_subd_level_control.Width = 120;

        m_ngon_mode_control.Items.Add(Localization.LocalizeString("None", 41));
        m_ngon_mode_control.Items.Add(Localization.LocalizeString("Preserve", 67));
        m_ngon_mode_control.Items.Add(Localization.LocalizeString("Create", 110));
        // NgonMode's integer is used as the position; position 2 (Create) is the one that enables
        // the three n-gon refinements in NgonModeChanged.
        m_ngon_mode_control.SelectedIndex = (int)ExportObjPlugIn.Instance.NgonMode;
        m_ngon_mode_control.SelectedIndexChanged += (sender, e) => NgonModeChanged();

        m_include_unwelded_edges_check.Text = Localization.LocalizeString("Include unwelded edges", 42);
        m_include_unwelded_edges_check.Checked = ExportObjPlugIn.Instance.IncludeUnweldedEdges;

        m_cull_unnecessary_vertexes_check.Text = Localization.LocalizeString("Cull unnecessary vertices", 43);
        m_cull_unnecessary_vertexes_check.Checked = ExportObjPlugIn.Instance.CullUnnecessaryVertexes;

        m_ngon_min_count_control.Increment = 1.0;
        m_ngon_min_count_control.Width = InputWidth;
        // A lower bound of 2 and no upper bound, the same limits as the command-line MinFaceCount
        // option.
        m_ngon_min_count_control.MinValue = 2;
        m_ngon_min_count_control.Value = ExportObjPlugIn.Instance.MinFaceCount;

        m_label_ngon_min_count.Text = Localization.LocalizeString("Minimum face count", 44);

        m_export_tcs_check.Text = Localization.LocalizeString("Export texture coordinates", 46);
        m_export_tcs_check.Checked = ExportObjPlugIn.Instance.ExportTcs;

        m_export_normals_check.Text = Localization.LocalizeString("Export vertex normals", 47);
        m_export_normals_check.Checked = ExportObjPlugIn.Instance.ExportNormals;

        m_export_vcs_check.Text = Localization.LocalizeString("Export vertex colors", 48);
        m_export_vcs_check.Checked = ExportObjPlugIn.Instance.ExportVcs;
        // Only the vertex-colour format list depends on this checkbox.
        m_export_vcs_check.CheckedChanged += (sender, e) => EnableRadios();

        m_export_vcs_radio_list.Items.Add(Localization.LocalizeString("0.0-1.0", 108));
        m_export_vcs_radio_list.Items.Add(Localization.LocalizeString("0-255", 109));
        // VcsFormat is used directly as the position, so 0 selects 0.0-1.0 and 1 selects 0-255.
        m_export_vcs_radio_list.SelectedIndex = ExportObjPlugIn.Instance.VcsFormat;
        m_export_vcs_radio_list.Spacing = new Size(GroupGap, 0);
        // Called here because ShowDlg does not call it; otherwise the format list would start
        // enabled even with vertex colours switched off.
        EnableRadios();
        // Places the vertex-colour checkbox and its format list on one row; the null cell takes
        // the spare width.
        var export_vcs_row = new TableLayout
        {
          Spacing = new Size(GroupGap, 0), Rows = { new TableRow(m_export_vcs_check, m_export_vcs_radio_list, null) }
        };

        m_export_open_meshes_check.Text = Localization.LocalizeString("Export open meshes", 49);
        m_export_open_meshes_check.Checked = ExportObjPlugIn.Instance.ExportOpenMeshes;

        m_export_triangles_check.Text = Localization.LocalizeString("Export as triangles", 92);
        m_export_triangles_check.Checked = ExportObjPlugIn.Instance.ExportAsTriangles;

        m_use_render_meshes_check.Text = Localization.LocalizeString("Use render meshes", 115);
        m_use_render_meshes_check.Checked = ExportObjPlugIn.Instance.UseRenderMeshes;

        var labels = new List<Label>();
        // Two lead-ins below sit beside their controls: the subdivision level and the minimum face
        // count. ShareWidth gives those two labels a common width.
        ShareWidth(labels);

        panel.Content = Tab(
          Section(Localization.LocalizeString("Vertex Welding", 45), Radios(m_vertex_welding_control)),
          Section(Localization.LocalizeString("SubD Meshing", 98),
            m_check_subd_mesh_location,
            LeadIn(labels, m_label_subd_level_control,
              new TableLayout
              {
                Spacing = new Size(8, 0),
                Rows = {new TableRow(m_slider_subd_level_control, m_label_subd_level_value)}
              })
            ),
          Section(Localization.LocalizeString("N-Gons", 119),
            Radios(m_ngon_mode_control),
            LeadIn(labels, m_label_ngon_min_count, m_ngon_min_count_control)
            ),
          Rows(
            m_export_tcs_check,
            m_export_normals_check,
            export_vcs_row,
            m_export_open_meshes_check,
            m_export_triangles_check,
            m_use_render_meshes_check
            )
          );

        return panel;
      }

      /// <summary>
      /// Enables the colour format list only while the vertex-colour checkbox is checked; an
      /// indeterminate (null) state counts as unchecked.
      /// </summary>
      void EnableRadios()
      {
        if (m_export_vcs_check.Checked.GetValueOrDefault())
          m_export_vcs_radio_list.Enabled = true;
        else
          m_export_vcs_radio_list.Enabled = false;
      }

      /// <summary>
      /// Both material sub-options follow the Export material definitions checkbox, and a null
      /// Checked value counts as false.
      /// </summary>
      void MaterialDefExportChanged()
      {
        m_underscore_material_names_check.Enabled = m_material_definitions_check.Checked.GetValueOrDefault();

        m_use_display_color_check.Enabled = m_material_definitions_check.Checked.GetValueOrDefault();
      }

      /// <summary>
      /// Trim-curve options apply only to NURBS output, which is position 0. With Polygon mesh
      /// objects selected, both the list and its label are disabled.
      /// </summary>
      void GeometryTypeChanged()
      {
        m_save_trim_curves_as_control.Enabled = 0 == m_save_objects_as_control.SelectedIndex;
        m_save_trim_curves_as_label.Enabled = m_save_trim_curves_as_control.Enabled;
      }



      /// <summary>
      /// Combines the checkbox and the list into one enum value. A cleared checkbox gives
      /// NoObjects; otherwise the position plus one is used, so position 0 gives enum value 1 and
      /// position 1 gives 2.
      /// </summary>
      private FileObjWriteOptions.ObjObjectNames ObjectNames
      {
        get
        {
          return
            m_object_names_check.Checked.GetValueOrDefault()
              ? (FileObjWriteOptions.ObjObjectNames)(m_object_names_control.SelectedIndex + 1)
              : FileObjWriteOptions.ObjObjectNames.NoObjects;
        }
      }

      /// <summary>
      /// Follows the same rule for layers and groups: a cleared checkbox gives NoGroups, otherwise
      /// the position plus one.
      /// </summary>
      private FileObjWriteOptions.ObjGroupNames GroupNames
      {
        get
        {
          return
            m_layer_group_names_check.Checked.GetValueOrDefault()
              ? (FileObjWriteOptions.ObjGroupNames)(m_layer_group_names_control.SelectedIndex + 1)
              : FileObjWriteOptions.ObjGroupNames.NoGroups;
        }
      }

      /// <summary>
      /// Keeps the naming controls consistent. Choosing object names as OBJ groups clears and
      /// disables the layer/group checkbox, mirroring the command line, which hides that option and
      /// resets it to NoGroups. Otherwise the checkbox is re-enabled, keeping whatever checked
      /// state it has. The group list and the merge checkbox are enabled only when the layer/group
      /// checkbox is both checked and enabled.
      /// </summary>
      void ObjectNamingChanged()
      {
        m_object_names_control.Enabled = m_object_names_check.Checked.GetValueOrDefault();

        if (FileObjWriteOptions.ObjObjectNames.ObjectAsGroup == ObjectNames)
        {
          m_layer_group_names_check.Checked = false;
          m_layer_group_names_check.Enabled = false;
        }
        else
          m_layer_group_names_check.Enabled = true;
        var group = m_layer_group_names_check.Checked.GetValueOrDefault() && m_layer_group_names_check.Enabled;
        m_layer_group_names_control.Enabled = group;
        m_merge_groups_check.Enabled = group;
      }

      /// <summary>
      /// Only Create (position 2) enables the minimum face count, its label and the two n-gon
      /// checkboxes; None and Preserve disable all four.
      /// </summary>
      void NgonModeChanged()
      {
        bool enable;
        if (2 == m_ngon_mode_control.SelectedIndex)
        {
          // The chained assignment sets the label, then enable, then the spinner to the same
          // value, and the next two lines reuse enable.
          m_ngon_min_count_control.Enabled = enable = m_label_ngon_min_count.Enabled = true;
          m_cull_unnecessary_vertexes_check.Enabled = enable;
          m_include_unwelded_edges_check.Enabled = enable;
        }
        else
        {
          m_ngon_min_count_control.Enabled = enable = m_label_ngon_min_count.Enabled = false;
          m_cull_unnecessary_vertexes_check.Enabled = enable;
          m_include_unwelded_edges_check.Enabled = enable;
        }
      }

      /// <summary>
      /// The level slider and both labels are usable only while Use control net is exactly false.
      /// Checked is a nullable bool, so a null state also disables them.
      /// </summary>
      void SubDMeshLocationChanged()
      {
        m_slider_subd_level_control.Enabled = m_check_subd_mesh_location.Checked==false;
        m_label_subd_level_control.Enabled = m_check_subd_mesh_location.Checked==false;
        m_label_subd_level_value.Enabled = m_check_subd_mesh_location.Checked==false;
      }

      /// <summary>
      /// Saves the window position and the settings before closing, so RunDialog sees the updated
      /// ShowOptionsDialog once ShowModal returns.
      /// </summary>
      private void OnOk(Result result)
      {
        this.SavePosition();
        SaveSettings();
        Close(result);
      }

      /// <summary>
      /// Writes every control back, including disabled ones, so an option that is currently greyed
      /// out keeps whatever value its control last held. Each radio list's SelectedIndex is cast
      /// straight to its enum.
      /// </summary>
      private void SaveSettings()
      {
        // Inverts the don't-show checkbox: checking it stores false.
        ExportObjPlugIn.Instance.ShowOptionsDialog = m_do_not_display_this_dialog_check.Checked == false;
        ExportObjPlugIn.Instance.ObjectType = (FileObjWriteOptions.GeometryType)m_save_objects_as_control.SelectedIndex;
        ExportObjPlugIn.Instance.TrimCurveType =
          (FileObjWriteOptions.CurveType)m_save_trim_curves_as_control.SelectedIndex;
        ExportObjPlugIn.Instance.EolType = (FileObjWriteOptions.AsciiEol)m_eol_control.SelectedIndex;
        ExportObjPlugIn.Instance.ExportMaterialDefinitions = m_material_definitions_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.UseDisplayColorForMaterial = m_use_display_color_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.MapZtoY = m_transform_z_to_y_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.WrapLongLines = m_wrap_long_lines_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.SignificantDigits = (int)m_significant_digits_control.Value;

        // Both values are derived from a checkbox plus a list, through ObjectNames and GroupNames.
        ExportObjPlugIn.Instance.ExportObjectNames = ObjectNames;
        ExportObjPlugIn.Instance.ExportGroupNameLayerNames = GroupNames;
        ExportObjPlugIn.Instance.SortObjGroups = m_group_sort_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.MergeNestedGroupingNames = m_merge_groups_check.Checked.GetValueOrDefault();

        ExportObjPlugIn.Instance.PolylineType = (FileObjWriteOptions.PolylineExportType)m_polyline_control.SelectedIndex;
        ExportObjPlugIn.Instance.VertexWelding = (FileObjWriteOptions.VertexWelding)m_vertex_welding_control.SelectedIndex;
        // A checked checkbox gives ControlNet; otherwise Surface is stored.
        ExportObjPlugIn.Instance.SubDMeshing = m_check_subd_mesh_location.Checked.GetValueOrDefault() ?
          FileObjWriteOptions.SubDMeshing.ControlNet : FileObjWriteOptions.SubDMeshing.Surface;
        // The slider value is already within 1..5 because of the slider's bounds.
        ExportObjPlugIn.Instance.SubDSurfaceMeshingDensity = m_slider_subd_level_control.Value;
        ExportObjPlugIn.Instance.NgonMode = (FileObjWriteOptions.NGons)m_ngon_mode_control.SelectedIndex;
        ExportObjPlugIn.Instance.IncludeUnweldedEdges = m_include_unwelded_edges_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.MinFaceCount = (int)m_ngon_min_count_control.Value;
        ExportObjPlugIn.Instance.CullUnnecessaryVertexes = m_cull_unnecessary_vertexes_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.ExportTcs = m_export_tcs_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.ExportNormals = m_export_normals_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.ExportVcs = m_export_vcs_check.Checked.GetValueOrDefault();
        // Position 0 or 1 of the two-item format list, stored unchanged in VcsFormat.
        ExportObjPlugIn.Instance.VcsFormat = m_export_vcs_radio_list.SelectedIndex;
        ExportObjPlugIn.Instance.ExportOpenMeshes = m_export_open_meshes_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.UseRenderMeshes = m_use_render_meshes_check.Checked.GetValueOrDefault();

        ExportObjPlugIn.Instance.UnderbarMaterialNames = m_underscore_material_names_check.Checked.GetValueOrDefault();
        ExportObjPlugIn.Instance.ExportAsTriangles = m_export_triangles_check.Checked.GetValueOrDefault();
      }

      /// <summary>
      /// The controls are created with the dialog and filled in by the tab builders; the change
      /// handlers and SaveSettings read them directly.
      /// </summary>
      RadioButtonList m_save_objects_as_control = new RadioButtonList();
      RadioButtonList m_save_trim_curves_as_control = new RadioButtonList();
      /// <summary>
      /// Kept as a field, unlike most labels, so GeometryTypeChanged can disable it together with
      /// its list.
      /// </summary>
      Label m_save_trim_curves_as_label = new Label();
      RadioButtonList m_eol_control = new RadioButtonList();
      /// <summary>
      /// A whole-number spinner with a stepper; its bounds and width are set in FormattingTab.
      /// </summary>
      NumericUpDownWithUnitParsing m_significant_digits_control = new NumericUpDownWithUnitParsing(true) { ShowStepper = true, DecimalPlaces = 0 };
      CheckBox m_material_definitions_check = new CheckBox();
      CheckBox m_use_display_color_check = new CheckBox();
      CheckBox m_underscore_material_names_check = new CheckBox();
      CheckBox m_transform_z_to_y_check = new CheckBox();
      CheckBox m_wrap_long_lines_check = new CheckBox();
      CheckBox m_object_names_check = new CheckBox();
      RadioButtonList m_object_names_control = new RadioButtonList();
      CheckBox m_layer_group_names_check = new CheckBox();
      RadioButtonList m_layer_group_names_control = new RadioButtonList();
      CheckBox m_group_sort_check = new CheckBox();
      CheckBox m_merge_groups_check = new CheckBox();
      RadioButtonList m_polyline_control = new RadioButtonList();
      CheckBox m_check_subd_mesh_location = new CheckBox();
      Slider m_slider_subd_level_control = new Slider();
      /// <summary>
      /// The level caption and the live value label are kept as fields so SubDMeshLocationChanged
      /// can disable them along with the slider.
      /// </summary>
      Label m_label_subd_level_control = new Label();
      Label m_label_subd_level_value = new Label();
      RadioButtonList m_vertex_welding_control = new RadioButtonList();
      RadioButtonList m_ngon_mode_control = new RadioButtonList();
      NumericUpDownWithUnitParsing m_ngon_min_count_control = new NumericUpDownWithUnitParsing(true) { ShowStepper = true, DecimalPlaces = 0 };
      /// <summary>
      /// Kept as a field so NgonModeChanged can disable it together with the face-count spinner.
      /// </summary>
      Label m_label_ngon_min_count = new Label();
      CheckBox m_include_unwelded_edges_check = new CheckBox();
      CheckBox m_cull_unnecessary_vertexes_check = new CheckBox();
      CheckBox m_export_tcs_check = new CheckBox();
      CheckBox m_export_normals_check = new CheckBox();
      CheckBox m_export_vcs_check = new CheckBox();
      RadioButtonList m_export_vcs_radio_list = new RadioButtonList();
      CheckBox m_export_open_meshes_check = new CheckBox();
      CheckBox m_use_render_meshes_check = new CheckBox();
      CheckBox m_export_triangles_check = new CheckBox();
      /// <summary>
      /// Backs the don't-show-again option; SaveSettings stores its inverse in ShowOptionsDialog.
      /// </summary>
      CheckBox m_do_not_display_this_dialog_check = new CheckBox();
    }


    /// <summary>
    /// A notice shown after the options dialog has been switched off, telling the user how to reach
    /// the options again. Result starts as Cancel, and the OK button closes with Success.
    /// </summary>
    class ExportObjDisableDialogDialog : Dialog<Result>
    {
      public ExportObjDisableDialogDialog()
      {
        Title = Localization.LocalizeString("Export OBJ", 1);
        Resizable = false;
        Result = Result.Cancel;

        var ok_button = new Button { Text = Localization.LocalizeString("OK", 2) };
        DefaultButton = ok_button;
        DefaultButton.Click += (sender, e) => Close(Result.Success);
        // A three-cell row with two null fillers pushes the OK button to the right.
        var dlg_layout = new TableLayout
        {
          Padding = new Padding(0, 10, 0, 0),
          Width = 50,
          Rows = {new TableRow(null, null, ok_button)}
        };

        // The two empty rows between the message and the button row take up any extra height.
        var main_layout = new TableLayout
        {
          Padding = new Padding(10),
          Rows =
          {
            new TableRow(new Label { Text = Localization.LocalizeString("The Export OBJ options dialog has been turned off.\nTo edit Export OBJ options use the Options button on the Export dialog.", 3) }),
            null,
            null,
            dlg_layout
          }
        };

        Content = main_layout;
      }
      void OkButton_Click(object sender, EventArgs e) { Close(Result.Success); }
    }

    /// <summary>
    /// Rhino's Options path for this file type. It always shows the dialog, with bInCommand false,
    /// so switching the dialog off from here leads to the follow-up notice.
    /// </summary>
    protected override void DisplayOptionsDialog(IntPtr parent, string description, string extension)
    {
      RunDialog(parent);
    }


    /// <summary>
    /// Decides how options are gathered. Scripted runs use the command line. Otherwise the dialog
    /// appears when called from a command or while ShowOptionsDialog is true. For example, with
    /// bScripted false, bInCommand false and ShowOptionsDialog false, it returns Success at once
    /// and the stored settings are used unchanged.
    /// </summary>
    public Result RunUi(bool bScripted = false, bool bInCommand = false)
    {
      if (true == bScripted)
      {
        return RunCommandLine();
      }
      if (bInCommand || Instance.ShowOptionsDialog)
      {
        return RunDialog(IntPtr.Zero, bInCommand);
      }

      return Result.Success;
    }

    /// <summary>
    /// Shows the options dialog over a parent window. A zero handle is replaced by Rhino's main
    /// window handle, and if no Eto window is obtained for it, RhinoEtoApp.MainWindow becomes the
    /// owner.
    /// </summary>
    Result RunDialog(IntPtr parentHwnd, bool bInCommand = false)
    {
      var dialog = new ExportObjDialog();
      if (parentHwnd == IntPtr.Zero)
        parentHwnd = RhinoApp.MainWindowHandle();

      // ?. yields null when no platform service is registered, and the ?? below handles that case.
      var parent = Rhino.UI.Runtime.PlatformServiceProvider.Service?.GetEtoWindow(parentHwnd);

      // The position is restored before showing, and OnOk saves it again.
      dialog.RestorePosition();
      var result = dialog.ShowDlg(parent ?? RhinoEtoApp.MainWindow);

      // If this dialog was called from a command and there set not to use a dialog,
      // display a warning so the user will know how to turn the dialog back on.
      if (result == Result.Success && !bInCommand && !Instance.ShowOptionsDialog)
      {
        // Reached only after OK outside a command, when ShowOptionsDialog is now false. That
        // happens if the user just ticked the don't-show box, or left it ticked when opening the
        // dialog through DisplayOptionsDialog.
        var disable_dialog_dialog = new ExportObjDisableDialogDialog();
        disable_dialog_dialog.ShowModal(RhinoEtoApp.MainWindow);
      }
      return result;
    }

    /// <summary>
    /// The command-line editing loop. Toggle and integer option objects are created once from the
    /// current settings and reused across rounds. The option list is rebuilt every round, so
    /// options appear or vanish as the settings that control them change. Each pick is written to
    /// the plug-in immediately. The loop ends when Get returns anything other than an option, and
    /// the method then returns Success however it ended.
    /// </summary>
    private static Result RunCommandLine()
    {
      // A snapshot of the current values, used only to seed the option objects below.
      var current_merge_nested_groups = Instance.MergeNestedGroupingNames;
      var current_sort_by_group = Instance.SortObjGroups;
      var current_material_defs = Instance.ExportMaterialDefinitions;
      var current_material_name_whitespace = Instance.UnderbarMaterialNames;
      var current_display_color_for_material = Instance.UseDisplayColorForMaterial;
      var current_yup_transform = Instance.MapZtoY;
      var current_wrap_long_lines = Instance.WrapLongLines;
      var current_precision = Instance.SignificantDigits;
      var current_tcs = Instance.ExportTcs;
      var current_normals = Instance.ExportNormals;
      var current_vcs = Instance.ExportVcs;
      var current_vcs_format = Instance.VcsFormat;
      var current_open_meshes = Instance.ExportOpenMeshes;
      var current_export_triangle_meshes = Instance.ExportAsTriangles;
      var current_use_render_meshes = Instance.UseRenderMeshes;
      var current_ngon_min_count = Instance.MinFaceCount;
      var current_include_unwelded_edges = Instance.IncludeUnweldedEdges;
      var current_cull_unnecessary_vertexes = Instance.CullUnnecessaryVertexes;


      // The order of each display-value array is cast directly to its enum, so it must follow the
      // enum's integer values.
      var geometry_definitions = new[]
      {
        Localization.LocalizeCommandOptionValue("NURBS", 71),
        Localization.LocalizeCommandOptionValue("Mesh", 72)
      };

      var trim_curves = new[]
      {
        Localization.LocalizeCommandOptionValue("Polylines", 74),
        Localization.LocalizeCommandOptionValue("Curves", 73)
      };

      var rhino_object_names = new[]
      {
        Localization.LocalizeCommandOptionValue("DoNotExportObjectNames", 75),
        Localization.LocalizeCommandOptionValue("ExportObjectsAsOBJGroups", 76),
        Localization.LocalizeCommandOptionValue("ExportObjectsAsOBJObjects", 77)
      };

      var rhino_group_names = new[]
      {
        Localization.LocalizeCommandOptionValue("DoNotExportGroupNames", 78),
        Localization.LocalizeCommandOptionValue("ExportLayersAsOBJGroups", 79),
        Localization.LocalizeCommandOptionValue("ExportGroupsAsOBJGroups", 80)
      };

      var eol_definitions = new[]
      {
        Localization.LocalizeCommandOptionValue("CRLF", 81),
        Localization.LocalizeCommandOptionValue("LF", 82),
        Localization.LocalizeCommandOptionValue("CR", 83)
      };

      // Used below as the choices of the VertexWelding list.
      var polyline_definitions = new[]
      {
        Localization.LocalizeCommandOptionValue("Unmodified", 84),
        Localization.LocalizeCommandOptionValue("Welded", 85),
        Localization.LocalizeCommandOptionValue("CompletelyUnwelded", 86)
      };

      var subd_meshing_types = new[]
      {
        Localization.LocalizeCommandOptionValue("FromSurface", 103),
        Localization.LocalizeCommandOptionValue("FromControlNet", 104)
      };

      var ngon_modes = new[]
      {
        Localization.LocalizeCommandOptionValue("None", 112),
        Localization.LocalizeCommandOptionValue("Preserve", 113),
        Localization.LocalizeCommandOptionValue("Create", 114)
      };

      // Every Yes/No toggle shows No for false and Yes for true.
      var toggle_no = Localization.LocalizeCommandOptionValue("No", 87);
      var toggle_yes = Localization.LocalizeCommandOptionValue("Yes", 88);
      var toggle_merge_nested_groups = new OptionToggle(current_merge_nested_groups, toggle_no, toggle_yes);
      var toggle_sortby_group = new OptionToggle(current_sort_by_group, toggle_no, toggle_yes);
      var toggle_materials = new OptionToggle(current_material_defs, toggle_no, toggle_yes);
      var toggle_material_name_whitespace = new OptionToggle(current_material_name_whitespace, toggle_no, toggle_yes);
      var toggle_display_color_for_material = new OptionToggle(current_display_color_for_material, toggle_no, toggle_yes);
      var toggle_yup = new OptionToggle(current_yup_transform, toggle_no, toggle_yes);
      var toggle_wrap = new OptionToggle(current_wrap_long_lines, toggle_no, toggle_yes);
      // Bounded to 1..17, like the dialog spinner.
      var precision = new OptionInteger(current_precision, 1, 17);
      var toggle_tcs = new OptionToggle(current_tcs, toggle_no, toggle_yes);
      var toggle_normals = new OptionToggle(current_normals, toggle_no, toggle_yes);
      var toggle_vcs = new OptionToggle(current_vcs, toggle_no, toggle_yes);
      // On (0-255) when the stored format is 1 and off (0.0-1.0) otherwise; picking it writes back
      // 1 or 0.
      var toggle_vcsformats = new OptionToggle(1 == current_vcs_format, Localization.LocalizeString("0.0-1.0", 116), Localization.LocalizeString("0-255", 117));
      var toggle_open_meshes = new OptionToggle(current_open_meshes, toggle_no, toggle_yes);
      var toggle_export_triangle_meshes = new OptionToggle(current_export_triangle_meshes, toggle_no, toggle_yes);
      var toggle_render_meshes = new OptionToggle(current_use_render_meshes, toggle_no, toggle_yes);

      // Seeded with the clamped density, so the 1..5 bounds hold even when the stored value lies
      // outside them.
      var subD_level = new OptionInteger(RhinoMath.Clamp(Instance.SubDSurfaceMeshingDensity, 1, 5), 1, 5);
      var toggle_include_unwelded_edges = new OptionToggle(current_include_unwelded_edges, toggle_no, toggle_yes);


      var toggle_cull_unnecessary_vertexes = new OptionToggle(current_cull_unnecessary_vertexes, toggle_no, toggle_yes);
      // A lower limit of 2 and no upper limit, as in the dialog.
      var ngon_min_count = new OptionInteger(current_ngon_min_count, true, 2);
      GetOption get_opt = new GetOption();
      get_opt.SetCommandPrompt(Localization.LocalizeString("Choose OBJ option", 50));
      // Allows Enter with no option picked; that result is not Option, so it ends the loop.
      get_opt.AcceptNothing(true);

      // Seeded with Option so the loop body runs at least once.
      GetResult res = GetResult.Option;

      while (GetResult.Option == res)
      {
        // Every index is reset to -1 each round. An option not added this round keeps -1, so its
        // branch in the dispatch below cannot match.
        int opt_trim_curve_idx = -1, opt_gp_idx = -1, opt_group_layer_idx = -1, opt_merge_nested_idx = -1;
        int opt_sortby_group_idx = -1, opt_material_idx = -1, opt_mtlname_whitespace_idx = -1, opt_display_color_material_idx = -1;
        int opt_yup_idx = -1, opt_wrap_idx = -1, opt_precision_idx = -1;
        int opt_tcs_idx = -1, opt_normals_idx = -1, opt_vcs_idx = -1, opt_vcs_format_idx= -1;
        int opt_open_meshes_idx = -1, opt_export_triangle_meshing_idx = -1, opt_use_render_idx = -1;
        int opt_welding_idx = -1;
        int opt_subd_meshing_idx = -1;
        int opt_subd_level_idx = -1;
        int opt_ngon_mode_idx = -1;

        int opt_ngon_min_count_idx = -1, opt_unwelded_edges_idx = -1, opt_cull_unnecessary_vertexes_idx = -1;

        int eol_idx = -1;
        // Clears the previous round's options before re-adding them, so indices from earlier
        // rounds no longer apply.
        get_opt.ClearCommandOptions();

        // Geometry values
        var opt_geometry_list_id = get_opt.AddOptionList(
          Localization.LocalizeCommandOptionName("Geometry", 51),
          geometry_definitions,
          (int)Instance.ObjectType);

        // Trim curve option
        if (Instance.ObjectType == FileObjWriteOptions.GeometryType.Nurbs)
          opt_trim_curve_idx = get_opt.AddOptionList(
            Localization.LocalizeCommandOptionName("TrimCurves", 52),
            trim_curves,
            (int)Instance.TrimCurveType);

        // The line-ending list starts at EolType's integer value.
        eol_idx = get_opt.AddOptionList(Localization.LocalizeCommandOptionName("EndOfLine", 53), eol_definitions, (int)Instance.EolType);

        // Naming

        // Object
        opt_gp_idx = get_opt.AddOptionList(
          Localization.LocalizeCommandOptionName("ExportRhinoObjectNames", 54),
          rhino_object_names,
          (int)Instance.ExportObjectNames);
        // Group
        if (FileObjWriteOptions.ObjObjectNames.ObjectAsGroup != Instance.ExportObjectNames)
          opt_group_layer_idx = get_opt.AddOptionList(
            Localization.LocalizeCommandOptionName("ExportRhinoGroupOrLayerNames", 55),
            rhino_group_names,
            (int)Instance.ExportGroupNameLayerNames);

        // Alternative grouping
        if (FileObjWriteOptions.ObjObjectNames.ObjectAsGroup != Instance.ExportObjectNames
          && Instance.ExportGroupNameLayerNames != FileObjWriteOptions.ObjGroupNames.NoGroups)
        {
          // Merge and sort appear only while group/layer names are exported and objects are not
          // exported as OBJ groups.
          opt_merge_nested_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("MergeNestedLayerGroupNames", 100), ref toggle_merge_nested_groups);
          opt_sortby_group_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("SortByOBJGroups", 56), ref toggle_sortby_group);
        }
        // Materials
        opt_material_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMaterialDefinitions", 57), ref toggle_materials);

        // Reads the stored setting rather than the toggle; the two agree because picking the
        // toggle writes the setting before the next round.
        if (Instance.ExportMaterialDefinitions)
        {
          opt_mtlname_whitespace_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("ChangeWhitespaceToUnderscores", 58), ref toggle_material_name_whitespace);
          opt_display_color_material_idx = get_opt.AddOptionToggle(Localization.LocalizeString("UseDisplayColorForMaterial", 99), ref toggle_display_color_for_material);
        }

        opt_yup_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("YUp", 59), ref toggle_yup);

        opt_wrap_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("WrapLongLines", 60), ref toggle_wrap);

        opt_precision_idx = get_opt.AddOptionInteger(Localization.LocalizeCommandOptionName("WritePrecision", 61), ref precision);

        // Mesh values
        opt_tcs_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshTextureCoordinates", 62), ref toggle_tcs);
        opt_normals_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshVertexNormals", 63), ref toggle_normals);
        opt_vcs_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshVertexColors", 64), ref toggle_vcs);
        // The format option appears only while vertex colours are exported; the stored setting is
        // updated as soon as that toggle is picked.
        if (Instance.ExportVcs)
        {
          opt_vcs_format_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("VertexColorFormat", 118), ref toggle_vcsformats);
        }
        opt_open_meshes_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportOpenMeshes", 65), ref toggle_open_meshes);
        opt_export_triangle_meshing_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("ExportMeshAsTriangles", 93), ref toggle_export_triangle_meshes);
        opt_use_render_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("UseRenderMeshes", 96), ref toggle_render_meshes);

        opt_welding_idx = get_opt.AddOptionList(
          Localization.LocalizeCommandOptionName("VertexWelding", 66),
          polyline_definitions,
          (int)Instance.VertexWelding);

        opt_subd_meshing_idx = get_opt.AddOptionList(
          Localization.LocalizeCommandOptionName("SubDMeshing", 101),
          subd_meshing_types,
          (int)Instance.SubDMeshing);

        // The level applies only to surface meshing, so it is hidden while ControlNet is chosen.
        if (Instance.SubDMeshing == FileObjWriteOptions.SubDMeshing.Surface)
          opt_subd_level_idx = get_opt.AddOptionInteger(
            Localization.LocalizeString("SubDLevel", 91),
            ref subD_level);

        opt_ngon_mode_idx = get_opt.AddOptionList(
          Localization.LocalizeCommandOptionName("NgonMode", 111),
          ngon_modes,
          (int)Instance.NgonMode);
        // Mode 2 (Create) is the only one that exposes the three n-gon refinements, matching the
        // dialog's check for position 2.
        if ((FileObjWriteOptions.NGons)2 == Instance.NgonMode)
        {
          opt_ngon_min_count_idx = get_opt.AddOptionInteger(Localization.LocalizeCommandOptionName("MinFaceCount", 68), ref ngon_min_count);
          opt_unwelded_edges_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("IncludeUnWeldedEdges", 69), ref toggle_include_unwelded_edges);
          opt_cull_unnecessary_vertexes_idx = get_opt.AddOptionToggle(Localization.LocalizeCommandOptionName("CullUnnecessaryVertices", 70), ref toggle_cull_unnecessary_vertexes);
        }

        // Blocks for input. For any result other than Option, continue jumps to the while
        // condition, which then ends the loop.
        res = get_opt.Get();
        if (GetResult.Option != res ) continue;

        // Dispatches by comparing the picked index with each stored index, and the first match
        // wins. List options read CurrentListOptionIndex, while toggles and integers read their
        // own CurrentValue.
        var opt = get_opt.Option();
        if (opt_geometry_list_id == opt.Index)
          Instance.ObjectType = (FileObjWriteOptions.GeometryType)opt.CurrentListOptionIndex;
        else if (opt_trim_curve_idx == opt.Index)
          Instance.TrimCurveType = (FileObjWriteOptions.CurveType)opt.CurrentListOptionIndex;
        else if (opt_gp_idx == opt.Index)
        {
          // Choosing object names as OBJ groups forces group/layer names to NoGroups, so the group
          // option disappears next round, as in the dialog.
          Instance.ExportObjectNames = (FileObjWriteOptions.ObjObjectNames)opt.CurrentListOptionIndex;
          if (FileObjWriteOptions.ObjObjectNames.ObjectAsGroup == Instance.ExportObjectNames)
            Instance.ExportGroupNameLayerNames = FileObjWriteOptions.ObjGroupNames.NoGroups;
        }
        else if (opt_group_layer_idx == opt.Index)
          Instance.ExportGroupNameLayerNames = (FileObjWriteOptions.ObjGroupNames)opt.CurrentListOptionIndex;
        else if (opt_material_idx == opt.Index)
          Instance.ExportMaterialDefinitions = toggle_materials.CurrentValue;
        else if (opt_display_color_material_idx == opt.Index)
          Instance.UseDisplayColorForMaterial = toggle_display_color_for_material.CurrentValue;
        else if (opt_mtlname_whitespace_idx == opt.Index)
          Instance.UnderbarMaterialNames = toggle_material_name_whitespace.CurrentValue;
        else if (opt_yup_idx == opt.Index)
          Instance.MapZtoY = toggle_yup.CurrentValue;
        else if (opt_welding_idx == opt.Index)
          Instance.VertexWelding = (FileObjWriteOptions.VertexWelding)opt.CurrentListOptionIndex;
        else if (opt_subd_meshing_idx == opt.Index)
          Instance.SubDMeshing = (FileObjWriteOptions.SubDMeshing)opt.CurrentListOptionIndex;
        else if (opt_subd_level_idx == opt.Index)
          Instance.SubDSurfaceMeshingDensity = RhinoMath.Clamp(subD_level.CurrentValue, 1, 5);
        else if (opt_sortby_group_idx == opt.Index)
          Instance.SortObjGroups = toggle_sortby_group.CurrentValue;
        else if (opt_merge_nested_idx == opt.Index)
          Instance.MergeNestedGroupingNames = toggle_merge_nested_groups.CurrentValue;
        else if (eol_idx == opt.Index)
          Instance.EolType = (FileObjWriteOptions.AsciiEol)opt.CurrentListOptionIndex;
        else if (opt_precision_idx == opt.Index)
          Instance.SignificantDigits = precision.CurrentValue;
        else if (opt_wrap_idx == opt.Index)
          Instance.WrapLongLines = toggle_wrap.CurrentValue;
        else if (opt_tcs_idx == opt.Index)
          Instance.ExportTcs = toggle_tcs.CurrentValue;
        else if (opt_open_meshes_idx == opt.Index)
          Instance.ExportOpenMeshes = toggle_open_meshes.CurrentValue;
        else if (opt_use_render_idx == opt.Index)
          Instance.UseRenderMeshes = toggle_render_meshes.CurrentValue;
        else if (opt_normals_idx == opt.Index)
          Instance.ExportNormals = toggle_normals.CurrentValue;
        else if (opt_vcs_idx == opt.Index)
          Instance.ExportVcs = toggle_vcs.CurrentValue;
        else if (opt_vcs_format_idx == opt.Index)
          Instance.VcsFormat = toggle_vcsformats.CurrentValue ? 1 : 0;
        else if (opt_ngon_mode_idx == opt.Index)
          Instance.NgonMode = (FileObjWriteOptions.NGons)opt.CurrentListOptionIndex;
        else if (opt_ngon_min_count_idx == opt.Index)
          Instance.MinFaceCount = ngon_min_count.CurrentValue;
        else if (opt_unwelded_edges_idx == opt.Index)
          Instance.IncludeUnweldedEdges = toggle_include_unwelded_edges.CurrentValue;
        else if (opt_cull_unnecessary_vertexes_idx == opt.Index)
          Instance.CullUnnecessaryVertexes = toggle_cull_unnecessary_vertexes.CurrentValue;
        else if (opt_export_triangle_meshing_idx == opt.Index)
          Instance.ExportAsTriangles = toggle_export_triangle_meshes.CurrentValue;
      }


      // Each setting was stored as its option was picked, so nothing remains to save here.
      return Result.Success;
    }

    /// <summary>
    /// Rhino's write entry point. Headless documents skip all UI; otherwise RunUi runs, and any
    /// result other than Success cancels the write before FileObj.Write is called. The stored
    /// settings then become a FileObjWriteOptions that is passed to FileObj.Write.
    /// </summary>
    protected override WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options)
    {
      if (!doc.IsHeadless)
      {
        // SuppressDialogBoxes is passed as bScripted, so an export with dialog boxes suppressed
        // prompts on the command line instead of showing the dialog.
        if (Result.Success != RunUi(options.SuppressDialogBoxes))
        {
          return WriteFileResult.Cancel;
        }
      }

      var objOptions = GetOptions(options);
      // Meshing parameters, the simple-dialog flag and the SubD density are placed on the options
      // object here, and the first two are read back after the write.
      objOptions.MeshParameters = ExportObjPlugIn.Instance.MeshingParameters;
      objOptions.UseSimpleDialog = ExportObjPlugIn.Instance.UseSimpleMeshDialog;
      objOptions.SubDSurfaceMeshingDensity = ExportObjPlugIn.Instance.SubDSurfaceMeshingDensity;
      var rc = FileObj.Write(filename, doc, objOptions);

      // Unless the write was cancelled, the meshing parameters and dialog mode that objOptions
      // holds after FileObj.Write are persisted for the next export.
      if (WriteFileResult.Cancel != rc)
      {
        ExportObjPlugIn.Instance.MeshingParameters = objOptions.MeshParameters;
        ExportObjPlugIn.Instance.UseSimpleMeshDialog = objOptions.UseSimpleDialog;
      }
      return rc;
    }

    /// <summary>
    /// Copies each persisted property into a new FileObjWriteOptions built from Rhino's write
    /// options. A few targets have different names, for example VertexWelding goes to MeshType and
    /// MinFaceCount to MinNgonFaceCount.
    /// </summary>
    private FileObjWriteOptions GetOptions(FileWriteOptions options)
    {
      var rc = new FileObjWriteOptions(options)
      {
        ObjectType = ObjectType,
        TrimCurveType = TrimCurveType,

        EolType = EolType,
        MapZtoY = MapZtoY,

        MeshType = VertexWelding,
        PolylineType = PolylineType,
        SubDMeshType = SubDMeshing,

        ExportMaterialDefinitions = ExportMaterialDefinitions,
        UseDisplayColorForMaterial = UseDisplayColorForMaterial,

        ExportTcs = ExportTcs,
        ExportOpenMeshes = ExportOpenMeshes,
        UseRenderMeshes = UseRenderMeshes,
        ExportNormals = ExportNormals,
        ExportVcs = ExportVcs,
        VcsFormat = VcsFormat,

        ExportObjectNames = ExportObjectNames,
        ExportGroupNameLayerNames = ExportGroupNameLayerNames,
        MergeNestedGroupingNames = MergeNestedGroupingNames,
        SortObjGroups = SortObjGroups,

        SignificantDigits = SignificantDigits,
        WrapLongLines = WrapLongLines,

        MeshParameters = MeshingParameters,
        NgonMode = NgonMode,
        MinNgonFaceCount = MinFaceCount,
        IncludeUnweldedEdgesInNgons = IncludeUnweldedEdges,
        CullUnnecessaryVertexesInNgons = CullUnnecessaryVertexes,
        UnderbarMaterialNames = UnderbarMaterialNames,
        ExportAsTriangles = ExportAsTriangles
      };

      // On macOS the destination path from the write options is also passed on as
      // ActualFilePathOnMac.
      if (Rhino.Runtime.HostUtils.RunningOnOSX)
      {
        rc.ActualFilePathOnMac = options.DestinationFileName;
      }

      return rc;
    }
  }
}
