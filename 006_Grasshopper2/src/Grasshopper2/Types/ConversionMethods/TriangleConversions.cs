/*
 * Recognises triangles in polylines, in curves that read exactly as polylines, and in document
 * references. The Curve and Guid overloads both hand their polyline to the Polyline overload.
 */
using System;
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Types.Shapes;

namespace Grasshopper2.Types.ConversionMethods
{
  public class TriangleConversions : ConversionRepository
  {
    [Merit(Merit.Plausible)]
    [Explanation("Extracts the triangle of the referenced Rhino curve object.")]
    public static void Convert(System.Guid from, out Triangle to) {
      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        var obj = doc.Objects.FindId(from);
        if (obj is not null)
        {
          if (obj.Geometry is Curve curve && curve.TryGetPolyline(out Polyline poly)) {
            // A non-triangular polyline throws from the Polyline overload, with that overload's
            // message rather than the one below.
            Convert(poly, out to);
            return;
          }

          throw new ConversionException(typeof(System.Guid), typeof(Triangle), "The object with the matching ID is not a triangular curve object.");
        }
      }

      throw new ConversionException(typeof(System.Guid), typeof(Triangle), "No object with a matching ID could be found in any of the open documents.");
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts triangular polylines into triangle geometry.")]
    public static void Convert(Polyline from, out Triangle to) {
      // A closed polyline repeats its first point at the end, so four points mean three corners.
      // The fourth point is not used.
      if (from.IsClosed && from.Count == 4)
      {
        to = new Triangle(from[0], from[1], from[2]);
        return;
      }

      // An open polyline with three points supplies the corners as given, and the third side
      // closes implicitly.
      if (!from.IsClosed && from.Count == 3)
      {
        to = new Triangle(from[0], from[1], from[2]);
        return;
      }

      throw CustomError(typeof(Polyline), typeof(Triangle), "Only polylines with three corners can be converted into triangles.");
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts triangular curves into triangle geometry.")]
    public static void Convert(Curve from, out Triangle to) {
      if (from.TryGetPolyline(out Polyline poly))
      {
        Convert(poly, out to);
        return;
      }

      throw CustomError(typeof(Curve), typeof(Triangle), "Only triangular curves can be converted to triangles.");
    }
  }
}
