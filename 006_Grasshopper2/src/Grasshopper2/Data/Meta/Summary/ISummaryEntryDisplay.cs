/*
 * Display for one summary entry: callers set its width and location, then read back its height and
 * bounds before drawing.
 */
using Eto.Drawing;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Data.Meta.Summary
{
  public interface ISummaryEntryDisplay
  {
    ISummaryEntry Entry { get; }
    int Width { get; set; }
    int Height { get; }
    Point Location { get; set; }
    Rectangle Bounds { get; }
    bool ShowTooltip(PointF location);
    void Draw(Grasshopper2.Eto.Drawing.Context context, Color back, Color text, Color fill);
  }
}
