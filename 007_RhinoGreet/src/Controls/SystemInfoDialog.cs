/*
 * Shows a resizable modal window with a read-only, monospaced system report, a Copy button that
 * hands copying to the model, and a Close button. Open blocks until the window closes and then
 * disposes it.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using RhinoGreet.Models;

namespace RhinoGreet.Controls;

/// <summary>
/// Modal, read-only report of the running Rhino and system. The report is delivered through a callback
/// and fills in the text area when it arrives.
/// </summary>
class SystemInfoDialog : Dialog
{
  public static void Open(RhinoGreetModel model, RhinoGreet parent)
  {
    var dialog = new SystemInfoDialog(model);
    // With no parent, the dialog is shown as a plain modal window. Otherwise the parent shows it
    // as a child dialog.
    if (parent is null)
      dialog.ShowModal();
    else
      parent.ShowChildDialog(dialog);
    dialog.Dispose();
  }

  protected SystemInfoDialog(RhinoGreetModel model)
  {
    Title = Localization.LocalizeString("Rhino System Information", 2);
    Resizable = true;
    Padding = 12;
    MinimumSize = new Size(480, 320);
    Size = new Size(680, 520);

    var report = new TextArea
    {
      ReadOnly = true,
      Wrap = false,
      Font = Eto.Drawing.Fonts.Monospace(SystemFonts.Default().Size)
    };

    // The report can arrive after the dialog has closed and been disposed, so the text is set only
    // while the text area still exists.
    model.GetSystemInfoReport(text =>
    {
      if (!report.IsDisposed)
        report.Text = text;
    });

    var copy = new Button { Text = Localization.LocalizeString("Copy", 3) };
    copy.Click += (s, e) => model.CopySystemInfoToClipboard();

    var close = new Button { Text = Localization.LocalizeString("Close", 4) };
    close.Click += (s, e) => Close();

    // Close is both the default and the abort button, so Enter and Escape each close the dialog.
    DefaultButton = close;
    AbortButton = close;

    // The empty scaling cell takes up the spare width and pushes both buttons to the right.
    var footer = new TableLayout
    {
      Spacing = new Size(8, 0),
      Rows = { new TableRow(new TableCell { ScaleWidth = true }, copy, close) }
    };

    Content = new TableLayout
    {
      Spacing = new Size(8, 8),
      Rows =
      {
        new TableRow { ScaleHeight = true, Cells = { new TableCell { ScaleWidth = true, Control = report } } },
        footer
      }
    };
  }
}
