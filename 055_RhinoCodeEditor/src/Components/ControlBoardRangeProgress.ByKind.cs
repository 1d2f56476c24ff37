/*
 * Two canvases, a plain message and a range progress, that take their colour from the active
 * theme's colour for a message kind.
 */
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Components
{
  public class ControlBoardMessageByKind : ControlBoardMessage
  {
    protected MessageKind m_kind;

    public ControlBoardMessageByKind(MessageKind kind, string message) : base(message)
    {
      m_kind = kind;
      // UpdateTheme reads m_kind, so it has to run after the kind is stored.
      UpdateTheme();
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      m_canvasColor = ThemeRegistry.ActiveTheme.GetKindColor(m_kind);
    }
  }
  
  public class ControlBoardRangeProgressByKind : ControlBoardRangeProgress
  {
    protected MessageKind m_kind;

    public ControlBoardRangeProgressByKind(MessageKind kind, float position, string message) : base(position, message)
    {
      m_kind = kind;
      UpdateTheme();
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      // The kind colour is read again on every theme change, replacing whatever the base set.
      m_canvasColor = ThemeRegistry.ActiveTheme.GetKindColor(m_kind);
    }
  }
}
