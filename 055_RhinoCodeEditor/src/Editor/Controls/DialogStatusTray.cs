/*
 * Builds a status tray for dialogs, sized to the theme's tray height with 8-unit spacing and
 * padding on both sides. By default it places a button for the logs-opening command, found among
 * the editor's active commands, in its right tray.
 */
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor.Controls
{
  internal sealed class DialogStatusTray : StatusTray
  {
    public DialogStatusTray(RCE rce, bool showOpenLogs = true)
    {
      Height = Theme.TrayHeight;
      DisplayPointerCursor = false;
      TopBorderThickness = 1;
      LeftTraysSpacing = 8;
      LeftTraysPadding = 8;
      RightTraysSpacing = 8;
      RightTraysPadding = 8;

      if (showOpenLogs)
      {
        var command = rce.ActiveCommands.Find<OpenRhinoCodeLogsCommand>();
        RightTray.AddToTray(command.CreateButton(true), false);
      }
    }
  }
}
