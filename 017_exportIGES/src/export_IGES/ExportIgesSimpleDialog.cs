/*
 * Builds the simple IGES export options dialog: export type, units and strings dropdowns, a
 * don't-show-again checkbox, and OK (Apply off Windows), Cancel, Help and Detailed controls
 * buttons. OK and Detailed controls both go through OnOk. OnOk saves the window position, stores
 * the chosen export type index and the checkbox state in the plug-in settings, then closes.
 * Detailed controls also sets UseDetailedDialog and closes with ShowDetailedDialog rather than
 * Success. Cancel closes without saving anything. OptionsList is created empty, and this class
 * adds no items to it.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino.PlugIns;
using Rhino.Commands;
using Rhino.UI;

namespace export_IGES
{
  class ExportIgesSimpleDialog : Dialog<IgesDialogResult>
  {
    public readonly DropDown UnitsList;
    public readonly DropDown OptionsList;
    public readonly DropDown StringList;
    public readonly CheckBox CheckDontShowDialog;
    public bool BInCommand;
    /// <summary>
    /// Vertical gap placed above the checkbox group and above the button row.
    /// </summary>
    private const Int32 GroupGap = 12;

    /// <summary>
    /// Labels are centred vertically so they line up with the dropdown beside them in each row.
    /// </summary>
    static Label RowLabel(string text)
    {
      return new Label
      {
        Text = text,
        VerticalAlignment = VerticalAlignment.Center
      };
    }

    public ExportIgesSimpleDialog()
    {
      Title = Localization.LocalizeString("IGES Export Options", 90);
      Resizable = false;
      // This stays the result when the window is closed without pressing a button.
      Result = IgesDialogResult.Cancel;

      this.UseRhinoStyle();

      OptionsList = new DropDown();
      UnitsList = ExportIgesPlugIn.UnitsList();
      StringList = ExportIgesPlugIn.StringsList();

      CheckDontShowDialog = new CheckBox
      {
        Text = Localization.LocalizeString("Always use these settings and don't show this dialog again", 36),
        Checked = ExportIgesPlugIn.Instance.Settings.GetBool("DontShowDialog", false)
      };

      TableLayout topLayout = new TableLayout();

      // Group together the 3 main dropdown lists
      var options = new TableLayout();
      options.Spacing = new Size(8, 5);
      options.Rows.Add(new TableRow(new TableCell(RowLabel(Localization.LocalizeString("Export type", 37))), OptionsList, null));
      options.Rows.Add(new TableRow(new TableCell(RowLabel(Localization.LocalizeString("IGES units", 39))), UnitsList, null));
      options.Rows.Add(new TableRow(new TableCell(RowLabel(Localization.LocalizeString("IGES strings", 42))), StringList, null));
      topLayout.Rows.Add(options);

      // The checkbox gets its own little group.
      topLayout.Rows.Add(new TableLayout()
      {
        Padding = new Padding(0, GroupGap, 0, 0),
        Rows = {CheckDontShowDialog}
      });

      string okText = Localization.LocalizeString("OK", 92);
      // Outside Windows the OK button reads Apply.
      if (!Rhino.Runtime.HostUtils.RunningOnWindows)
        okText = Localization.LocalizeString("Apply", 91);

      Button okButton = new Button();
      okButton.Text = okText;
      DefaultButton = okButton;
      DefaultButton.Click += (sender, e) => OnOk(IgesDialogResult.Success);

      Button cancelButton = new Button();
      cancelButton.Text = Localization.LocalizeString("Cancel", 94);
      AbortButton = cancelButton;
      AbortButton.Click += (sender, e) => Close(IgesDialogResult.Cancel);

      Button helpButton = new Button();
      helpButton.Text = Localization.LocalizeString("Help", 95);
      helpButton.Click += (sender, e) => CallForHelp();

      Button optionsButton = new Button();
      optionsButton.Text = Localization.LocalizeString("Detailed controls...", 93);
      optionsButton.Click += (sender, e) => DetailedDialog();

      var defButtonArea = new TableRow(null, DefaultButton, AbortButton, helpButton, optionsButton);
      // Off Windows, help uses the mac-help style, and the order changes to help and options on
      // the left, a spacer, then Cancel and the default button on the right.
      if (!Rhino.Runtime.HostUtils.RunningOnWindows)
      {
        helpButton.Style = "mac-help";
        defButtonArea = new TableRow(helpButton, optionsButton, null, AbortButton, DefaultButton);
      }
      var buttonLayout = new TableLayout
      {
        Spacing = new Size(5, 5),
        Padding = new Padding(0, GroupGap, 0, 0),
        Rows = {defButtonArea}
      };

      Content = new TableLayout
      {
        Padding = new Padding(10),
        Rows = {topLayout, buttonLayout}
      };
    }

    void SaveListIndex()
    {
      // FindOption returns -1 for no match; the current OptionIndex is then kept and written back
      // unchanged.
      int option_index = ExportIgesPlugIn.Instance.OptionsTable.FindOption(OptionsList.SelectedKey, false);
      if (-1 != option_index)
        ExportIgesPlugIn.Instance.OptionsTable.OptionIndex = option_index;

      // The index is saved as CurrentIndex whether or not it changed.
      ExportIgesPlugIn.Instance.Settings.SetInteger("CurrentIndex", ExportIgesPlugIn.Instance.OptionsTable.OptionIndex);
    }

    void OnOk(IgesDialogResult result)
    {
      // Position is saved on every closing path through OnOk, but not on Cancel.
      this.SavePosition();
      SaveListIndex();
      // A null check state saves as false.
      ExportIgesPlugIn.Instance.Settings.SetBool("DontShowDialog", CheckDontShowDialog.Checked.GetValueOrDefault());
      Close(result);
    }

    private void DetailedDialog()
    {
      // Recorded in the settings before OnOk closes the dialog with the ShowDetailedDialog result.
      ExportIgesPlugIn.Instance.Settings.SetBool("UseDetailedDialog", true);
      OnOk(IgesDialogResult.ShowDetailedDialog);
    }

    void CallForHelp()
    {
      // Help is shown by a native call, and the dialog stays open.
      UnsafeNativeMethods.CallIgesHelp();
    }
  }
}
