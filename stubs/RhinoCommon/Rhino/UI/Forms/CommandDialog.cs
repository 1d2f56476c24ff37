// Stand-in for the host SDK: Rhino.UI.Forms.CommandDialog, an Eto dialog that returns a command result,
// with the host's standard buttons.
using System;
using Eto.Forms;
using Rhino.Commands;

namespace Rhino.UI.Forms
{
  public class CommandDialog : Dialog<Result>
  {
    [Flags]
    public enum ShowButtons
    {
      Cancel = 2
    }

    public CommandDialog()
    {
      Result = Result.Cancel;
    }

    public ShowButtons Buttons { get; set; }
    public bool SavePosition { get; set; } = true;
    public bool ShowHelpButton { get; set; }
    public event EventHandler<EventArgs> HelpButtonClick;
  }
}
