/*
 * Recognises rectangles in polylines, curves and document references through TryGetRectangle, and
 * takes the base rectangle of a box. Curves and references must first read exactly as polylines
 * before the rectangle test runs.
 */
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class RectangleConversions : ConversionRepository
  {

    [Merit(Merit.Plausible)]
    [Explanation("Extracts the rectangle of the referenced Rhino curve object.")]
    public static void Convert(System.Guid from, out Rectangle3d to)
    {
      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        var obj = doc.Objects.FindId(from);
        if (obj is not null)
        {
          if (obj.Geometry is Curve curve && curve.TryGetPolyline(out Polyline poly) && TryGetRectangle(poly, out to))
            return;

          throw new ConversionException(typeof(System.Guid), typeof(Rectangle3d), "The object with the matching ID is not a rectangular curve object.");
        }
      }

      throw new ConversionException(typeof(System.Guid), typeof(Rectangle3d), "No object with a matching ID could be found in any of the open documents.");
    }

    private static bool TryGetRectangle(Polyline polyline, out Rectangle3d rectangle)
    {
      rectangle = default;

      // A rectangle needs a closed loop of five points, with the fifth repeating the first.
      if (!polyline.IsClosed)
        return false;

      if (polyline.Count != 5)
        return false;

      // For unit edge directions the dot product is the cosine of the corner angle. So requiring
      // |dot| <= sin(0.0001) keeps each corner within 0.0001 radians of a right angle.
      var deltaI = System.Math.Sin(0.0001);

      for (int cI = 0; cI < 4; cI++)
      {
        var angleA = polyline[cI + 1] - polyline[cI];
        // The modulo wraps the last corner. For cI = 3, the second edge runs from polyline[4],
        // which equals polyline[0], to polyline[1].
        var angleB = polyline[(cI + 2) % 4] - polyline[cI + 1];

        // Unitize fails on a zero-length edge, so repeated vertices reject the polyline.
        if (!angleA.Unitize() || !angleB.Unitize()) return false;

        if (System.Math.Abs(angleA * angleB) > deltaI) return false;
      }

      var a = polyline[0];
      var b = polyline[1];
      var c = polyline[3];

      // The origin is the first corner, with X toward polyline[1] and Y toward polyline[3]. Width
      // and height are the two edge lengths that meet at polyline[0].
      var plane = new Plane(a, b - a, c - a);

      rectangle = new Rectangle3d(plane, new Interval(0.0, a.DistanceTo(b)), new Interval(0.0, a.DistanceTo(c)));
      return true;
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts rectangular polylines into rectangles.")]
    public static void Convert(Polyline from, out Rectangle3d to)
    {
      if (TryGetRectangle(from, out to))
        return;

      throw CustomError(typeof(Polyline), typeof(Rectangle3d), "Only closed polylines with four right-angled corners can be converted into rectangles.");
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts rectangular curves into rectangles.")]
    public static void Convert(Curve from, out Rectangle3d to)
    {
      if (from.TryGetPolyline(out Polyline poly) && TryGetRectangle(poly, out to))
        return;

      throw CustomError(typeof(Curve), typeof(Rectangle3d), "Only closed curves with four straight edges and right-angled corners can be converted into rectangles.");
    }

    [Merit(Merit.Plausible)]
    [Explanation("Extracts the base rectangle of the box.")]
    public static void Convert(Box from, out Rectangle3d to)
    {
      // Uses the box's plane and its X and Y intervals, dropping the Z extent.
      to = new Rectangle3d(from.Plane, from.X, from.Y);
    }
  }
}
