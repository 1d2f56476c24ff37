/*
 * Tip card that fills a triangle marker in its top-left corner with the kind's brush, then draws
 * the base border over it.
 */
using RhinoCodeEditor.UI;

using Eto.Drawing;
using Eto.Forms;

using System.Linq.Expressions;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public class TipDotCard : TipCard
  {
    protected int m_markerWidth = 15;

    public TipDotCard(Window owner) : base(owner) { }

    protected override void DrawBorder(Theme theme,
      SolidBrush kindBrush, Graphics g, Rectangle r)
    {
      using (var path = new GraphicsPath())
      {
        // With a width of 15, the corners are (0,0), (0,15) and (15,0), giving a right triangle
        // whose legs run down and right.
        path.AddLine(0, 0, 0, m_markerWidth);
        path.AddLine(0, m_markerWidth, m_markerWidth, 0);
        path.AddLine(m_markerWidth, 0, 0, 0);
        g.FillPath(kindBrush, path);
      }

      base.DrawBorder(theme, kindBrush, g, r);
    }
  }
}
