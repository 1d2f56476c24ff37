// Stand-in for the older node editor's SDK: text rendering settings and alignments.
using System.Drawing;
using System.Drawing.Text;

namespace Grasshopper.GUI
{
  public static class GH_TextRenderingConstants
  {
    public static TextRenderingHint GH_CrispText => TextRenderingHint.ClearTypeGridFit;
    public static TextRenderingHint GH_SmoothText => TextRenderingHint.AntiAliasGridFit;
    public static StringFormat CenterCenter => new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
    public static StringFormat NearCenter => new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
    public static StringFormat FarCenter => new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
  }
}
