/*
 * Dialog that captures a key combination: a KeysAssign catcher fills the client area, and a status
 * bar shows the prompt and messages bound from a KeysAssignVM data context. Committing calls
 * Assign on the model, if one is set, and then submits; cancelling cancels the dialog.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public class KeysAssignDialog : BaseDialog
  {
    #region Constructors

    public KeysAssignDialog(Window owner) : base(owner)
    {
      var catcher = new KeysAssign();

      catcher.ThemeBinding.Bind(this, t => t.Theme);
      catcher.Focus();
      catcher.Committed += () =>
      {
        // When DataContext is not a KeysAssignVM, the assignment is skipped but the dialog is
        // still submitted.
        GetModel()?.Assign();

        Submit();
      };
      catcher.Cancelled += () =>
      {
        Cancel();
      };

      var label = new ControlBoardLabel();
      label.TextBinding.BindDataContext((KeysAssignVM m) => m.AssignPrompt);
      label.ThemeBinding.Bind(this, t => t.Theme);

      var status = new StatusBar();
      status.MessagesBinding.BindDataContext((KeysAssignVM m) => m.Messages);
      status.ThemeBinding.Bind(this, c => c.Theme);
      status.LeftTray.AddToTray(label, false);

      Menu = new MenuBar
      {
        IncludeSystemItems = MenuBarSystemItems.None,
      };

      ClientSize = s_size;
      Content = new TableLayout
      {
        Rows =
        {
          new TableRow
          {
            // This row takes the spare height, leaving the status bar at its own size.
            ScaleHeight = true,
            Cells = { catcher }
          },
          status
        }
      };
    }

    #endregion

    #region Members

    protected KeysAssignVM GetModel()
    {
      return DataContext as KeysAssignVM;
    }

    /// <summary>
    /// Height is 120 for the catcher plus the tray height taken by the status bar.
    /// </summary>
    protected static readonly Size s_size = new Size(312, 120 + Ruler.TrayHeight);

    #endregion
  }
}
