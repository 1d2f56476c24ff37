/*
 * Turns document references and simple shapes into Curve objects. The shape overloads build a
 * RhinoCommon curve and pass it through Remap, which sets a domain chosen per shape. Rectangles
 * and triangles are first turned into polylines and go through the Polyline overload.
 */
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;

namespace Grasshopper2.Types.ConversionMethods
{
  public class CurveConversions : ConversionRepository
  {

    [Merit(Merit.Plausible)]
    [Explanation("Duplicates the referenced Rhino curve object.")]
    public static void Convert(System.Guid from, out Curve to)
    {
      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        var obj = doc.Objects.FindId(from);
        if (obj is not null)
        {
          // The referenced curve is duplicated so that the result does not share the document
          // object's geometry instance.
          if (obj.Geometry is Curve curve)
            to = curve.DuplicateCurve();
          else
            throw new ConversionException(typeof(System.Guid), typeof(Curve), "The object with the matching ID is not a curve object.");

          return;
        }
      }

      throw new ConversionException(typeof(System.Guid), typeof(Curve), "No object with a matching ID could be found in any of the open documents.");
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the line into a curve representation.")]
    public static void Convert(Line from, out Curve to)
    {
      to = Remap(new LineCurve(from), new Interval(0.0, 1.0));
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the rectangle into a curve representation.")]
    public static void Convert(Rectangle3d from, out Curve to)
    {
      // A rectangle becomes a closed polyline of four segments, so its curve domain ends up as 0
      // to 4.
      Convert(from.ToPolyline(), out to);
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the triangle into a curve representation.")]
    public static void Convert(Triangle from, out Curve to)
    {
      Convert(from.ToPolyline(), out to);
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the polyline into a curve representation.")]
    public static void Convert(Polyline from, out Curve to)
    {
      // Sets a domain from 0 to the segment count. For 5 points that is 0 to 4, so each segment
      // spans one unit of domain.
      to = Remap(new PolylineCurve(from), new Interval(0.0, from.SegmentCount));
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the circle into a curve representation.")]
    public static void Convert(Circle from, out Curve to)
    {
      // A domain of 0 to TwoPI lets a parameter be read directly as the angle around the circle.
      to = Remap(new ArcCurve(from), new Interval(0.0, Rhino.RhinoMath.TwoPI));
    }

    [Merit(Merit.Direct)]
    [Explanation("Converts the arc into a curve representation.")]
    public static void Convert(Arc from, out Curve to)
    {
      // The arc's own AngleDomain is used, so a quarter arc starting at angle 0 gets the domain 0
      // to π/2, and its parameters match its angles.
      to = Remap(new ArcCurve(from), from.AngleDomain);
    }

    private static Curve Remap(Curve curve, Interval domain)
    {
      // The domain is set on the passed curve itself, and the same instance is returned.
      curve.Domain = domain;
      return curve;
    }

    private static void RemoveUnusableCurves(IList<Curve> curves)
    {
      // Walks backwards so that each RemoveAt only shifts entries that were already checked.
      for (var cI = curves.Count - 1; cI >= 0; --cI)
      {
        if (curves[cI] is null)
          curves.RemoveAt(cI);
        else if (!curves[cI].IsValid)
          curves.RemoveAt(cI);
        else if (curves[cI].GetLength() < 1.0e-12)
          curves.RemoveAt(cI);
      }
    }
  }
}
