/*
 * Two enums configure a histogram. HistogramStyle chooses among five drawing styles and
 * HistogramPalette chooses the colour source. Occlude and Gamut are zero, so they are the
 * defaults.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Data;

namespace Grasshopper2.Parameters.Special
{
  public enum HistogramStyle
  {
    Occlude,
    Sorted,
    Overlap,
    Stacked,
    BoxPlot,
  }

  public enum HistogramPalette
  {
    Gamut,
    Gradient,
    Custom,
  }
}
