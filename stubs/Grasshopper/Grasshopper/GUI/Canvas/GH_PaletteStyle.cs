// Stand-in for the older node editor's SDK: the fill, edge and text colours of a capsule.
using System.Drawing;

namespace Grasshopper.GUI.Canvas
{
  public class GH_PaletteStyle
  {
    public GH_PaletteStyle(Color fill, Color edge, Color text)
    {
      Fill = fill;
      Edge = edge;
      Text = text;
    }

    public Color Fill { get; }
    public Color Edge { get; }
    public Color Text { get; }
  }
}
