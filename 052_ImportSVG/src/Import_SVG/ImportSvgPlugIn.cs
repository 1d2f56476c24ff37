/*
 * Registers SVG as an importable file type and, for each read, settles the import options before
 * passing the file to SvgReader. ReadFile picks one of three sources for those options: the Eto
 * options dialog through RunUi, the caller's options dictionary when it holds any entry, or the
 * saved settings alone when running headless. RetainGrouping, GroupCurveObjectPaths, ObjectType
 * and DoNotShowDialog are stored in the plug-in's persistent Settings, so a choice made in the
 * dialog, at the command line or in a dictionary carries over to later imports. The debug values
 * are kept only in memory and are set by the TestDebugSVG command through the static Instance. All
 * of these values are copied into an SvgFileReadOptions for the reader.
 */
using System;
using Rhino.Commands;
using Rhino.Collections;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.Geometry;
using Eto.Forms;
using Rhino;
using Rhino.PlugIns;
using Rhino.Input.Custom;
using Rhino.Input;
using Rhino.UI;
using Eto.Drawing;
using Rhino.Runtime;

///<summary>
/// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
/// class. DO NOT create instances of this class yourself. It is the
/// responsibility of Rhino to create an instance of this class.</para>
///</summary>
namespace Import_SVG
{
  public class ImportSvgPlugIn : FileImportPlugIn
  {
    /// <summary>
    /// Debug curve index range passed through to the reader. It is not persisted, so it starts at
    /// -1 for each session, which the TestDebugSVG prompts describe as no bound on that side.
    /// </summary>
    public int DebugStartCurveIndex { get; set; } = -1;
    public int DebugEndCurveIndex { get; set; } = -1;

    public ImportSvgPlugIn()
    {
      // Rhino creates the single instance, and storing it here lets the static CommandLineUi and
      // the TestDebugSVG command reach the settings and debug values.
      Instance = this;
    }

    ///<summary>Gets the only instance of the Import SVG plug-in.</summary>
    public static ImportSvgPlugIn Instance { get; private set; }

    protected override FileTypeList AddFileTypes(FileReadOptions options)
    {
      FileTypeList l = new FileTypeList();
      // The third argument asks for an Options button in the file dialog, which leads to
      // DisplayOptionsDialog.
      l.AddFileType("Scalable Vector Graphics (*.svg)", "svg", true);
      return l;
    }

    /// <summary>
    /// Only keys that are present are applied, and absent keys leave the saved setting untouched.
    /// Because the setters write to Settings, these dictionary values also persist for later
    /// imports. ObjectType is matched case-insensitively: "asHatches" gives 1, and any other
    /// string, including a misspelling, gives 0 (curves).
    /// </summary>
    private void GetDictionaryOptions(ArchivableDictionary dict)
    {
      if (dict.TryGetString("ImportFilledObjectAs", out string objectDisplay))
      {
        if (string.Equals(objectDisplay, "AsTrimmedPlanes", StringComparison.OrdinalIgnoreCase))
          ObjectType = 2;
        else if (string.Equals(objectDisplay, "AsHatches", StringComparison.OrdinalIgnoreCase))
          ObjectType = 1;
        else
          ObjectType = 0;
      }
      if (dict.TryGetBool("RetainGrouping", out bool retainGrouping))
      {
        RetainGrouping = retainGrouping;
      }
      if (dict.TryGetBool("GroupMultiCurvePaths", out bool groupCurvePaths))
      {
        GroupCurveObjectPaths = groupCurvePaths;
      }
    }

    protected override bool ReadFile(string fileName, int index, RhinoDoc doc, FileReadOptions options)
    {
      // Invalid arguments return false before any UI is shown or any setting is touched.
      if (string.IsNullOrEmpty(fileName) || 0 > index || doc == null || options == null)
        return false;

      // Any entry at all, even one with an unrecognised key, suppresses the dialog.
      bool hasDictionaryOptions = options.OptionsDictionary.Count > 0;
      bool showDialog = true;
      // Headless without a dictionary falls through both branches below, so the saved settings are
      // used unchanged.
      if (RhinoApp.IsRunningHeadless ||
           doc.IsHeadless ||
           hasDictionaryOptions)
      {
        showDialog = false;
      }

      if (showDialog)
      {
        // In batch mode bShowDialog is false, so RunUi prompts at the command line instead.
        // bInCommand is false, so a set DoNotShowDialog skips the dialog. A cancelled dialog
        // returns false and nothing is imported.
        var rc = RunUi(IntPtr.Zero, options.BatchMode == false, false);
        if (rc != Rhino.Commands.Result.Success)
          return false;
      }
      // Something in the box?
      // Use it!
      else if (hasDictionaryOptions)
      {
        GetDictionaryOptions(options.OptionsDictionary);
      }

      // Values are copied at this point, so settings changed after this line do not affect this
      // read.
      var curveReadOptions = new SvgFileReadOptions(options)
      {
        RetainGrouping = RetainGrouping,
        GroupCurveObjectPaths = GroupCurveObjectPaths,
        ObjectType = ObjectType,
        DebugObjectNaming = DebugObjectNaming,
        AddDebugCurves = AddDebugCurves,
        DebugStartCurveIndex = DebugStartCurveIndex,
        DebugEndCurveIndex = DebugEndCurveIndex
      };


      SvgReader reader = new SvgReader(fileName, doc, curveReadOptions);
      return reader.ReadFile();
    }

    protected override void DisplayOptionsDialog(IntPtr parent, string description, string extension)
    {
      // Reached from the file dialog's Options button. bInCommand true forces the dialog even when
      // DoNotShowDialog is set, so the options can still be edited and the flag cleared.
      RunUi(parent, true, true);
    }

    /// <summary>
    /// Each settings-backed property reads its stored value with the given default on get and
    /// writes straight back to Settings on set. This flag defaults to false, so the dialog is
    /// shown.
    /// </summary>
    public bool DoNotShowDialog 
    {
      get { return Settings.GetBool(nameof(DoNotShowDialog), false); }
      set { Settings.SetBool(nameof(DoNotShowDialog), value); }
    }
    /// <summary>
    /// Defaults to true, matching the default in SvgFileReadOptions.
    /// </summary>
    public bool RetainGrouping
    {
      get { return Settings.GetBool(nameof(RetainGrouping), true); }
      set { Settings.SetBool(nameof(RetainGrouping), value); }
    }

    public bool GroupCurveObjectPaths
    {
      get { return Settings.GetBool(nameof(GroupCurveObjectPaths), true); }
      set { Settings.SetBool(nameof(GroupCurveObjectPaths), value); }
    }

    /// <summary>
    /// 0 = curves, 1 = hatches, 2 = trimmed planes. This numbering is also the radio list index,
    /// the dictionary mapping and the command-line list order.
    /// </summary>
    public int ObjectType
    {
      get { return Settings.GetInteger(nameof(ObjectType), 0); }
      set { Settings.SetInteger(nameof(ObjectType), value); }
    }

    /// <summary>
    /// Held only in memory, so these are false at the start of each session until TestDebugSVG sets
    /// them.
    /// </summary>
    public bool DebugObjectNaming { get; set; }
    public bool AddDebugCurves { get; set; }

    /// <summary>
    /// bShowDialog chooses between the dialog and the command line. When DoNotShowDialog is set and
    /// bInCommand is false, the dialog is skipped and Success is returned with the settings
    /// unchanged. Settings are written only on Success, so Cancel leaves every option as it was.
    /// </summary>
    public Result RunUi(IntPtr parentHwnd, bool bShowDialog, bool bInCommand)
    {
      var rc = Result.Success;
      if (bShowDialog)
      {
        if (DoNotShowDialog == false || bInCommand)
        {
          var dialog = new ImportSvgDialog
          {
            CheckRetainGrouping = { Checked = RetainGrouping },
            GroupCurveObjectPaths = { Checked = GroupCurveObjectPaths },
            CheckShowDialog = {  Checked = DoNotShowDialog },
            ObjectType = { SelectedIndex = ObjectType }
          };

          // A zero handle falls back to the main window. If the platform service is missing or
          // returns null, the main Eto window becomes the owner.
          if (parentHwnd == IntPtr.Zero)
            parentHwnd = RhinoApp.MainWindowHandle();

          var rdlg = Rhino.UI.Runtime.PlatformServiceProvider.Service?.GetEtoWindow(parentHwnd) ?? RhinoEtoApp.MainWindow;
          rc = dialog.ShowModal(rdlg);

          if (rc == Result.Success)
          {
            if (bInCommand == false)
            {
              // Compares the stored flag (defaulting to false) with the new checkbox; a change
              // outside the Options path explains where the options moved.
              if (Settings.GetBool(nameof(DoNotShowDialog), false) != dialog.CheckShowDialog.Checked.GetValueOrDefault())
              {
                var d = new ImportSvgDisableDialogDialog();
                d.ShowModal(RhinoEtoApp.MainWindow);
              }
            }
            // GetValueOrDefault(true) counts an undetermined checkbox state as checked for these
            // two options, while the show-dialog flag below counts it as unchecked.
            RetainGrouping = dialog.CheckRetainGrouping.Checked.GetValueOrDefault(true);
            GroupCurveObjectPaths = dialog.GroupCurveObjectPaths.Checked.GetValueOrDefault(true);
            ObjectType = dialog.ObjectType.SelectedIndex;

            // This must follow the comparison above, which reads the old stored value; writing it
            // earlier would stop the notice from ever appearing.
            DoNotShowDialog = dialog.CheckShowDialog.Checked.GetValueOrDefault();
          }
        }
      }
      else
      {
        rc = CommandLineUi();
      }
      return rc;
    }

    protected override void ResetMessageBoxes()
    {
      // Clearing the flag makes the options dialog appear again on the next import.
      Settings.SetBool(nameof(DoNotShowDialog), false);
    }

    /// <summary>
    /// Notice with a single OK button, shown when the do-not-show flag changes on the import path.
    /// Its result is Success in every case.
    /// </summary>
    private class ImportSvgDisableDialogDialog : Dialog<Result>
    {
      public ImportSvgDisableDialogDialog()
      {
        Title = Localization.LocalizeString("Import SVG", 1);
        Resizable = false;
        Result = Result.Success;

        DefaultButton = new Button { Text = Localization.LocalizeString("OK", 2) };
        DefaultButton.Click += (sender, e) => { Close(Result.Success); };

        TableLayout choicesTableLayout = new TableLayout
        {
          Padding = new Padding(0, 10, 0, 0),
          Width = 50,
          Rows = { new TableRow(null, null, DefaultButton) }
        };

        TableLayout layouttable = new TableLayout
        {
          Padding = new Padding(10),
          Rows = {
              new TableRow(new Label{Text=Localization.LocalizeString("The Import SVG options dialog has been turned off.\nTo edit Import SVG options use the Options button on the Import dialog.", 3) })
              ,null
              ,null
              ,choicesTableLayout
          }
        };

        Content = layouttable;
      }

      private void OnOk(object sender, EventArgs e)
      {
        Close(Result.Success);
      }
    }
    /// <summary>
    /// The controls are public readonly so that RunUi can preset them before showing the dialog and
    /// read them back after it closes.
    /// </summary>
    class ImportSvgDialog : Dialog<Result>
    {
      public readonly CheckBox CheckRetainGrouping;
      public readonly CheckBox CheckShowDialog;
      public readonly CheckBox GroupCurveObjectPaths; 
      public readonly RadioButtonList ObjectType;

      public ImportSvgDialog()
      {
        Title = Localization.LocalizeString("Import SVG", 4);
        Resizable = true;
        // Closing the window without pressing OK returns Cancel, so RunUi saves nothing.
        Result = Result.Cancel;

        CheckRetainGrouping = new CheckBox { Text = Localization.LocalizeString("Retain grouping", 5) };
        GroupCurveObjectPaths = new CheckBox { Text = Localization.LocalizeString("Group multi curve paths", 6) };
        ObjectType = new RadioButtonList()
        {
          Orientation = Orientation.Vertical
        };
        // The order in which these items are added gives ObjectType values 0, 1 and 2, and
        // SelectedIndex is stored as is.
        ObjectType.Items.Add(Localization.LocalizeString("Curves", 18));
        ObjectType.Items.Add(Localization.LocalizeString("Hatches", 19));
        ObjectType.Items.Add(Localization.LocalizeString("Trimmed planes", 20));

        TableLayout objectTypeTableLayout= new TableLayout
        {
          Spacing = new Size(5, 0),
          Rows =
            {
                new TableRow
                {
                    Cells =
                    {
                        new Label
                        {
                            Text = Localization.LocalizeString("Import filled objects as:", 21),
                            VerticalAlignment = VerticalAlignment.Top,
                            TextAlignment = TextAlignment.Right
                        },
                        ObjectType,
                    }
                },
            }
        };

        CheckShowDialog = new CheckBox { Text = Localization.LocalizeString("Always use these settings.  Do not show this dialog again.", 7) };

        TableLayout checkBoxes = new TableLayout
        {
          Spacing = new Size(5, 5),
          Rows = {
              new TableRow(CheckRetainGrouping)
              , new TableRow(GroupCurveObjectPaths)
              , new TableRow(objectTypeTableLayout)
              , null
              , null
              , new TableRow(CheckShowDialog)
          }
        };

        DefaultButton = new Button { Text = Localization.LocalizeString("OK", 8) };
        DefaultButton.Click += (sender, e) => { Close(Result.Success); };

        AbortButton = new Button { Text = Localization.LocalizeString("Cancel", 9) };
        AbortButton.Click += (sender, e) => { Close(Result.Cancel); };

        Button helpButton = new Button { Text = Localization.LocalizeString("Help", 10) };
        helpButton.Click += (sender, e) => { CallForHelp(); };

        // Make sure the help button is on the left on OS X
        TableRow lastrow;
        // On macOS the help button sits at the left with the mac-help style and OK is rightmost.
        // Elsewhere OK, Cancel and Help are grouped between empty spacer cells.
        if (HostUtils.RunningOnOSX)
        {
          helpButton.Style = "mac-help";
          lastrow = new TableRow(helpButton, null, null, AbortButton, DefaultButton);
        }
        else
        {
          lastrow = new TableRow(null, DefaultButton, AbortButton, helpButton, null);
        }

        TableLayout lastTwoButtons = new TableLayout
        {
          Spacing = new Size(5, 5),
          Rows =
            {
                lastrow
            }
        };

        Content = new TableLayout
        {
          Padding = new Padding(10),
          Spacing = new Size(5, 5),
          Rows =
            {
                new TableRow(checkBoxes),
                null,
                null,
                new TableRow(lastTwoButtons),
            }
        };
      }

      public string HelpUrl
      {
          // Relative help topic path handed to RhinoHelp.Show.
          get { return "fileio/scalable%20vector%20graphics_svg_import_export.htm"; }
      }

      void CallForHelp()
      {
        RhinoHelp.Show(this.HelpUrl);
      }

      void OnOk(object sender, EventArgs e)
      {
        Close(Result.Success);
      }

      void OnCancel(object sender, EventArgs e)
      {
        Close(Result.Cancel);
      }

      void OnHelp(object sender, EventArgs e)
      {
        CallForHelp();
      }
    }

    /// <summary>
    /// Loops while the user picks options, and pressing Enter or Escape ends the loop. It returns
    /// Success in every case, so ReadFile goes on with whatever values have been saved by then.
    /// </summary>
    static Result CommandLineUi()
    {
      OptionToggle retainGrouping = new OptionToggle(Instance.RetainGrouping, Localization.LocalizeString("No", 11), Localization.LocalizeString("Yes", 12));
      OptionToggle groupCurvePaths = new OptionToggle(Instance.GroupCurveObjectPaths, Localization.LocalizeString("No", 13), Localization.LocalizeString("Yes", 14));
      LocalizeStringPair[] strings =
      {
        Localization.LocalizeCommandOptionValue("Curves",22),
        Localization.LocalizeCommandOptionValue("Hatches",23),
        Localization.LocalizeCommandOptionValue("TrimmedPlanes",24)
      };
      var gs = new GetOption();
      gs.SetCommandPrompt(Localization.LocalizeString("Choose SVG option", 15));
      gs.AcceptNothing(true);

      var res = Rhino.Input.GetResult.Option;
      while (res == Rhino.Input.GetResult.Option)
      {
        // The options are rebuilt on each pass because the list takes the current ObjectType by
        // value. Without this, the list would still show the old choice. The toggles are passed by
        // ref and keep their own state.
        gs.ClearCommandOptions();
        gs.AddOptionToggle(Localization.LocalizeCommandOptionName("RetainGrouping", 16), ref retainGrouping);
        gs.AddOptionToggle(Localization.LocalizeCommandOptionName("GroupMultiCurvePaths", 17), ref groupCurvePaths);
        int li = gs.AddOptionList(Localization.LocalizeCommandOptionValue("ImportFilledSVGObjectsAs",25), strings, Instance.ObjectType);

        res = gs.Get();
        if (Rhino.Input.GetResult.Option == res &&
            li == gs.Option().Index)
        {
          // CurrentListOptionIndex indexes the strings array, whose order matches the ObjectType
          // numbering.
          Instance.ObjectType = gs.Option().CurrentListOptionIndex;
        }
        if (Rhino.Input.GetResult.Option == res)
        {
          // Both toggles are saved on every option click, so a change is stored at once rather
          // than only when the prompt ends.
          Instance.RetainGrouping = retainGrouping.CurrentValue;
          Instance.GroupCurveObjectPaths = groupCurvePaths.CurrentValue;
        }
      }

      return Result.Success;
    }
  }
}
