/*
 * A modal notice that tells the user the Export IGES options dialog is turned off and points them
 * to the Options button on the Export dialog. Its result starts as Cancel, so the window reports
 * Cancel if it is closed any way other than the OK button; the OK button closes it with Success.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace export_IGES
{
  class ExportIgesDisableDialogDialog : Dialog<Result>
  {
    public ExportIgesDisableDialogDialog()
    {
      Title = Localization.LocalizeString("Export IGES", 87);
      Resizable = false;
      Result = Result.Cancel;

      this.UseRhinoStyle();

      Button okButton = new Button();
      okButton.Text = Localization.LocalizeString("OK", 88);
      DefaultButton = okButton;
      DefaultButton.Click += (sender, e) => Close(Result.Success);

      var buttonsLayout = new TableLayout();
      // The top padding separates the button row from the message above it.
      buttonsLayout.Padding = new Padding(0, 10, 0, 0);
      buttonsLayout.Width = 50;
      // The two null cells fill the row ahead of the OK button, so the button is the last cell.
      buttonsLayout.Rows.Add(new TableRow(null, null, DefaultButton));

      var mainLayout = new TableLayout();
      mainLayout.Padding = new Padding(10);
      mainLayout.Rows.Add(new TableRow(new TableCell(new Label(){Text=Localization.LocalizeString("The Export IGES options dialog has been turned off.\nTo edit Export IGES options use the Options button on the Export dialog.", 89)})));
      // Two empty rows sit between the message and the button row.
      mainLayout.Rows.Add(null);
      mainLayout.Rows.Add(null);
      mainLayout.Rows.Add(buttonsLayout);

      Content = mainLayout;
    }

    void OkClicked(object sender, EventArgs e)
    {
      Close(Result.Success);
    }
  }
}
