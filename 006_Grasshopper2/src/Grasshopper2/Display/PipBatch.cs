/*
 * Holds points drawn together as pips, plus an optional colour used instead of the standard one.
 */
using Rhino.Geometry;

namespace Grasshopper2.Display;

sealed class PipBatch
{
  public PipBatch(Point3d[] points, global::Eto.Drawing.Color? colour)
  {
    Points = points;
    Colour = colour;
  }

  public Point3d[] Points { get; }
  public global::Eto.Drawing.Color? Colour { get; }
}
