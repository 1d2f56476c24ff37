/*
 * Busy progress canvases coloured either by a fixed colour or by a message kind. Unless told
 * otherwise, they pass width 128, spacing 6 and speed 4 to the base.
 */
using Eto.Drawing;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Components
{
  public class ControlBoardBusyProgressByColor : ControlBoardBusyProgress
  {
    public ControlBoardBusyProgressByColor(Color color, string message, ControlBoardProgressLocation location, int height, int width = 128, int spacing = 6, int speed = 4)
      : base(message, location, height, width, spacing, speed)
    {
      // The colour is fixed here; unlike the kind variant, no override reads it again from the
      // theme.
      m_canvasColor = color;
      UpdateTheme();
    }
  }

  public class ControlBoardBusyProgressByKind : ControlBoardBusyProgress
  {
    protected MessageKind m_kind;

    public ControlBoardBusyProgressByKind(MessageKind kind, string message, ControlBoardProgressLocation location, int height, int width = 128, int spacing = 6, int speed = 4)
      : base(message, location, height, width, spacing, speed)
    {
      m_kind = kind;
      UpdateTheme();
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      // The kind colour comes from the active theme and is read again on each theme change.
      m_canvasColor = ThemeRegistry.ActiveTheme.GetKindColor(m_kind);
    }
  }
}
