/*
 * Modal warning that another copy of Rhino will open to edit a linked block, with a "Do not show
 * this dialog again" checkbox. The checkbox state is copied into DoNotShowAgain as the dialog
 * closes. ShowForm returns the dialog result together with that value, and reports the value
 * whatever the result is.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using Rhino.Resources;
using Rhino.Resources.Assets.Rhino.Eto;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;

namespace BlockEdit.UI
{
  class PromptShellExecuteForm : CommandDialog
  {
    private PromptShellExecuteForm()
    {
      this.UseRhinoStyle();
      Title = Localization.LocalizeString("Edit Linked Block", this, 62);
      Resizable = false;
      SavePosition = false;
      ShowInTaskbar = false;

      var size = new Size(32, 32);
      var image = Icons.TryGet(ResourceIds.Svg_AlerterSvg, size);
      var imageView = new ImageView { Image = image };

      var alert = new Label
      {
        Text = Localization.LocalizeString("Another copy of Rhino will be opened to edit this linked block.", this, 63),
        VerticalAlignment = VerticalAlignment.Top
      };

      var doNotShowAgain = new CheckBox { Text = Localization.LocalizeString("Do not show this dialog again.", 79), Checked = false };
      // Read on Closing so the value matches the box as the dialog shuts; an indeterminate (null)
      // state counts as false.
      Closing += (sender, args) => { DoNotShowAgain = doNotShowAgain.Checked.GetValueOrDefault(); };

      var layout = new RhinoDialogTableLayout();
      layout.Rows.Add(new TableRow(imageView, alert));
      // A blank label row spaces the message from the checkbox.
      layout.Rows.Add(new TableRow(null, new Label { Text = "" }));
      layout.Rows.Add(new TableRow(null, doNotShowAgain));
      Content = layout;
    }

    public bool DoNotShowAgain { get; private set; }

    public static Result ShowForm(Window parent, out bool doNotShowAgain)
    {
      using var dialog = new PromptShellExecuteForm();
      // Falls back to Rhino's main window when no parent is given.
      var rc = dialog.ShowModal(parent ?? RhinoEtoApp.MainWindow);
      doNotShowAgain = dialog.DoNotShowAgain;
      return rc;
    }
  }
}
