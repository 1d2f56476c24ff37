/*
 * Exports the active Rhino document to IGES files with the extensions igs or iges, passing the
 * actual file writing to native code through UnsafeNativeMethods.WriteIGESFile. Before each write,
 * UI gathers header details and the export type in one of three ways: from a script's options
 * dictionary, from a loop of Eto dialogs, or from a command-line prompt. The dialogs and the
 * prompt keep their values in the plug-in's Settings and in a lazily built IgesOptionTable of
 * named export types. Header values go to the native side through IgesHeaderSetDetails, and the
 * chosen export type is written back to Settings. DialogUI switches between the detailed, simple
 * and edit-types dialogs using the IgesDialogResult that each one returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.FileIO;
using Rhino.Runtime;
using Rhino.UI;

namespace export_IGES
{
    /// <summary>
    /// Rhino calls AddFileTypes to list the format, WriteFile for each export, and
    /// DisplayOptionsDialog for the options button. The nested dialog classes reach shared state
    /// (Settings, OptionsTable, the Units and IgesStringType properties) through the static
    /// Instance rather than a passed reference.
    /// </summary>
    public class ExportIgesPlugIn : FileExportPlugIn
    {
        public ExportIgesPlugIn()
        {
            // Instance is assigned only here, so every nested dialog and every UI path that reads
            // Instance.Settings depends on this constructor having run first. If a second object
            // were constructed, Instance would point to it.
            Instance = this;
        }

        protected override void ResetMessageBoxes()
        {
            // Clearing DontShowDialog brings back the dialogs that UI, ShowDetailedDialog and
            // ShowSimpleDialog otherwise skip. With the flag true, and outside a command, UI uses
            // the command-line prompt, and the Show methods return Success without opening a
            // window.
            Settings.SetBool("DontShowDialog", false);
        }

        /// <summary>
        /// The setter is private and is called only from the constructor, so after construction the
        /// value changes only if another instance is constructed.
        /// </summary>
        public static ExportIgesPlugIn Instance { get; private set; }

        /// <summary>
        /// Tells the plug-in what kind of files it can export
        /// </summary>
        protected override FileTypeList AddFileTypes(FileWriteOptions options)
        {
            // One entry is registered for both the igs and iges extensions, so the index that
            // Rhino later passes to WriteFile can only refer to this entry, and WriteFile does not
            // read it.
            var rc = new FileTypeList();
            rc.AddFileType(Localization.LocalizeString("IGES (*.igs)", 1), "igs", "iges", true);
            return rc;
        }

        /// <summary>
        /// Gives the effective IGES unit system. It starts from docUnits, replaces that with a
        /// stored "Units" integer if one exists, then forces the result into Microns..Miles. For
        /// example, a stored 4 becomes Meters. A stored 0 (None) or 11 (CustomUnits) falls back to
        /// Millimeters, so callers can always compute a dropdown index as value - 1.
        /// </summary>
        UnitSystem Units
        {
            get
            {
                // docUnits is only the fallback for when no "Units" setting exists yet. WriteFile
                // sets it from the model before any UI runs. Before the first WriteFile it keeps
                // its field default of Millimeters.
                var units = docUnits;

                int s_units;
                if (Instance.Settings.TryGetInteger("Units", out s_units))
                {
                    // The stored int is narrowed to byte before the enum cast. Under C#'s default
                    // unchecked conversion, values above 255 wrap, for example 258 becomes 2,
                    // before the range check below sees them.
                    units = (UnitSystem)((byte)s_units);
                }
                // The upper bound is exclusive, so CustomUnits and anything above it are rejected.
                // The lower bound rejects None. Both cases return Millimeters instead of a value
                // that UnitsList and GetUnitSystemNameList have no entry for.
                if (units < UnitSystem.Microns || units >= UnitSystem.CustomUnits)
                {
                    units = UnitSystem.Millimeters;
                }

                return units;
            }
            set
            {
                // The raw integer is stored without validation. Invalid values are only corrected
                // by the getter's range check when read.
                Instance.Settings.SetInteger("Units", (int)value);
            }
        }

        /// <summary>
        /// Index of the IGES string encoding. In StringsList and in CommandLineUI's StringType
        /// option, 0 is Unicode and 1 is BIG5. It defaults to 0 when nothing is stored, and the
        /// dialogs use it directly as a SelectedIndex.
        /// </summary>
        int IgesStringType
        {
            get
            {
                // No range check is applied here. A stored value outside 0..1 goes unchanged into
                // StringList.SelectedIndex and into IgesHeaderSetDetails.
                return Instance.Settings.GetInteger("IgesStringType", 0);
            }
            set
            {
                Instance.Settings.SetInteger("IgesStringType", value);
            }
        }

        /// <summary>
        /// Saves the document's units, optionally runs UI to collect settings, then hands the
        /// document and the write options to the native IGES writer. The UI's Result is mapped to
        /// WriteFileResult: Cancel becomes Cancel, and any other non-success becomes Failure,
        /// before any file is written.
        /// </summary>
        protected override WriteFileResult WriteFile(string filename, int index, RhinoDoc doc, FileWriteOptions options)
        {
            // This must come before UI, because the Units getter falls back to docUnits when no
            // "Units" setting exists. Moving it after UI would show the previous document's units,
            // or Millimeters, in the dialogs.
            docUnits = doc.ModelUnitSystem;
            // Show the UI if we are getting options in the plug-in
            if (!doc.IsHeadless || (options.OptionsDictionary.Count > 0))
            {
                // Passing false for bInCommand lets the user's DontShowDialog choice and the
                // SuppressDialogBoxes flag choose between dialogs and the command line. A headless
                // document with an empty options dictionary skips UI entirely and writes straight
                // away.
                var result = UI(options, false);
                if (result == Result.Cancel) return WriteFileResult.Cancel;
                if (result != Result.Success) return WriteFileResult.Failure;
            }

            // The native writer receives the document pointer and the file-write options pointer.
            // Its boolean return is the only success signal the plug-in reports.
            var rc = UnsafeNativeMethods.WriteIGESFile(filename, Interop.NativeRhinoDocPointer(doc), Interop.FileWriteOptionsConstPointer(options));
            return rc ? WriteFileResult.Success : WriteFileResult.Failure;
        }

        /// <summary>
        /// Backing field for OptionsTable. It stays null until the first read and is then kept for
        /// the life of the plug-in object.
        /// </summary>
        IgesOptionTable m_options_table;
        /// <summary>
        /// Builds the table of named export types on first use. A default entry with the localized
        /// default name is added first, then ReadFromSettings is applied to that table, so stored
        /// data always lands on a table that already holds the default at index 0. Later reads
        /// return the same cached table, and UI saves it back with WriteToSettings.
        /// </summary>
        public IgesOptionTable OptionsTable
        {
            get
            {
                if (m_options_table == null)
                {
                    m_options_table = new IgesOptionTable();

                    IgesOptions default_option = new IgesOptions();
                    default_option.Name = IgesOptions.LocalizedDefaultName();
                    m_options_table.Add(default_option);

                    m_options_table.ReadFromSettings(Settings);
                }

                return m_options_table;
            }
        }

        /// <summary>
        /// Opens the per-type details dialog modally over Rhino's main window, at its remembered
        /// position. The result is Success only when the user presses OK, because the dialog starts
        /// with Result.Cancel. Edit-types callers only store the edited entry on Success.
        /// </summary>
        public Result ShowEditTypeDetailsDialog(ref IgesOptions options)
        {
            var dlg = new ExportIgesEditTypeDetailsDialog(ref options);
            dlg.RestorePosition();
            return dlg.ShowModal(RhinoEtoApp.MainWindow);
        }

        /// <summary>
        /// Rhino's options button calls this. Passing true for bInCommand forces the dialogs to
        /// appear even when DontShowDialog is set. The Result is discarded, and unlike UI this path
        /// does not call IgesHeaderSetDetails or WriteToSettings itself.
        /// </summary>
        protected override void DisplayOptionsDialog(IntPtr parent, string description, string extension)
        {
            DialogUI(parent, true);
        }

        /// <summary>
        /// Edits the values of one IgesOptions across three tabs. The constructor fills every
        /// control from m_options while building the tabs, and OnOk copies the controls back into
        /// m_options before closing with Success.
        /// </summary>
        class ExportIgesEditTypeDetailsDialog : Eto.Forms.Dialog<Result>
        {
            /// <summary>
            /// The options object whose values the controls start from and which OnOk overwrites.
            /// The dialog never replaces this reference.
            /// </summary>
            readonly IgesOptions m_options;
            readonly TextBox m_name_edit;
            readonly DropDown m_version_control;
            readonly DropDown m_text_type_control;
            readonly TextBox m_scale_edit;
            readonly DropDown m_points_control;
            readonly DropDown m_crv_degree_control;
            readonly CheckBox m_crv_composite_check;
            readonly CheckBox m_crv_simple_check;
            readonly CheckBox m_crv_rational_check;
            readonly CheckBox m_crv_clamp_check;
            readonly CheckBox m_crv_nonplanar_check;
            readonly DropDown m_surfaces_control;
            readonly DropDown m_polysurfaces_control;
            readonly DropDown m_solids_control;
            readonly DropDown m_srf_degree_control;
            readonly CheckBox m_srf_simple_check;
            readonly CheckBox m_srf_rational_check;
            readonly CheckBox m_srf_clamp_check;
            readonly CheckBox m_srf_closed_check;
            readonly CheckBox m_srf_bipolar_check;

            /// <summary>
            /// All controls are created before m_options is assigned and before the tab builders
            /// run. GeneralTab, CurveTab and SurfaceTab fill these readonly fields, so both must
            /// exist first. The ref parameter is only read here.
            /// </summary>
            public ExportIgesEditTypeDetailsDialog(ref IgesOptions inputOptions)
            {
                m_name_edit = new TextBox();
                m_version_control = new DropDown();
                m_text_type_control = new DropDown();
                m_scale_edit = new TextBox();
                m_points_control = new DropDown();
                m_crv_degree_control = new DropDown();
                m_crv_composite_check = new CheckBox();
                m_crv_simple_check = new CheckBox();
                m_crv_rational_check = new CheckBox();
                m_crv_clamp_check = new CheckBox();
                m_crv_nonplanar_check = new CheckBox();
                m_surfaces_control = new DropDown();
                m_polysurfaces_control = new DropDown();
                m_solids_control = new DropDown();
                m_srf_degree_control = new DropDown();
                m_srf_simple_check = new CheckBox();
                m_srf_rational_check = new CheckBox();
                m_srf_clamp_check = new CheckBox();
                m_srf_closed_check = new CheckBox();
                m_srf_bipolar_check = new CheckBox();

                // Must be set before GeneralTab, CurveTab and SurfaceTab run, since all three read
                // their initial values from m_options. The title also includes m_options.Name.
                m_options = inputOptions;
                Title = string.Format(Localization.LocalizeString("IGES Type Details - {0}", 43), m_options.Name);
                Resizable = false;
                // Starting at Cancel means closing the window by any route other than OK,
                // including the title-bar close, returns Cancel to ShowEditTypeDetailsDialog.
                Result = Result.Cancel;
                this.UseRhinoStyle();


                var tabControl = new TabControl();
                tabControl.Pages.Add(new TabPage { Text = Localization.LocalizeString("General", 44), Content = GeneralTab() });
                tabControl.Pages.Add(new TabPage { Text = Localization.LocalizeString("Points and Curves", 45), Content = CurveTab() });
                tabControl.Pages.Add(new TabPage { Text = Localization.LocalizeString("Surfaces", 46), Content = SurfaceTab() });

                var content = new TableLayout
                {
                    Spacing = new Size(5, 5),
                    Rows = { tabControl }
                };

                var okButton = new Button { Text = Localization.LocalizeString("OK", 47) };
                DefaultButton = okButton;
                // OK goes through OnOk, which copies every control into m_options. Cancel closes
                // directly, so no values are written back.
                DefaultButton.Click += (sender, e) => OnOk(Result.Success);

                var cancelButton = new Button { Text = Localization.LocalizeString("Cancel", 49) };
                AbortButton = cancelButton;
                AbortButton.Click += (sender, e) => Close(Result.Cancel);

                var helpButton = new Button { Text = Localization.LocalizeString("Help", 50) };
                helpButton.Click += (sender, e) => CallForHelp();

                // On Windows the order is OK, Cancel, Help. On other platforms the row is rebuilt
                // as Cancel then OK, and the Help button is not placed at all. The leading null
                // cell takes up the spare width so the buttons sit on the right.
                var buttons = new TableRow(null, DefaultButton, AbortButton, helpButton);
                if (!HostUtils.RunningOnWindows)
                    buttons = new TableRow(null, AbortButton, DefaultButton);

                var buttonsTableLayout = new TableLayout {Spacing = new Size(5, 5), Rows = {buttons}};

                // The two null rows are empty spacer rows between the tabs and the button row.
                Content = new TableLayout
                {
                    Padding = new Padding(10),
                    Spacing = new Size(5, 5),
                    Rows = { content, null, null, buttonsTableLayout }
                };

            }

            /// <summary>
            /// Fills the General tab. Each dropdown item's key is an enum member name from
            /// ToString, and its text is what the user sees. The current value is selected by
            /// comparing keys with the option's ToString. If no key matches, nothing is selected;
            /// OnOk's Enum.TryParse then fails on the null SelectedKey and the old value is kept.
            /// </summary>
            Eto.Forms.Control GeneralTab()
            {
                var rc = new Panel();

                m_name_edit.Text = m_options.Name;
                // Example: with IgesVersion set to Igv53, the loop below matches the key "Igv53"
                // and selects the item shown as "5.3".
                m_version_control.Items.Add("5.2", IgesOptions.IgeswVersion.Igv52.ToString());
                m_version_control.Items.Add("5.3", IgesOptions.IgeswVersion.Igv53.ToString());
                foreach (var item in m_version_control.Items)
                {
                    if (item.Key == m_options.IgesVersion.ToString())
                    {
                        m_version_control.SelectedKey = item.Key;
                        break;
                    }
                }
                m_text_type_control.Items.Add("Windows (CRLF)", IgesOptions.Eol.Crlf.ToString());
                m_text_type_control.Items.Add("Mac OS X, Unix (LF)", IgesOptions.Eol.Lf.ToString());
                m_text_type_control.Items.Add("Mac OS 9 (CR)", IgesOptions.Eol.Cr.ToString());
                foreach (var item in m_text_type_control.Items)
                {
                    if (item.Key == m_options.EolType.ToString())
                    {
                        m_text_type_control.SelectedKey = item.Key;
                        break;
                    }
                }
                // Formatting with the invariant culture matches OnOk's invariant parse. A scale of
                // 1.5 is shown as "1.5" even under a comma-decimal locale, and is read back
                // unchanged.
                m_scale_edit.Text = m_options.Scale.ToString(System.Globalization.CultureInfo.InvariantCulture);

                // Labels are left-aligned on Windows and right-aligned elsewhere, so they line up
                // with their controls in the second column.
                rc.Content = new TableLayout
                {
                    Spacing = new Size(5, 5),
                    Rows =
                    {
                        new TableRow(new TableCell{Control=new Label{Text=Localization.LocalizeString("Name:", 51), TextAlignment=HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_name_edit),
                        new TableRow(new TableCell{Control=new Label{Text=Localization.LocalizeString("IGES Version:", 52), TextAlignment=HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_version_control),
                        new TableRow(new TableCell{Control=new Label{Text=Localization.LocalizeString("Text file type:", 53), TextAlignment=HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_text_type_control),
                        new TableRow(new TableCell{Control=new Label{Text=Localization.LocalizeString("Scale:", 54), TextAlignment=HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_scale_edit),
                    }
                };

                return rc;
            }

            /// <summary>
            /// Fills the Points and Curves tab. It uses the same key-matching selection as
            /// GeneralTab for the point-entity and maximum-degree dropdowns, and sets each checkbox
            /// from its IgesOptions flag.
            /// </summary>
            Eto.Forms.Control CurveTab()
            {
                var rc = new Panel();

                m_points_control.Items.Add(Localization.LocalizeString("116 (Separate points)", 55), IgesOptions.PointObjects.PoSeparate.ToString());
                m_points_control.Items.Add(Localization.LocalizeString("106-2 (Layer point sets)", 56), IgesOptions.PointObjects.PoSets.ToString());
                foreach (var item in m_points_control.Items)
                {
                    if (item.Key == m_options.PointType.ToString())
                    {
                        m_points_control.SelectedKey = item.Key;
                        break;
                    }
                }

                // The same three MaxDegree keys are used again in SurfaceTab, so the curve and
                // surface degree limits are separate settings that share one enum.
                m_crv_degree_control.Items.Add(Localization.LocalizeString("No limit", 57), IgesOptions.MaxDegree.MdNoLimit.ToString());
                m_crv_degree_control.Items.Add("3", IgesOptions.MaxDegree.Md3.ToString());
                m_crv_degree_control.Items.Add("5", IgesOptions.MaxDegree.Md5.ToString());
                foreach (var item in m_crv_degree_control.Items)
                {
                    if (item.Key == m_options.CurveMaxDegree.ToString())
                    {
                        m_crv_degree_control.SelectedKey = item.Key;
                        break;
                    }
                }

                // Checkbox states come directly from m_options. OnOk reads them back with
                // GetValueOrDefault, so a null (indeterminate) state would be saved as false.
                m_crv_composite_check.Text = Localization.LocalizeString("Composite curves as single B-spline", 60);
                m_crv_composite_check.Checked = m_options.CompositeCurvesAsSingleBsplines;
                m_crv_simple_check.Text = Localization.LocalizeString("Use simple entities when possible", 61);
                m_crv_simple_check.Checked = m_options.SimplifyCurves;
                m_crv_rational_check.Text = Localization.LocalizeString("Fit rational curves", 62);
                m_crv_rational_check.Checked = m_options.FitRationalCurves;
                m_crv_clamp_check.Text = Localization.LocalizeString("Clamp end knots", 63);
                m_crv_clamp_check.Checked = m_options.ClampCurveEndKnots;
                m_crv_nonplanar_check.Text = Localization.LocalizeString("Export unit normal for non planar curves", 158 );
                m_crv_nonplanar_check.Checked = m_options.WriteNonPlanarUnitNormal;

                // The Windows layout nests the label-dropdown pairs in an inner table so the
                // checkboxes below span the full width. The other branch puts the checkboxes in
                // the second column and does not place m_crv_nonplanar_check. On those platforms
                // that box keeps the value loaded from m_options, and OnOk writes it back
                // unchanged.
                if (HostUtils.RunningOnWindows)
                {
                    var pointsTableLayout = new TableLayout
                    {
                        Rows =
                        {
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Point objects:", 58), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_points_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Max degree:", 59), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_crv_degree_control)
                        }
                    };

                    rc.Content = new TableLayout
                    {
                        Spacing = new Size(5, 5),
                        Rows =
                        {
                            new TableRow(pointsTableLayout),
                            null, null,
                            new TableRow(m_crv_composite_check),
                            new TableRow(m_crv_simple_check),
                            new TableRow(m_crv_rational_check),
                            new TableRow(m_crv_clamp_check),
                            new TableRow(m_crv_nonplanar_check)
                        }
                    };
                }
                else
                {
                    rc.Content = new TableLayout
                    {
                        Spacing = new Size(5, 5),
                        Rows =
                        {
                            new TableRow(
                                new TableCell {Control = new Label {Text = Localization.LocalizeString("Point objects:", 58), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}},
                                m_points_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Max degree:", 59), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_crv_degree_control),
                            null, null,
                            new TableRow(null, m_crv_composite_check),
                            new TableRow(null, m_crv_simple_check),
                            new TableRow(null, m_crv_rational_check),
                            new TableRow(null, m_crv_clamp_check),
                        }
                    };
                }

                return rc;
            }

            /// <summary>
            /// Fills the Surfaces tab. It uses the same key-matching selection as the other tabs
            /// for the surface, polysurface, solid and maximum-degree dropdowns. Both platform
            /// layouts include all five surface checkboxes.
            /// </summary>
            Eto.Forms.Control SurfaceTab()
            {
                var rc = new Panel();

                // The keys are Surfaces enum names. The texts "143" and "144" are shown as typed,
                // and the 128 option's text is localized.
                m_surfaces_control.Items.Add("143", IgesOptions.Surfaces.Srf143.ToString());
                m_surfaces_control.Items.Add("144", IgesOptions.Surfaces.Srf144.ToString());
                m_surfaces_control.Items.Add(Localization.LocalizeString("128 + 3D Trim curves", 64), IgesOptions.Surfaces.Srf128.ToString());
                foreach (var item in m_surfaces_control.Items)
                {
                    if (item.Key == m_options.SurfaceType.ToString())
                    {
                        m_surfaces_control.SelectedKey = item.Key;
                        break;
                    }
                }

                m_polysurfaces_control.Items.Add(Localization.LocalizeString("Separate surfaces", 65), IgesOptions.PolySurfaces.PsrfSeparate.ToString());
                m_polysurfaces_control.Items.Add(Localization.LocalizeString("402-7 (Unordered group)", 66), IgesOptions.PolySurfaces.PsrfUnorderedGroup.ToString());
                foreach (var item in m_polysurfaces_control.Items)
                {
                    if (item.Key == m_options.PolySurfaceType.ToString())
                    {
                        m_polysurfaces_control.SelectedKey = item.Key;
                        break;
                    }
                }

                // Solid export has four choices, which OnOk accepts through the same TryParse and
                // IsDefined check as the other dropdowns.
                m_solids_control.Items.Add(Localization.LocalizeString("Separate surfaces", 67), IgesOptions.Solids.SldSeparate.ToString());
                m_solids_control.Items.Add("184", IgesOptions.Solids.Sld184.ToString());
                m_solids_control.Items.Add(Localization.LocalizeString("186 (Manifold Brep)", 68), IgesOptions.Solids.SldManifoldBRep.ToString());
                m_solids_control.Items.Add(Localization.LocalizeString("402-7 (Unordered group)", 69), IgesOptions.Solids.SldUnorderedGroup.ToString());
                foreach (var item in m_solids_control.Items)
                {
                    if (item.Key == m_options.SolidType.ToString())
                    {
                        m_solids_control.SelectedKey = item.Key;
                        break;
                    }
                }

                m_srf_degree_control.Items.Add(Localization.LocalizeString("No limit", 70), IgesOptions.MaxDegree.MdNoLimit.ToString());
                m_srf_degree_control.Items.Add("3", IgesOptions.MaxDegree.Md3.ToString());
                m_srf_degree_control.Items.Add("5", IgesOptions.MaxDegree.Md5.ToString());
                foreach (var item in m_srf_degree_control.Items)
                {
                    if (item.Key == m_options.MaxSurfaceDegree.ToString())
                    {
                        m_srf_degree_control.SelectedKey = item.Key;
                        break;
                    }
                }

                m_srf_simple_check.Text = Localization.LocalizeString("Use simple entities when possible", 71);
                m_srf_simple_check.Checked = m_options.SimplifySurfaces;
                m_srf_rational_check.Text = Localization.LocalizeString("Fit rational surfaces", 72);
                m_srf_rational_check.Checked = m_options.FitRationalSurfaces;
                m_srf_clamp_check.Text = Localization.LocalizeString("Clamp end knots", 73);
                m_srf_clamp_check.Checked = m_options.ClampSurfaceEndKnots;
                m_srf_closed_check.Text = Localization.LocalizeString("Split closed surfaces", 74);
                m_srf_closed_check.Checked = m_options.SplitClosedSurfaces;
                m_srf_bipolar_check.Text = Localization.LocalizeString("Split bipolar surfaces", 75);
                m_srf_bipolar_check.Checked = m_options.SplitBiPolarSurfaces;

                // As in CurveTab, Windows nests the dropdown rows in an inner table, while other
                // platforms use one table with the checkboxes in the second column.
                if (HostUtils.RunningOnWindows)
                {
                    var exportTypesTableLayout = new TableLayout
                    {
                        Rows =
                        {
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Solids:", 76), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_solids_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Polysurfaces:", 77), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_polysurfaces_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Surfaces:", 78), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_surfaces_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Max degree:", 79), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_srf_degree_control)
                        }
                    };

                    rc.Content = new TableLayout
                    {
                        Spacing = new Size(5, 5),
                        Rows =
                        {
                            new TableRow(exportTypesTableLayout),
                            null, null,
                            new TableRow(m_srf_simple_check),
                            new TableRow(m_srf_rational_check),
                            new TableRow(m_srf_clamp_check),
                            new TableRow(m_srf_closed_check),
                            new TableRow(m_srf_bipolar_check),
                        }
                    };
                }
                else
                {
                    rc.Content = new TableLayout
                    {
                        Spacing = new Size(5, 5),
                        Rows =
                        {
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Solids:", 76), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_solids_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Polysurfaces:", 77), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_polysurfaces_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Surfaces:", 78), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_surfaces_control),
                            new TableRow(new TableCell {Control = new Label {Text = Localization.LocalizeString("Max degree:", 79), TextAlignment = HostUtils.RunningOnWindows ? TextAlignment.Left : TextAlignment.Right}}, m_srf_degree_control),
                            null, null,
                            new TableRow(null, m_srf_simple_check),
                            new TableRow(null, m_srf_rational_check),
                            new TableRow(null, m_srf_clamp_check),
                            new TableRow(null, m_srf_closed_check),
                            new TableRow(null, m_srf_bipolar_check),
                        }
                    };
                }

                return rc;
            }

            void CallForHelp()
            {
                // All three dialogs in this file call the same native help entry point for their
                // Help button.
                UnsafeNativeMethods.CallIgesHelp();
            }

            /// <summary>
            /// Runs for OK only. It saves the window position, writes every control back into
            /// m_options, then closes with the given result. A dropdown with no valid selection, or
            /// scale text that does not parse, leaves that member of m_options as it was.
            /// </summary>
            void OnOk(Result result)
            {
                this.SavePosition();

                // The name is taken exactly as typed, including an empty string. Nothing here
                // checks it against names already in the table.
                m_options.Name = m_name_edit.Text;
                // Enum.TryParse accepts both names and numeric strings. IsDefined rejects numbers
                // that name no member, such as "7", so only a real IgeswVersion value is stored.
                // The usual input is the key "Igv52" or "Igv53" set in GeneralTab.
                IgesOptions.IgeswVersion enumIgesVersion;
                if (Enum.TryParse(m_version_control.SelectedKey, out enumIgesVersion) &&
                    Enum.IsDefined(typeof(IgesOptions.IgeswVersion), enumIgesVersion))
                {
                    m_options.IgesVersion = enumIgesVersion;
                }
                IgesOptions.Eol enumEolVersion;
                if (Enum.TryParse(m_text_type_control.SelectedKey, out enumEolVersion) && Enum.IsDefined(typeof(IgesOptions.Eol), enumEolVersion))
                {
                    m_options.EolType = enumEolVersion;
                }
                double modelScale;
                // NumberStyles.Float with the invariant culture accepts "2.5" and "1e3" (giving
                // 1000) but rejects "1,5" and "abc". Rejected text leaves Scale unchanged. Zero
                // and negative numbers parse and are stored as given.
                if (double.TryParse(m_scale_edit.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out modelScale))
                {
                    m_options.Scale = modelScale;
                }
                IgesOptions.PointObjects enumPoints;
                if (Enum.TryParse(m_points_control.SelectedKey, out enumPoints) && Enum.IsDefined(typeof(IgesOptions.PointObjects), enumPoints))
                {
                    m_options.PointType = enumPoints;
                }
                IgesOptions.MaxDegree enumCurveDegree;
                if (Enum.TryParse(m_crv_degree_control.SelectedKey, out enumCurveDegree) && Enum.IsDefined(typeof(IgesOptions.MaxDegree), enumCurveDegree))
                {
                    m_options.CurveMaxDegree = enumCurveDegree;
                }
                // GetValueOrDefault turns a null (indeterminate) checkbox state into false for
                // each flag.
                m_options.CompositeCurvesAsSingleBsplines = m_crv_composite_check.Checked.GetValueOrDefault();
                m_options.SimplifyCurves = m_crv_simple_check.Checked.GetValueOrDefault();
                m_options.FitRationalCurves = m_crv_rational_check.Checked.GetValueOrDefault();
                m_options.ClampCurveEndKnots = m_crv_clamp_check.Checked.GetValueOrDefault();
                m_options.WriteNonPlanarUnitNormal = m_crv_nonplanar_check.Checked.GetValueOrDefault();
                IgesOptions.Surfaces enumSurfaceType;
                if (Enum.TryParse(m_surfaces_control.SelectedKey, out enumSurfaceType) && Enum.IsDefined(typeof(IgesOptions.Surfaces), enumSurfaceType))
                {
                    m_options.SurfaceType = enumSurfaceType;
                }
                IgesOptions.PolySurfaces enumPolySurfaceType;
                if (Enum.TryParse(m_polysurfaces_control.SelectedKey, out enumPolySurfaceType) && Enum.IsDefined(typeof(IgesOptions.PolySurfaces), enumPolySurfaceType))
                {
                    m_options.PolySurfaceType = enumPolySurfaceType;
                }
                IgesOptions.Solids enumSolidType;
                if (Enum.TryParse(m_solids_control.SelectedKey, out enumSolidType) && Enum.IsDefined(typeof(IgesOptions.Solids), enumSolidType))
                {
                    m_options.SolidType = enumSolidType;
                }
                IgesOptions.MaxDegree enumSurfaceDegreeType;
                if (Enum.TryParse(m_srf_degree_control.SelectedKey, out enumSurfaceDegreeType) && Enum.IsDefined(typeof(IgesOptions.MaxDegree), enumSurfaceDegreeType))
                {
                    m_options.MaxSurfaceDegree = enumSurfaceDegreeType;
                }
                m_options.SimplifySurfaces = m_srf_simple_check.Checked.GetValueOrDefault();
                m_options.FitRationalSurfaces = m_srf_rational_check.Checked.GetValueOrDefault();
                m_options.ClampSurfaceEndKnots = m_srf_clamp_check.Checked.GetValueOrDefault();
                m_options.SplitClosedSurfaces = m_srf_closed_check.Checked.GetValueOrDefault();
                m_options.SplitBiPolarSurfaces = m_srf_bipolar_check.Checked.GetValueOrDefault();

                // Closing with the passed result (Success from the OK handler) lets
                // ShowEditTypeDetailsDialog's caller decide whether to store the edited entry.
                Close(result);
            }
        }

        /// <summary>
        /// The document's model units, set at the start of each WriteFile. The Units getter uses it
        /// only when no "Units" setting is stored.
        /// </summary>
        Rhino.UnitSystem docUnits = Rhino.UnitSystem.Millimeters;
        /// <summary>
        /// Collects export settings before a write. A non-empty options dictionary is handled by
        /// GetDictionaryOptions alone. Otherwise dialogs run when dialogs are not suppressed and
        /// DontShowDialog is false, or when bInCommand is true; in all other cases the command-line
        /// prompt runs. Header values from Settings are then sent to the native side, and the
        /// options table is saved.
        /// </summary>
        public Result UI(FileWriteOptions options, bool bInCommand)
        {
            Result rc = Result.Success;

            if (0 < options.OptionsDictionary.Count)
            {
                // Scripted path: the dictionary supplies both header and type settings directly.
                // Nothing is read from or written to the plug-in's Settings or OptionsTable here,
                // so a scripted export leaves the interactive defaults as they were.
                GetDictionaryOptions(options.OptionsDictionary);
            }
            else
            {
                // Call up the old command line interface if the
                // "DontShowDialog" was set true and this isn't being called
                // for a command.
                if ((!options.SuppressDialogBoxes && !Instance.Settings.GetBool("DontShowDialog", false)) || bInCommand)
                    rc = DialogUI(IntPtr.Zero, bInCommand);
                else
                    rc = CommandLineUI();

                // Set the new settings
                UnsafeNativeMethods.IgesHeaderSetDetails(Instance.Settings.GetString("Author", ""),
                                                         Instance.Settings.GetString("Organization", ""),
                                                         Instance.Settings.GetString("Sender", ""),
                                                         Instance.Settings.GetString("Receiver", ""),
                                                         (int)Units,
                                                         IgesStringType,
                                                         Instance.Settings.GetDouble("Tolerance", 0.001),
                                                         Instance.Settings.GetBool("NotesInStartSection", true),
                                                         Instance.Settings.GetBool("RenderColorAsIgesColor", false)
                                                        );

                // Save export options to settings
                Instance.OptionsTable.WriteToSettings(Instance.Settings);
            }
            // On the interactive path the header push and WriteToSettings above run whatever rc
            // is, so a cancelled dialog still resends the stored header values and saves the
            // table.
            return rc;
        }

        /// <summary>
        /// Detailed export dialog: type selection, header text fields, tolerance, units, string
        /// encoding and checkboxes. ShowDetailedDialog fills the public controls before ShowModal
        /// and reads units and strings after it. SaveSettings writes the other values to Settings
        /// on every exit except Cancel, and the IgesDialogResult tells DialogUI which dialog to
        /// show next.
        /// </summary>
        class ExportIgesDetailedDialog : Eto.Forms.Dialog<IgesDialogResult>
        {
            /// <summary>
            /// GroupGap is the top padding placed above each group (checkboxes, "don't show" box
            /// and buttons). RowSpacing is the vertical gap between rows within a group.
            /// </summary>
            const int GroupGap = 12;
            const int RowSpacing = 5;
            /// <summary>
            /// These controls are public so ShowDetailedDialog can load them from Settings and the
            /// options table before showing the dialog, and read the units and strings selections
            /// afterwards.
            /// </summary>
            public readonly DropDown OptionsList;
            public readonly DropDown UnitsList;
            public readonly DropDown StringList;
            public readonly CheckBox CheckDontShowDialog;
            public readonly CheckBox CheckNotes;
            public readonly CheckBox CheckRenderColor;
            public readonly TextBox AuthorEdit;
            public readonly TextBox OrganizationEdit;
            public readonly TextBox SendersEdit;
            public readonly TextBox ReceiversEdit;
            public readonly TextBox TolEdit;
            public bool BInCommand;

            public ExportIgesDetailedDialog()
            {
                Title = Localization.LocalizeString("IGES Export Detailed Options", 21);
                Resizable = false;
                // Starting at Cancel means closing the window without a button returns Cancel,
                // which ends DialogUI's loop with Result.Cancel and skips SaveSettings.
                Result = IgesDialogResult.Cancel;
                this.UseRhinoStyle();

                OptionsList = new DropDown();
                // UnitsList fills items in unit order starting at Microns, so ShowDetailedDialog
                // converts between index and value with an offset of one.
                UnitsList = ExportIgesPlugIn.UnitsList();
                StringList = ExportIgesPlugIn.StringsList();
                // Load other controls with text
                
                CheckDontShowDialog = new CheckBox { Text = Localization.LocalizeString("Always use these settings and don't show this dialog again", 22) };

                var editTypesButton = new Button { Text = Localization.LocalizeString("Edit types...", 23) };
                editTypesButton.Click += (sender, e) => EditTypes();

                // Local helpers for the layout below. RowLabel vertically centers a label against
                // its control, and Gap inserts a 2-pixel-high empty row between field groups.
                Label RowLabel(string text)
                {
                    return new Label { Text = text, VerticalAlignment = VerticalAlignment.Center };
                }

                TableRow Gap() => new TableRow(new TableCell(new Panel { Height = 2 }));

                AuthorEdit = new TextBox();
                OrganizationEdit = new TextBox();
                SendersEdit = new TextBox();
                ReceiversEdit = new TextBox();
                // The four header fields share one width, and the tolerance box is narrower, so
                // the label column stays aligned.
                foreach (var box in new[] {AuthorEdit, OrganizationEdit, SendersEdit, ReceiversEdit}) box.Width = 220;
                TolEdit = new TextBox();
                TolEdit.Width = 80;
                CheckNotes = new CheckBox { Text = Localization.LocalizeString("Include Rhino notes in IGES file", 24) };
                CheckRenderColor = new CheckBox { Text = Localization.LocalizeString("Use render color as IGES entity color", 25) };


                var optionsAndUnits = new TableLayout
                {
                    Spacing = new Size(8, RowSpacing),
                    Rows =
                    {
                        new TableRow(RowLabel(Localization.LocalizeString("Export type", 26)),  OptionsList, editTypesButton, null),
                        Gap(),
                        new TableRow(RowLabel(Localization.LocalizeString("Author", 27)), AuthorEdit),
                        new TableRow(RowLabel(Localization.LocalizeString("Organization", 28)), OrganizationEdit),
                        new TableRow(RowLabel(Localization.LocalizeString("Sender's product ID", 29)), SendersEdit),
                        new TableRow(RowLabel(Localization.LocalizeString("Receiver's product ID", 30)), ReceiversEdit),
                        Gap(),
                        new TableRow(RowLabel(Localization.LocalizeString("IGES tolerance", 31)), TolEdit),
                        new TableRow(RowLabel(Localization.LocalizeString("IGES units", 32)), UnitsList),
                        new TableRow(RowLabel(Localization.LocalizeString("IGES strings", 33)), StringList),

                    }
                };

                var layout = new TableLayout
                {
                    Rows =
                    {
                        optionsAndUnits,
                        new TableLayout
                        {
                            Spacing = new Size(0, RowSpacing),
                            Padding = new Padding(0, GroupGap, 0, 0),
                            Rows =
                            {
                                CheckNotes,
                                CheckRenderColor
                            }
                        },
                        new TableLayout
                        {
                            Padding = new Padding(0, GroupGap, 0, 0),
                            Rows = { CheckDontShowDialog }
                        },
                    }
                };

                // The default button reads "OK" on Windows and "Apply" elsewhere. Either way it
                // calls OnOk with Success.
                var ok = HostUtils.RunningOnWindows ? Localization.LocalizeString("OK", 38) : Localization.LocalizeString("Apply", 34);
                var okButton = new Button { Text = ok };
                DefaultButton = okButton;
                DefaultButton.Click += (sender, e) => OnOk(IgesDialogResult.Success);
                var cancelButton = new Button { Text = Localization.LocalizeString("Cancel", 40) };
                AbortButton = cancelButton;
                AbortButton.Click += (sender, e) => Close(IgesDialogResult.Cancel);

                var helpButton = new Button { Text = Localization.LocalizeString("Help", 41) };
                helpButton.Click += (sender, e) => CallForHelp();

                // Despite the variable name, this button switches to the simple dialog through
                // SimpleDialog, which also saves the current settings first.
                var advancedButton = new Button { Text = Localization.LocalizeString("Simple controls...", 35) };
                advancedButton.Click += (sender, e) => SimpleDialog();

                var buttons = new TableRow(
                    null,
                    DefaultButton,
                    AbortButton,
                    helpButton,
                    advancedButton
                );
                // Outside Windows, Help and "Simple controls..." move to the left, a null cell
                // pushes Cancel and the default button to the right, and Help gets the "mac-help"
                // style.
                if (!HostUtils.RunningOnWindows)
                {
                    helpButton.Style = "mac-help";
                    buttons = new TableRow(
                        helpButton,
                        advancedButton,
                        null,
                        AbortButton,
                        DefaultButton);
                }

                var buttonsTableLayout = new TableLayout
                {
                    Spacing = new Size(5, 5),
                    Padding = new Padding(0, GroupGap, 0, 0),
                    Rows = {buttons}
                };

                Content = new TableLayout
                {
                    Padding = new Padding(10),
                    Rows =
                    {
                        layout,
                        buttonsTableLayout
                    }
                };
            }

            /// <summary>
            /// Writes the dialog's values straight to Settings. It runs on OK, on "Simple
            /// controls..." and on "Edit types...", but never on Cancel. Tolerance is stored only
            /// if it parses as an invariant-culture number, so "0,01" or an empty box keeps the
            /// previous tolerance. Units and string type are not saved here; ShowDetailedDialog
            /// saves them after the dialog closes.
            /// </summary>
            void SaveSettings()
            {
                Instance.Settings.SetBool("NotesInStartSection", CheckNotes.Checked.GetValueOrDefault());
                Instance.Settings.SetBool("RenderColorAsIgesColor", CheckRenderColor.Checked.GetValueOrDefault());
                Instance.Settings.SetBool("DontShowDialog", CheckDontShowDialog.Checked.GetValueOrDefault());
                Instance.Settings.SetString("Author", AuthorEdit.Text);
                Instance.Settings.SetString("Organization", OrganizationEdit.Text);
                Instance.Settings.SetString("Sender", SendersEdit.Text);
                Instance.Settings.SetString("Receiver", ReceiversEdit.Text);
                double tolerance;
                if (double.TryParse(TolEdit.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tolerance))
                {
                    Instance.Settings.SetDouble("Tolerance", tolerance);
                }
                // FindOption looks up the selected dropdown entry. -1 means no match, which leaves
                // OptionIndex as it was.
                int new_index = Instance.OptionsTable.FindOption(OptionsList.SelectedKey, false);
                if (-1 != new_index)
                    Instance.OptionsTable.OptionIndex = new_index;

                // CurrentIndex is rewritten on every save, even when the selection did not change,
                // so Settings always matches the table's OptionIndex after this dialog.
                Instance.Settings.SetInteger("CurrentIndex", Instance.OptionsTable.OptionIndex);

            }

            /// <summary>
            /// SavePosition and SaveSettings run before Close, so the stored position and values
            /// are in place before DialogUI opens the next dialog, which reloads its controls from
            /// Settings.
            /// </summary>
            void OnOk(IgesDialogResult result)
            {
                this.SavePosition();
                SaveSettings();
                Close(result);
            }

            /// <summary>
            /// Clears UseDetailedDialog so the next DialogUI call starts with the simple dialog,
            /// then saves and closes with ShowSimpleDialog so the current loop switches to it right
            /// away.
            /// </summary>
            void SimpleDialog()
            {
                Instance.Settings.SetBool("UseDetailedDialog", false);
                OnOk(IgesDialogResult.ShowSimpleDialog);
            }

            /// <summary>
            /// Saving before switching matters here. When the edit-types dialog closes with
            /// ShowDetailedDialog, this dialog is rebuilt from Settings, so unsaved edits to the
            /// header fields would be lost.
            /// </summary>
            void EditTypes()
            {
                OnOk(IgesDialogResult.ShowEditTypesDialog);
            }

            void CallForHelp()
            {
                UnsafeNativeMethods.CallIgesHelp();
            }
        }

        /// <summary>
        /// Builds the units dropdown with one item for each entry of GetUnitSystemNameList, for
        /// UnitSystem values 1 through that count. Item index i therefore stands for value i + 1;
        /// for example, index 1 is Millimeters.
        /// </summary>
        internal static Eto.Forms.DropDown UnitsList()
        {
            var rc = new Eto.Forms.DropDown();
            int count = GetUnitSystemNameList().Length;
            // The loop starts at 1 because value 0 (None) has no entry, which matches the value -
            // 1 and index + 1 conversions used by the Show methods.
            for (int index = 1; index <= count; index++)
            {
                rc.Items.Add(Localization.UnitSystemName((UnitSystem)((byte)index), true, true, false));
            }

            return rc;
        }

        /// <summary>
        /// Item order defines IgesStringType: index 0 is Unicode and index 1 is BIG5. Reordering
        /// these items would change what a stored value means.
        /// </summary>
        internal static Eto.Forms.DropDown StringsList()
        {
            var rc = new Eto.Forms.DropDown();
            rc.Items.Add(Localization.LocalizeString("Unicode", 159));
            rc.Items.Add(Localization.LocalizeString("BIG5", 160));
            return rc;
        }

        /// <summary>
        /// Shows the detailed dialog unless DontShowDialog is set and bInCommand is false. In that
        /// case it returns Success at once, which ends DialogUI's loop without any window. After a
        /// non-Cancel close, the chosen units and string type are saved through the Units and
        /// IgesStringType properties.
        /// </summary>
        public IgesDialogResult ShowDetailedDialog(IntPtr parentHwnd, bool bInCommand)
        {
            // The Success default is what gets returned when the dialog is skipped, so a
            // suppressed dialog counts as accepted.
            IgesDialogResult rc = IgesDialogResult.Success;

            // Bring up the dialog
            if (!Instance.Settings.GetBool("DontShowDialog", false) || bInCommand)
            {
                // A new dialog is built on each call, so controls never carry over between visits;
                // every value comes from Settings and the options table again.
                var dlg = new ExportIgesDetailedDialog();
                {
                    dlg.BInCommand = bInCommand;
                    dlg.RestorePosition();
                    IgesOptionTable options_table = OptionsTable;
                    int i, count;

                    // Load controls with settings
                    dlg.OptionsList.SelectedIndex = 0;
                    // Entries flagged Deleted are skipped, so dropdown positions can differ from
                    // table indices. Example: with table [Default, A (deleted), B] and OptionIndex
                    // 2, the dropdown shows Default and B and selects index 1.
                    for (i = 0, count = options_table.Count; i < count; i++)
                    {
                        if (!options_table[i].Deleted)
                        {
                            dlg.OptionsList.Items.Add(options_table[i].Name);

                            // Set list selection
                            if (options_table.OptionIndex == i)
                                dlg.OptionsList.SelectedIndex = dlg.OptionsList.Items.Count - 1;
                        }
                    }

                    // Units always lies in Microns..Miles (values 1 to 10), so this index falls
                    // between 0 and 9. For example, Inches (8) selects item 7.
                    dlg.UnitsList.SelectedIndex = (int)Units - 1;
                    dlg.StringList.SelectedIndex = IgesStringType;
                    dlg.CheckDontShowDialog.Checked = Instance.Settings.GetBool("DontShowDialog", false);
                    dlg.CheckNotes.Checked = Instance.Settings.GetBool("NotesInStartSection", true);
                    dlg.CheckRenderColor.Checked = Instance.Settings.GetBool("RenderColorAsIgesColor", false);
                    dlg.AuthorEdit.Text = Instance.Settings.GetString("Author", "");
                    dlg.OrganizationEdit.Text = Instance.Settings.GetString("Organization", "");
                    dlg.SendersEdit.Text = Instance.Settings.GetString("Sender", "");
                    dlg.ReceiversEdit.Text = Instance.Settings.GetString("Receiver", "");
                    // Invariant formatting matches SaveSettings' invariant parse, so the default
                    // 0.001 shows as "0.001" under any locale.
                    dlg.TolEdit.Text = Instance.Settings.GetDouble("Tolerance", 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture);

                    // Captured before the dialog opens because SaveSettings overwrites
                    // "DontShowDialog" during OK. Reading it afterwards could never detect a
                    // change.
                    var oldDontShowDialog = Instance.Settings.GetBool("DontShowDialog", false);

                    // With no parent handle given, Rhino's main window handle is used. If no Eto
                    // window can be obtained for it, the modal falls back to
                    // RhinoEtoApp.MainWindow.
                    if (parentHwnd == IntPtr.Zero)
                        parentHwnd = Rhino.RhinoApp.MainWindowHandle();
                    var etoParent = Rhino.UI.Runtime.PlatformServiceProvider.Service?.GetEtoWindow(parentHwnd);

                    rc = dlg.ShowModal(etoParent ?? RhinoEtoApp.MainWindow);

                    // The notice about the changed "don't show" choice appears only after an
                    // accepted dialog outside a command. DisplayOptionsDialog passes bInCommand
                    // true, so it never shows this notice.
                    if (rc == IgesDialogResult.Success && !bInCommand)
                    {
                        // Check for "Don't show this dialog again" changed
                        if (oldDontShowDialog != dlg.CheckDontShowDialog.Checked.GetValueOrDefault(false))
                        {
                            var message = new ExportIgesDisableDialogDialog();
                            message.ShowModal(RhinoEtoApp.MainWindow);
                        }
                    }

                    // This runs for every result except Cancel, including ShowSimpleDialog and
                    // ShowEditTypesDialog, so switching dialogs keeps the chosen units. Example:
                    // item 7 is saved as UnitSystem 8 (Inches).
                    if (IgesDialogResult.Cancel != rc)
                    {
                        // Set units value
                        Units = (UnitSystem)(byte)(dlg.UnitsList.SelectedIndex + 1);
                        IgesStringType = dlg.StringList.SelectedIndex;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Lists the non-deleted export types and offers New, Copy Type, Edit and Delete. Each
        /// action closes this dialog and returns ShowEditTypesDialog, so DialogUI reopens it with
        /// the updated table. The Close button returns ShowDetailedDialog instead.
        /// </summary>
        class ExportIgesEditTypesDialog : Eto.Forms.Dialog<IgesDialogResult>
        {
            public bool BInCommand;
            public readonly ComboBox OptionsList;

            public ExportIgesEditTypesDialog()
            {
                Title = Localization.LocalizeString("IGES Export Types", 80);
                Resizable = false;
                // Starting at Success means closing the window without a button ends DialogUI's
                // loop as accepted instead of returning to the detailed dialog.
                Result = IgesDialogResult.Success;
                this.UseRhinoStyle();

                OptionsList = new ComboBox();

                var content = new TableLayout
                {
                    Spacing = new Size(5, 5),
                    Rows =
                    {
                        new TableRow { Cells = { OptionsList } },
                        null,
                        null
                    }
                };

                var okButton = new Button { Text = Localization.LocalizeString("Close", 81) };
                DefaultButton = okButton;
                DefaultButton.Click += (sender, e) => OnOk();

                var helpButton = new Button { Text = Localization.LocalizeString("Help", 82) };
                helpButton.Click += (sender, e) => CallForHelp();

                var newButton = new Button { Text = Localization.LocalizeString("New...", 83) };
                newButton.Click += (sender, e) => NewIgesOption();

                var copyButton = new Button { Text = Localization.LocalizeString("Copy Type", 84) };
                copyButton.Click += (sender, e) => CopyIgesOption();

                var editButton = new Button { Text = Localization.LocalizeString("Edit...", 85) };
                editButton.Click += (sender, e) => EditIgesOption();

                var deleteButton = new Button { Text = Localization.LocalizeString("Delete", 86) };
                deleteButton.Click += (sender, e) => DeleteIgesOption();

                TableLayout rightSide;
                // Outside Windows the buttons sit in a column beside the list, Close sits alone at
                // the bottom right, and no Help button is placed. The early return skips the
                // Windows layout that follows.
                if (!HostUtils.RunningOnWindows)
                {
                    rightSide = new TableLayout
                    {
                        Spacing = new Size(5,5),
                        Rows =
                        {
                            new TableRow(newButton),
                            new TableRow(copyButton),
                            new TableRow(editButton),
                            new TableRow(deleteButton),
                        }
                    };

                    Content = new TableLayout
                    {
                        Padding = new Padding(10),
                        Rows =
                        {
                            new TableRow(content, rightSide),
                            null,
                            new TableRow(null, DefaultButton)
                        }
                    };
                    return;
                }

                rightSide = new TableLayout
                {
                    Spacing = new Size(5,5),
                    Rows =
                    {
                        new TableRow(newButton),
                        new TableRow(copyButton),
                        new TableRow(editButton),
                        new TableRow(deleteButton),
                    }
                };

                var layOut = new TableLayout
                {
                    Padding = new Padding(10),
                    Spacing = new Size(5, 5),
                    Rows =
                    {
                        new TableRow(content, rightSide),
                        null, 
                        null,
                        new TableRow(DefaultButton, helpButton)
                    }
                };

                Content = layOut;
            }

            /// <summary>
            /// Makes the selected type the current one, if FindOption can match it, then returns to
            /// the detailed dialog. An unmatched selection leaves OptionIndex unchanged.
            /// </summary>
            void OnOk()
            {
                int new_index = ExportIgesPlugIn.Instance.OptionsTable.FindOption(OptionsList.SelectedKey, false);
                if (-1 != new_index)
                    ExportIgesPlugIn.Instance.OptionsTable.OptionIndex = new_index;
                Close(IgesDialogResult.ShowDetailedDialog);
            }

            /// <summary>
            /// Saves the position and closes this list dialog before opening the details dialog, so
            /// only one of the two is on screen at a time. result carries the details dialog's
            /// outcome back to the caller.
            /// </summary>
            void EditOption(ref IgesOptions options, out Result result)
            {
                this.SavePosition();
                Close();
                result = ExportIgesPlugIn.Instance.ShowEditTypeDetailsDialog(ref options);
            }

            /// <summary>
            /// Creates a fresh IgesOptions named by the table's Unnamed method and lets the user
            /// edit it. It is added to the table only if the details dialog returns Success.
            /// </summary>
            void NewIgesOption()
            {
                IgesOptions new_entry = new IgesOptions();
                string undefined_name;
                ExportIgesPlugIn.Instance.OptionsTable.Unnamed(out undefined_name);
                new_entry.Name = undefined_name;
                Result result;
                EditOption(ref new_entry, out result);
                if (result == Rhino.Commands.Result.Success)
                {
                    ExportIgesPlugIn.Instance.OptionsTable.AddOption(new_entry, false);
                    // AddOption is expected to append, so the new type is made current by pointing
                    // at the last index. Example: a table of 3 entries becomes 4, and OptionIndex
                    // becomes 3.
                    ExportIgesPlugIn.Instance.OptionsTable.OptionIndex = ExportIgesPlugIn.Instance.OptionsTable.Count - 1;
                }
                Close(IgesDialogResult.ShowEditTypesDialog);
            }

            /// <summary>
            /// Starts the new type from a new IgesOptions built from the selected entry, and
            /// appends it as a separate entry only on Success. The copy starts with the source's
            /// name until the user changes it in the details dialog.
            /// </summary>
            void CopyIgesOption()
            {
                int old_index = ExportIgesPlugIn.Instance.OptionsTable.FindOption(OptionsList.SelectedKey, false);
                if (-1 != old_index)
                {
                    IgesOptions existing_entry = new IgesOptions(ExportIgesPlugIn.Instance.OptionsTable.OptionAt(old_index));
                    Result result;
                    EditOption(ref existing_entry, out result);
                    if (result == Rhino.Commands.Result.Success)
                    {
                        ExportIgesPlugIn.Instance.OptionsTable.AddOption(existing_entry, false);
                        ExportIgesPlugIn.Instance.OptionsTable.OptionIndex = ExportIgesPlugIn.Instance.OptionsTable.Count - 1;
                    }
                }
                Close(IgesDialogResult.ShowEditTypesDialog);
            }

            /// <summary>
            /// Edits a new IgesOptions built from the selected entry. ModifyOption replaces the
            /// stored entry at the same index only on Success, so Cancel leaves the table
            /// untouched.
            /// </summary>
            void EditIgesOption()
            {
                int modify_index = ExportIgesPlugIn.Instance.OptionsTable.FindOption(OptionsList.SelectedKey, false);
                if (-1 != modify_index)
                {
                    IgesOptions existing_entry = new IgesOptions(ExportIgesPlugIn.Instance.OptionsTable.OptionAt(modify_index));
                    Result result;
                    EditOption(ref existing_entry, out result);
                    if (result == Rhino.Commands.Result.Success)
                    {
                        ExportIgesPlugIn.Instance.OptionsTable.ModifyOption(existing_entry, modify_index, false);
                        ExportIgesPlugIn.Instance.OptionsTable.OptionIndex = modify_index;
                    }
                }
                Close(IgesDialogResult.ShowEditTypesDialog);
            }

            /// <summary>
            /// Removes the selected type and moves the current selection back one position. The
            /// dropdowns filter out entries whose Deleted flag is set.
            /// </summary>
            void DeleteIgesOption()
            {
                int delete_index = ExportIgesPlugIn.Instance.OptionsTable.FindOption(OptionsList.SelectedKey, false);
                if (-1 != delete_index)
                {
                    ExportIgesPlugIn.Instance.OptionsTable.DeleteOption(delete_index, false);
                    // Example: deleting index 3 selects 2, while deleting index 1 or 0 selects 0,
                    // because 0 is not greater than 0 and falls to the else branch.
                    ExportIgesPlugIn.Instance.OptionsTable.OptionIndex = ((delete_index - 1) > 0) ? (delete_index - 1) : 0;
                }
                Close(IgesDialogResult.ShowEditTypesDialog);
            }

            void CallForHelp()
            {
                UnsafeNativeMethods.CallIgesHelp();
            }
        }

        /// <summary>
        /// Always shows the edit-types list, without checking DontShowDialog, since it is only
        /// reached from a button in another dialog. It returns what that dialog returns, which
        /// tells DialogUI what to show next.
        /// </summary>
        public IgesDialogResult ShowEditTypesDialog(IntPtr parentHwnd, bool bInCommand)
        {
            var dlg = new ExportIgesEditTypesDialog();
            dlg.RestorePosition();
            {
                dlg.BInCommand = bInCommand;
                IgesOptionTable options_table = OptionsTable;

                // Starting at -1 leaves the combo with no selection when the current index points
                // at a deleted or missing entry. Index 0 is not chosen as a fallback.
                int selectAt = -1;

                // Load controls with settings
                for (int i = 0; i < options_table.Count; i++)
                {
                    if (!options_table[i].Deleted)
                    {
                        dlg.OptionsList.Items.Add(options_table[i].Name);
                        // Set list selection
                        if (options_table.OptionIndex == i)
                            selectAt = dlg.OptionsList.Items.Count - 1;
                    }
                }

                if (selectAt >= 0) dlg.OptionsList.SelectedIndex = selectAt;

                if (parentHwnd == IntPtr.Zero)
                    parentHwnd = Rhino.RhinoApp.MainWindowHandle();
                var etoParent = Rhino.UI.Runtime.PlatformServiceProvider.Service?.GetEtoWindow(parentHwnd);
                return dlg.ShowModal(etoParent ?? RhinoEtoApp.MainWindow);
            }
        }

        /// <summary>
        /// Works like ShowDetailedDialog for ExportIgesSimpleDialog. It loads the type list, units,
        /// strings and "don't show" box, shows the dialog unless DontShowDialog is set outside a
        /// command, and saves units and string type after any non-Cancel close.
        /// </summary>
        public IgesDialogResult ShowSimpleDialog(IntPtr parentHwnd, bool bInCommand)
        {
            IgesDialogResult rc = IgesDialogResult.Success;

            // Bring up the dialog
            if (!Instance.Settings.GetBool("DontShowDialog", false) || bInCommand)
            {
                var dlg = new ExportIgesSimpleDialog();
                {
                    dlg.BInCommand = bInCommand;
                    dlg.RestorePosition();
                    IgesOptionTable options_table = OptionsTable;
                    int i, count;

                    // Load controls with settings
                    int selectAt = 0;
                    for (i = 0, count = options_table.Count; i < count; i++)
                    {
                        if (!options_table[i].Deleted)
                        {
                            dlg.OptionsList.Items.Add(options_table[i].Name);
                            if (options_table.OptionIndex == i)
                                selectAt = dlg.OptionsList.Items.Count - 1;
                        }
                    }
                    // The same value - 1 conversion as in ShowDetailedDialog, for example Feet (9)
                    // selects item 8.
                    dlg.UnitsList.SelectedIndex = (int)Units - 1;

                    dlg.OptionsList.SelectedIndex = selectAt;
                    dlg.StringList.SelectedIndex = IgesStringType;

                    dlg.OptionsList.SelectedIndex = selectAt;
                    dlg.CheckDontShowDialog.Checked = Instance.Settings.GetBool("DontShowDialog", false);

                    // Read before the modal opens so a change made inside the dialog can be
                    // detected against the value stored before it.
                    var oldDontShowDialog = Instance.Settings.GetBool("DontShowDialog", false);

                    if (parentHwnd == IntPtr.Zero)
                        parentHwnd = Rhino.RhinoApp.MainWindowHandle();
                    var etoParent = Rhino.UI.Runtime.PlatformServiceProvider.Service?.GetEtoWindow(parentHwnd);

                    rc = dlg.ShowModal(etoParent ?? RhinoEtoApp.MainWindow);


                    if (rc == IgesDialogResult.Success && !bInCommand)
                    {
                        // Check for "Don't show this dialog again" changed
                        if (oldDontShowDialog != dlg.CheckDontShowDialog.Checked.GetValueOrDefault(false))
                        {
                            var message = new ExportIgesDisableDialogDialog();
                            message.ShowModal(RhinoEtoApp.MainWindow);
                        }
                    }

                    // The saved unit is item index + 1, so item 0 is stored as Microns (1), and
                    // the Units getter accepts it.
                    if (IgesDialogResult.Cancel != rc)
                    {
                        // Set units value
                        Units = (UnitSystem)(byte)(dlg.UnitsList.SelectedIndex + 1);
                        IgesStringType = dlg.StringList.SelectedIndex;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Scripted path: reads header and type values from the dictionary, and any missing key
        /// keeps the hard-coded default or the IgesOptions default. The header goes to the native
        /// side at once. A temporary IgesOptions is filled, applied with SetOptionInLib and
        /// disposed, so the stored options table is not changed.
        /// </summary>
        void GetDictionaryOptions(ArchivableDictionary dict)
        {
            string s; // temp string
            int i; // temp integer
            double d; // temp double
            bool b; // temp bool

            string author = "";
            if (dict.TryGetString("Author", out s))
                author = s;
            
            string organization = "";
            if (dict.TryGetString("Organization", out s))
                organization = s;
            
            string sender = "";
            if (dict.TryGetString("Sender", out s))
                sender = s;

            string receiver = "";
            if (dict.TryGetString("Receiver", out s))
                receiver = s;

            // The integer is passed straight to the native header. Unlike the Units property,
            // there is no Microns..Miles check here, so 0 or 11 goes through as given.
            int units = 2;
            if (dict.TryGetInteger("Units", out i))
                units = i;

            // The string form takes priority. "BIG5" in any case gives 1, and any other string,
            // such as "unicode" or "x", gives 0. The integer form is used only when the key does
            // not hold a string, and is passed without a range check.
            int igesStringType = 0;
            if (dict.TryGetString("IgesStringType", out s))
                igesStringType = s.Equals("BIG5", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            else if (dict.TryGetInteger("IgesStringType", out i))
                igesStringType = i;


            double tolerance = 0.001;
            if (dict.TryGetDouble("Tolerance", out d))
                tolerance = d;

            bool notesInStartSection = true;
            if (dict.TryGetBool("NotesInStartSection", out b))
                notesInStartSection = b;

            bool renderColorAsIgesColor = false;
            if (dict.TryGetBool("RenderColorAsIgesColor", out b))
                renderColorAsIgesColor = b;

            UnsafeNativeMethods.IgesHeaderSetDetails(author, organization, sender, receiver, units, igesStringType, tolerance, notesInStartSection, renderColorAsIgesColor);

            IgesOptions options = new IgesOptions();

            // Only an exact (case-insensitive) "Igv52" selects 5.2. Every other string, including
            // a typo such as "Igv5.2", falls to Igv53. The enum fields below follow the same
            // pattern, with their last branch as the fallback.
            if (dict.TryGetString("IgesVersion", out s))
            {
                if (s.Equals("Igv52", StringComparison.OrdinalIgnoreCase))
                    options.IgesVersion = IgesOptions.IgeswVersion.Igv52;
                else
                    options.IgesVersion = IgesOptions.IgeswVersion.Igv53;
            }
            // "Cr" and "Lf" are matched case-insensitively, and any other string becomes Crlf.
            if (dict.TryGetString("EolType", out s))
            {
                if (s.Equals("Cr", StringComparison.OrdinalIgnoreCase))
                    options.EolType = IgesOptions.Eol.Cr;
                else if (s.Equals("Lf", StringComparison.OrdinalIgnoreCase))
                    options.EolType = IgesOptions.Eol.Lf;
                else
                    options.EolType = IgesOptions.Eol.Crlf;
            }
            if (dict.TryGetDouble("Scale", out d))
                options.Scale = d;
            
            // HideDependentObjects, DoublesUseE and NoZerosInTSection, like several flags further
            // down, are set only from a dictionary; no dialog in this file has a control for them.
            if (dict.TryGetBool("HideDependentObjects", out b))
                options.HideDependentObjects = b;
            
            if (dict.TryGetBool("DoublesUseE", out b))
                options.DoublesUseE = b;
            
            if (dict.TryGetBool("NoZerosInTSection", out b))
                options.NoZerosInTSection = b;
            
            if (dict.TryGetString("PointType", out s))
            {
                if (s.Equals("PoSets", StringComparison.OrdinalIgnoreCase))
                    options.PointType = IgesOptions.PointObjects.PoSets;
                else
                    options.PointType = IgesOptions.PointObjects.PoSeparate;
            }
            if (dict.TryGetString("CurveMaxDegree", out s))
            {
                if (s.Equals("Md3", StringComparison.OrdinalIgnoreCase))
                    options.CurveMaxDegree = IgesOptions.MaxDegree.Md3;
                else if (s.Equals("Md5", StringComparison.OrdinalIgnoreCase))
                    options.CurveMaxDegree = IgesOptions.MaxDegree.Md5;
                else
                    options.CurveMaxDegree = IgesOptions.MaxDegree.MdNoLimit;
            }
            if (dict.TryGetBool("CompositeCurvesAsSingleBsplines", out b))
                options.CompositeCurvesAsSingleBsplines = b;
            
            if (dict.TryGetBool("SimplifyCurves", out b))
                options.SimplifyCurves = b;
            
            if (dict.TryGetBool("FitRationalCurves", out b))
                options.FitRationalCurves = b;
            
            if (dict.TryGetBool("ClampCurveEndKnots", out b))
                options.ClampCurveEndKnots = b;
            
            if (dict.TryGetBool("UseParentLabelOnCurves", out b))
                options.UseParentLabelOnCurves = b;
            
            if (dict.TryGetBool("ForceBezierKnotsOnCurves", out b))
                options.ForceBezierKnotsOnCurves = b;
            
            if (dict.TryGetBool("FlagDependentCurvesAs03", out b))
                options.FlagDependentCurvesAs03 = b;
            
            if (dict.TryGetBool("WriteNonPlanarUnitNormal", out b))
                options.WriteNonPlanarUnitNormal = b;
            
            // "Srf144" and "Srf128" are matched, and anything else, including "Srf143", becomes
            // Srf143.
            if (dict.TryGetString("SurfaceType", out s))
            {
                if (s.Equals("Srf144", StringComparison.OrdinalIgnoreCase))
                    options.SurfaceType = IgesOptions.Surfaces.Srf144;
                else if (s.Equals("Srf128", StringComparison.OrdinalIgnoreCase))
                    options.SurfaceType = IgesOptions.Surfaces.Srf128;
                else
                    options.SurfaceType = IgesOptions.Surfaces.Srf143;
            }

            if (dict.TryGetString("PolySurfaceType", out s))
            {
                if (s.Equals("PsrfUnorderedGroup", StringComparison.OrdinalIgnoreCase))
                    options.PolySurfaceType = IgesOptions.PolySurfaces.PsrfUnorderedGroup;
                else
                    options.PolySurfaceType = IgesOptions.PolySurfaces.PsrfSeparate;
            }

            if (dict.TryGetString("MaxSurfaceDegree", out s))
            {
                if (s.Equals("Md3", StringComparison.OrdinalIgnoreCase))
                    options.MaxSurfaceDegree = IgesOptions.MaxDegree.Md3;
                else if (s.Equals("Md5", StringComparison.OrdinalIgnoreCase))
                    options.MaxSurfaceDegree = IgesOptions.MaxDegree.Md5;
                else
                    options.MaxSurfaceDegree = IgesOptions.MaxDegree.MdNoLimit;
            }

            // Anything other than the three named solid types falls back to SldSeparate.
            if (dict.TryGetString("SolidType", out s))
            {
                if (s.Equals("Sld184", StringComparison.OrdinalIgnoreCase))
                    options.SolidType = IgesOptions.Solids.Sld184;
                else if (s.Equals("SldManifoldBRep", StringComparison.OrdinalIgnoreCase))
                    options.SolidType = IgesOptions.Solids.SldManifoldBRep;
                else if (s.Equals("SldUnorderedGroup", StringComparison.OrdinalIgnoreCase))
                    options.SolidType = IgesOptions.Solids.SldUnorderedGroup;
                else
                    options.SolidType = IgesOptions.Solids.SldSeparate;
            }

            // Mesh export choices appear only on this scripted path. Unrecognized strings give
            // MeshNone.
            if (dict.TryGetString("MeshType", out s))
            {
                if (s.Equals("Mesh10612", StringComparison.OrdinalIgnoreCase))
                    options.MeshType = IgesOptions.Meshes.Mesh10612;
                else if (s.Equals("Mesh10613", StringComparison.OrdinalIgnoreCase))
                    options.MeshType = IgesOptions.Meshes.Mesh10613;
                else
                    options.MeshType = IgesOptions.Meshes.MeshNone;
            }
            if (dict.TryGetBool("SimplifySurfaces", out b))
                options.SimplifySurfaces = b;
            
            if (dict.TryGetBool("FitRationalSurfaces", out b))
                options.FitRationalSurfaces = b;
            
            if (dict.TryGetBool("ClampSurfaceEndKnots", out b))
                options.ClampSurfaceEndKnots = b;
            
            if (dict.TryGetBool("UseParentLabelOnSurfaces", out b))
                options.UseParentLabelOnSurfaces = b;
            
            if (dict.TryGetBool("ForceBezierKnotsOnSurfaces", out b))
                options.ForceBezierKnotsOnSurfaces = b;
            
            if (dict.TryGetBool("FlagDependentSurfacesAs03", out b))
                options.FlagDependentSurfacesAs03 = b;

            if (dict.TryGetBool("SplitClosedSurfaces", out b))
                options.SplitClosedSurfaces = b;
            
            if (dict.TryGetBool("SplitBiPolarSurfaces", out b))
                options.SplitBiPolarSurfaces = b;

            if (dict.TryGetBool("ForceTrimmedSurfaces", out b))
                options.ForceTrimmedSurfaces = b;

            // The CATIA-related values are taken as given, with no range checks.
            if (dict.TryGetInteger("CatiaVersion", out i))
                options.CatiaVersion = i;

            if (dict.TryGetDouble("CatiaTolsize", out d))
                options.CatiaTolsize = d;

            // SetOptionInLib must run before Dispose, because it hands these options to the native
            // export. Disposing first would leave nothing to apply.
            options.SetOptionInLib();
            options.Dispose();

        }

        /// <summary>
        /// Returns ten pairs, one for each UnitSystem from Microns (1) to Miles (10), stored at
        /// index value - 1. For example, Millimeters (2) goes to slot 1. Each pair combines the
        /// enum name as the English option text with the localized unit name. UnitsList uses its
        /// Length, and CommandLineUI uses it as option-list choices.
        /// </summary>
        static LocalizeStringPair[] GetUnitSystemNameList()
        {
            var rc = new LocalizeStringPair[10];
            for (int i = (int)UnitSystem.Microns; i <= (int)UnitSystem.Miles; i++)
            {
                rc[i - 1] = new LocalizeStringPair(
                    ((UnitSystem)((byte)i)).ToString(),
                    Localization.UnitSystemName((UnitSystem)((byte)i), true, false, false));
            }
            return rc;
        }

        /// <summary>
        /// Command-line version of the settings. It prompts repeatedly for an export type name and
        /// handles the ListTypes, UnitSystem, StringType and Tolerance options. Units and string
        /// type are saved as soon as they are picked. Enter ends the loop with Success, and Escape
        /// ends it with Cancel.
        /// </summary>
        Result CommandLineUI()
        {
            // The stored "Units" setting is used directly, and the validated Units property is
            // used only when nothing is stored. The raw stored value minus one becomes the
            // starting list index below.
            int default_units_index = Instance.Settings.GetInteger("Units", (int)Units);

            // Input
            var gs = new GetString();
            // With AcceptNothing, pressing Enter returns GetResult.Nothing, which leaves the loop
            // and counts as Success.
            gs.AcceptNothing(true);
            int options_list = gs.AddOption("ListTypes");

            var us_names = GetUnitSystemNameList();
            // The list's initial index follows the unit value - 1 convention. For example, a
            // stored 8 starts the list at Inches.
            int units_index = gs.AddOptionList(Localization.LocalizeCommandOptionName("UnitSystem", 18), us_names, default_units_index - 1);
            int strings_index = gs.AddOptionList(Localization.LocalizeCommandOptionName("StringType", 165), new[] { new LocalizeStringPair("Unicode", Localization.LocalizeString("Unicode", 163)), new LocalizeStringPair("BIG5", Localization.LocalizeString("BIG5", 164)) }, IgesStringType);
            var tol = new Rhino.Input.Custom.OptionDouble(Instance.Settings.GetDouble("Tolerance", 0.001));
            gs.AddOptionDouble(Localization.LocalizeCommandOptionName("Tolerance", 19), ref tol);

            // Loop to handle the ListTypes, UnitSystem and StringType
            // options and typed export type names.
            GetResult res = GetResult.Option;
            // The loop continues after each option pick or typed name, so the user can change
            // several things before pressing Enter. Any other result, such as Nothing or Cancel,
            // ends it.
            while (res == GetResult.Option || res == GetResult.String)
            {
                // The prompt is rebuilt each time through the loop, so it shows the export type
                // that a typed name has just selected.
                gs.SetCommandPrompt(string.Format("IGES Export Type: {0}", Instance.OptionsTable.CurrentOption().Name));
                res = gs.Get();
                if (res == GetResult.Option)
                {
                    if (units_index == gs.OptionIndex())
                    {
                        // The list index is converted back to a unit value by adding one. For
                        // example, index 0 is stored as Microns (1).
                        Units = (UnitSystem)((byte)(gs.Option().CurrentListOptionIndex + 1));
                    }
                    else if (options_list == gs.OptionIndex())
                    {
                        int count = Instance.OptionsTable.Count;
                        for (int i = 0; i < count; i++)
                        {
                            // Each table entry's name is written to the command line. The loop
                            // count comes from Instance.OptionsTable, and the names are read
                            // through the same cached table.
                            RhinoApp.WriteLine(OptionsTable[i].Name);
                        }
                    }
                    else if (strings_index == gs.OptionIndex())
                    {
                        IgesStringType = gs.Option().CurrentListOptionIndex;
                    }
                }
                else if (GetResult.String == res)
                {
                    // A typed string is treated as an export type name. A match becomes the
                    // current type; an unknown name only prints a message and the prompt repeats.
                    int new_index = Instance.OptionsTable.FindOption(gs.StringResult(), false);
                    if (-1 != new_index)
                        Instance.OptionsTable.OptionIndex = new_index;
                    else
                        RhinoApp.WriteLine("{0} is not a valid IGES export type.\n", gs.StringResult());
                }
            }

            // Save tolerance
            Instance.Settings.SetDouble("Tolerance", tol.CurrentValue);

            // The tolerance has already been saved at this point, so even a cancelled prompt keeps
            // a tolerance the user changed.
            if (res == GetResult.Cancel)
                return Result.Cancel;
            return Result.Success;
        }

        /// <summary>
        /// Runs the dialog loop. Each Show method returns the next step: Success or Cancel ends the
        /// loop, and ShowDetailedDialog, ShowSimpleDialog or ShowEditTypesDialog opens that dialog
        /// next. Example: detailed, then "Edit types...", then Close returns ShowDetailedDialog,
        /// then OK gives Success.
        /// </summary>
        public Result DialogUI(IntPtr parentHwnd, bool bInCommand)
        {
            // The starting dialog depends on UseDetailedDialog, which defaults to false. The
            // detailed dialog's "Simple controls..." button writes false to it.
            IgesDialogResult result = Instance.Settings.GetBool("UseDetailedDialog", false)
                                      ? IgesDialogResult.ShowDetailedDialog
                                      : IgesDialogResult.ShowSimpleDialog;
            // Every dialog switch happens inside this loop, never by one dialog opening another
            // directly, so only one of these modal windows is open at a time.
            while ((IgesDialogResult.Cancel != result) && (IgesDialogResult.Success != result))
            {
                switch (result)
                {
                    case (IgesDialogResult.ShowDetailedDialog):
                        result = ShowDetailedDialog(parentHwnd, bInCommand);
                        break;
                    case (IgesDialogResult.ShowSimpleDialog):
                        result = ShowSimpleDialog(parentHwnd, bInCommand);
                        break;
                    case (IgesDialogResult.ShowEditTypesDialog):
                        result = ShowEditTypesDialog(parentHwnd, bInCommand);
                        break;
                }
            }

            // Only Success maps to Result.Success. Cancel, and any other value that could end the
            // loop, becomes Result.Cancel for UI and WriteFile.
            return (IgesDialogResult.Success == result) ? Result.Success : Result.Cancel;
        }
    } // ExportIgesPlugIn
}
