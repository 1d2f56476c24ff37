using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

using Rhino.Runtime.Code.Editor.Commands;

using System.Linq.Expressions;

namespace RhinoCodeEditor.Components
{
  public class StatusTray : BaseStatusTray
  {
    protected ICommand<Window> m_openLogsCmd;
    public ICommand<Window> OpenLogsCommand {
      get => m_openLogsCmd;
      set {
        // Skips the change notification when the same command is assigned again.
        if (m_openLogsCmd == value) { return; }
        m_openLogsCmd = value;
        OnPropertyChanged();
      }
    }

    public StatusTray(bool showOpenLogsButton)
    {
      Height = Theme.TrayHeight;

      DisplayPointerCursor = false;

      TopBorderThickness = 1;

      LeftTraysSpacing = 8;
      LeftTraysPadding = 8;

      RightTraysSpacing = 8;
      RightTraysPadding = 8;

      if (showOpenLogsButton)
      {
        // This runs in the constructor, before the tray has been added to any parent, so the owner
        // is looked up when the button is clicked.
        var openLogsBtn = new PushButtonWithArg<Window>(() => FindParent<Dialog>(), true);
        // Bound rather than copied, so a command assigned after construction still reaches the
        // button.
        openLogsBtn.Bind(c => c.Command, this, t => t.OpenLogsCommand);
        openLogsBtn.Bind(c => c.Theme, this, t => t.Theme);

        RightTray.AddToTray(openLogsBtn);
      }
    }

    /// <summary>
    /// Reapplies the theme after the base class has handled the change.
    /// </summary>
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      UpdateTheme();
    }
  }
}
