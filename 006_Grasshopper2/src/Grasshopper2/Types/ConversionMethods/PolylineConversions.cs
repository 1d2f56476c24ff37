/*
 * Produces Polyline values from rectangles, triangles, lines, circles, arcs, curves and document
 * references. Circles and arcs are turned into NURBS curves and handed to the Curve overload. That
 * overload first tries an exact polyline read and approximates only when that fails.
 */
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  public class PolylineConversions : ConversionRepository
  {
    [Merit(Merit.Direct)]
    [Explanation("Converts the rectangle edges into a polyline boundary.")]
    public static void Convert(Rectangle3d from, out Polyline to)
    {
      to = from.ToPolyline();
    }

    [Merit(Merit.Plausible)]
    [Explanation("Extracts the polyline of the referenced Rhino curve object.")]
    public static void Convert(System.Guid from, out Polyline to)
    {
      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        var obj = doc.Objects.FindId(from);
        if (obj is not null)
        {
          // Only curves that TryGetPolyline reads exactly are accepted here. Unlike the Curve
          // overload, no approximation is attempted.
          if (obj.Geometry is Curve curve && curve.TryGetPolyline(out to))
            return;

          throw new ConversionException(typeof(System.Guid), typeof(Polyline), "The object with the matching ID is not a polyline curve object.");
        }
      }

      throw new ConversionException(typeof(System.Guid), typeof(Polyline), "No object with a matching ID could be found in any of the open documents.");
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the triangle into a polyline boundary.")]
    public static void Convert(Triangle from, out Polyline to)
    {
      to = from.ToPolyline();
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the line into a single-segment polyline.")]
    public static void Convert(Line from, out Polyline to)
    {
      // A line yields two points and therefore a single segment.
      to = new Polyline(new[] { from.From, from.To });
    }

    [Merit(Merit.Fair)]
    [Explanation("Creates a polyline approximation of the circle.")]
    public static void Convert(Circle from, out Polyline to)
    {
      Convert(from.ToNurbsCurve(), out to);
    }

    [Merit(Merit.Fair)]
    [Explanation("Creates a polyline approximation of the arc.")]
    public static void Convert(Arc from, out Polyline to)
    {
      Convert(from.ToNurbsCurve(), out to);
    }

    [Merit(Merit.Fair)]
    [Explanation("Creates a polyline approximation of the curve.")]
    public static void Convert(Curve from, out Polyline to)
    {
      // Curves that already are polylines keep their exact vertices.
      if (from.TryGetPolyline(out to)) return;

      // Approximates with a 0.1 distance tolerance and a 5-degree angle tolerance given in
      // radians, with no minimum or maximum segment length.
      var pCurve = from.ToPolyline(0.1, 5.0 * (RhinoMath.ToRadians(1.0)), 0.0, double.PositiveInfinity);
      // A null result from the approximation is reported as a conversion error.
      if (pCurve is null) throw CustomError(typeof(Curve), typeof(Polyline), "Curve could not be converted to a polyline.");

      to = pCurve.ToPolyline();
    }
  }
}
