using System;
using System.Linq;
using Eto.Drawing;
using Rhino.Runtime.Code;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public partial class MainStatusBarCanvas
  {
    /// <summary>
    /// The left half of the board, from the middle leftwards: one 4 pixel mark per registered language, in the
    /// text colour while it loads, the active text colour once ready and the error colour when it failed.
    /// </summary>
    protected void DrawL(Graphics graphics)
    {
      var box = m_boardLayout.BoardBox;
      var top = box.Top + m_boardLayout.YPadding;
      var height = Math.Max(1, box.Height - m_boardLayout.YPadding * 2);
      var x = box.Left + box.Width / 2f - Ruler.IconCompact.Width / 2f - ICON_SPACING;
      foreach (var language in RhinoCode.Languages.Query())
      {
        x -= 4;
        var status = language.Status;
        var color = status.IsErrored ? Theme.GetMessageColor(Rhino.Runtime.Code.Editor.Models.MessageKind.Error)
          : status.IsReady ? Theme.TextActiveColor : Theme.TextColor;
        graphics.FillRectangle(color, x, top, 4, height);
        x -= ICON_SPACING;
      }
    }

    /// <summary>
    /// The right half of the board, from the middle rightwards: one 4 pixel mark per registered platform, then the
    /// host's version and architecture when the layout left room for them.
    /// </summary>
    protected void DrawR(Graphics graphics)
    {
      var box = m_boardLayout.BoardBox;
      var top = box.Top + m_boardLayout.YPadding;
      var height = Math.Max(1, box.Height - m_boardLayout.YPadding * 2);
      var x = box.Left + box.Width / 2f + Ruler.IconCompact.Width / 2f + ICON_SPACING;
      foreach (var platform in RhinoCode.Platforms)
      {
        graphics.FillRectangle(Theme.TextActiveColor, x, top, 4, height);
        x += 4 + ICON_SPACING;
      }

      if (m_boardLayout.HostInfoSize != Size.Empty)
        graphics.DrawText(m_font, m_sbText, x, box.Top + (box.Height - m_boardLayout.HostInfoSize.Height) / 2f, m_hostInfo);
    }
  }
}
