/*
 * Sorts arbitrary objects into curve shapes (line, polyline, triangle, rectangle, circle, arc or
 * general curve) and converts between those shapes and Rhino curve objects. Each classify or
 * convert call returns a CurveType that names which of its seven out parameters holds the result;
 * the others stay at their defaults. IsCurve matches exact runtime types, and Cast then unboxes or
 * casts the value directly. Convert either looks a Guid up in the open Rhino documents or runs the
 * data through ConversionServer. CastOrConvert uses conversion only when IsCurve finds nothing,
 * ToRhinoCurve maps shapes back to Curve instances, and Simplify reduces Rhino curves to their
 * lightest shape.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using Grasshopper2.Types.Conversion;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper2.Types.Assistant;
using s = Grasshopper2.Types.Shapes;

namespace Grasshopper2.Parameters.Standard
{
  public static class CurveBroker
  {
    /// <summary>
    /// Handles are cached once so IsCurve can classify with plain handle comparisons.
    /// </summary>
    static readonly RuntimeTypeHandle _linHandle = typeof(Line).TypeHandle;
    static readonly RuntimeTypeHandle _plnHandle = typeof(Polyline).TypeHandle;
    static readonly RuntimeTypeHandle _triHandle = typeof(s.Triangle).TypeHandle;
    static readonly RuntimeTypeHandle _recHandle = typeof(Rectangle3d).TypeHandle;
    static readonly RuntimeTypeHandle _cirHandle = typeof(Circle).TypeHandle;
    static readonly RuntimeTypeHandle _arcHandle = typeof(Arc).TypeHandle;
    static readonly RuntimeTypeHandle _crvHandle = typeof(Curve).TypeHandle;

    /// <summary>
    /// Concrete Rhino curve classes: IsCurve reports all of these as CurveType.Curve.
    /// </summary>
    static readonly RuntimeTypeHandle _arcCurveHandle = typeof(ArcCurve).TypeHandle;
    static readonly RuntimeTypeHandle _lineCurveHandle = typeof(LineCurve).TypeHandle;
    static readonly RuntimeTypeHandle _polyCurveHandle = typeof(PolyCurve).TypeHandle;
    static readonly RuntimeTypeHandle _nurbsCurveHandle = typeof(NurbsCurve).TypeHandle;
    static readonly RuntimeTypeHandle _polylineCurveHandle = typeof(PolylineCurve).TypeHandle;
    /// <summary>Quickly determines what curve is contained in a data object, if any.</summary>
    /// <param name="data">Object to be inspected.</param>
    /// <returns>The type of crv contained.</returns>
    public static CurveType IsCurve(object data)
    {
      // Null input is classified as None rather than throwing.
      if (data == null) return CurveType.None;

      // Only exact runtime types match, so a subclass of a listed type that is not itself listed
      // falls through to None.
      var hndle = data.GetType().TypeHandle;
      if (hndle.Equals(_linHandle)) return CurveType.Line;
      if (hndle.Equals(_plnHandle)) return CurveType.Polyline;
      if (hndle.Equals(_cirHandle)) return CurveType.Circle;
      if (hndle.Equals(_arcHandle)) return CurveType.Arc;
      if (hndle.Equals(_crvHandle)) return CurveType.Curve;
      if (hndle.Equals(_recHandle)) return CurveType.Rectangle;
      if (hndle.Equals(_triHandle)) return CurveType.Triangle;

      if (hndle.Equals(_arcCurveHandle)) return CurveType.Curve;
      if (hndle.Equals(_lineCurveHandle)) return CurveType.Curve;
      if (hndle.Equals(_polyCurveHandle)) return CurveType.Curve;
      if (hndle.Equals(_nurbsCurveHandle)) return CurveType.Curve;
      if (hndle.Equals(_polylineCurveHandle)) return CurveType.Curve;

      return CurveType.None;
    }

    /// <summary>Try cast data to a curve.</summary>
    /// <param name="data">Data to inspec.</param>
    /// <param name="p2">Line output.</param>
    /// <param name="p3">Triangle output.</param>
    /// <param name="p4">Rectangle output.</param>
    /// <param name="pn">Polyline output.</param>
    /// <param name="a360">Circle output.</param>
    /// <param name="ax">Arc output.</param>
    /// <param name="c">Curve output</param>
    /// <returns>The type of curve that was cast.</returns>
    public static CurveType Cast(
      object data,
      out Line p2, out s.Triangle p3, out Rectangle3d p4, out Polyline pn, out Circle a360, out Arc ax, out Curve c)
    {
      // Cast needs the classification from IsCurve; its casts only succeed because the type
      // reported matches the exact runtime type.
      return Cast(data, IsCurve(data), out p2, out p3, out p4, out pn, out a360, out ax, out c);
    }

    /// <summary>
    /// Casts data to the output matching type; a type that disagrees with the actual runtime type
    /// throws InvalidCastException.
    /// </summary>
    static CurveType Cast(
      object data, CurveType type,
      out Line p2, out s.Triangle p3, out Rectangle3d p4, out Polyline pn, out Circle a360, out Arc ax, out Curve c)
    {
      // Default values.
      p2 = default(Line);
      pn = null;
      p3 = default(s.Triangle);
      p4 = default(Rectangle3d);
      ax = default(Arc);
      a360 = default(Circle);
      c = null;

      // None returns with every output at its default; an undefined enum value reaches the default
      // branch and throws.
      switch (type)
      {
        case CurveType.Line:
          p2 = (Line)data;
          break;
        case CurveType.Polyline:
          pn = (Polyline)data;
          break;
        case CurveType.Triangle:
          p3 = (s.Triangle)data;
          break;
        case CurveType.Rectangle:
          p4 = (Rectangle3d)data;
          break;
        case CurveType.Circle:
          a360 = (Circle)data;
          break;
        case CurveType.Arc:
          ax = (Arc)data;
          break;
        // A concrete curve class such as NurbsCurve also lands here, because IsCurve maps those
        // classes to Curve.
        case CurveType.Curve:
          c = (Curve)data;
          break;
        default:
          throw new ArgumentOutOfRangeException();
        case CurveType.None:
          return type;
      }

      return type;
    }

    /// <summary>Try convert data to a curve, this can fail.</summary>
    /// <param name="data">Data to inspect.</param>
    /// <param name="p2">Line output.</param>
    /// <param name="p3">Triangle output.</param>
    /// <param name="p4">Rectangle output.</param>
    /// <param name="pn">Polyline output.</param>
    /// <param name="a360">Circle output.</param>
    /// <param name="ax">Arc output.</param>
    /// <param name="c">Curve output.</param>
    public static CurveType Convert(
      object data,
      out Line p2, out s.Triangle p3, out Rectangle3d p4, out Polyline pn, out Circle a360, out Arc ax, out Curve c)
    {
      // The public overload discards the merit and explanation that the internal overload reports.
      return Convert(data, out p2, out p3, out p4, out pn, out a360, out ax, out c, out _, out _);
    }
    
    internal static CurveType Convert(
      object data,
      out Line p2, out s.Triangle p3, out Rectangle3d p4, out Polyline pn, out Circle a360, out Arc ax, out Curve c,
      out Merit merit, out string explanation)
    {
      c = null;
      p2 = default(Line);
      pn = null;
      p3 = default(s.Triangle);
      p4 = default(Rectangle3d);
      ax = default(Arc);
      a360 = default(Circle);
      // The Guid path keeps Direct merit and a null explanation, since it reads document geometry
      // without going through ConversionServer.
      merit = Merit.Direct;
      explanation = null;

      if (data is Guid)
      {
        var id = (Guid)data;
        return ConvertReferencedObject(id, ref p2, ref p3, ref p4, ref pn, ref a360, ref ax, ref c);
      }

      var oVal = data;
      // Merit starts at Zilch and is shared by all seven attempts below, so each ConvertIfBetter
      // call is judged against what the earlier calls left.
      merit = Merit.Zilch;
      var type = CurveType.None;

      // Every call that returns true overwrites type, so the reported type is the last successful
      // attempt in this order: line, circle, arc, triangle, rectangle, polyline, curve. Outputs
      // filled by earlier successes are not cleared.
      if (ConversionServer.ConvertIfBetter<Line>(data, ref oVal, ref merit, ref explanation))
      {
        p2 = (Line)oVal;
        type = CurveType.Line;
      }

      if (ConversionServer.ConvertIfBetter<Circle>(data, ref oVal, ref merit, ref explanation))
      {
        a360 = (Circle)oVal;
        type = CurveType.Circle;
      }

      if (ConversionServer.ConvertIfBetter<Arc>(data, ref oVal, ref merit, ref explanation))
      {
        ax = (Arc)oVal;
        type = CurveType.Arc;
      }

      if (ConversionServer.ConvertIfBetter<s.Triangle>(data, ref oVal, ref merit, ref explanation))
      {
        p3 = ((s.Triangle)oVal);
        type = CurveType.Triangle;
      }

      if (ConversionServer.ConvertIfBetter<Rectangle3d>(data, ref oVal, ref merit, ref explanation))
      {
        p4 = ((Rectangle3d)oVal);
        type = CurveType.Rectangle;
      }

      if (ConversionServer.ConvertIfBetter<Polyline>(data, ref oVal, ref merit, ref explanation))
      {
        pn = ((Polyline)oVal);
        type = CurveType.Polyline;
      }

      if (ConversionServer.ConvertIfBetter<Curve>(data, ref oVal, ref merit, ref explanation))
      {
        c = ((Curve)oVal);
        type = CurveType.Curve;
      }

      return type;
    }

    /// <summary>
    /// Resolves the id against each open document in turn; the first document that contains the
    /// object decides the result.
    /// </summary>
    private static CurveType ConvertReferencedObject(
      Guid id,
      ref Line p2, ref s.Triangle p3, ref Rectangle3d p4, ref Polyline pn, ref Circle a360, ref Arc ax, ref Curve c)
    {
      foreach (var doc in RhinoDoc.OpenDocuments())
      {
        var obj = doc.Objects.FindId(id);
        if (obj == null) continue;

        // A found object whose geometry is not a curve ends the search with None; later documents
        // are not checked.
        if (!(obj.Geometry is Curve curve)) return CurveType.None;

        if (curve is LineCurve lc)
        {
          p2 = lc.Line;
          return CurveType.Line;
        }

        // For a closed arc both ax and a360 are filled, but the result is reported as Circle.
        if (curve is ArcCurve ac)
        {
          ax = ac.Arc;
          if (ax.IsCircle)
          {
            a360 = new Circle(ax.Plane, ax.Radius);
            return CurveType.Circle;
          }

          return CurveType.Arc;
        }

        // pn stays set even when the polyline is reported as a line, triangle or rectangle.
        if (curve is PolylineCurve pc)
        {
          pn = pc.ToPolyline();
          if (IsLine(pn, out p2)) return CurveType.Line;
          if (IsTriangle(pn, out p3)) return CurveType.Triangle;
          if (IsRectangle(pn, out p4)) return CurveType.Rectangle;
          return CurveType.Polyline;
        }

        // Degree-1 NURBS curves count as polylines built from their control polygon; a two-point
        // one is reported as a line first.
        if (curve is NurbsCurve nc)
        {
          if (IsLine(nc, out p2)) return CurveType.Line;

          if (IsPolyline(nc, out pn))
          {
            if (IsTriangle(pn, out p3)) return CurveType.Triangle;
            if (IsRectangle(pn, out p4)) return CurveType.Rectangle;
            return CurveType.Polyline;
          }

          // Generic results are duplicates, so the caller never holds the geometry owned by the
          // document.
          c = nc.DuplicateCurve();
          return CurveType.Curve;
        }

        if (curve is PolyCurve poly)
        {
          // Only degree-1 polycurves are tried as polylines, and TryGetPolyline can still fail,
          // which leaves the curve path.
          if (IsPolyline(poly, out pn))
          {
            if (IsLine(pn, out p2)) return CurveType.Line;
            if (IsTriangle(pn, out p3)) return CurveType.Triangle;
            if (IsRectangle(pn, out p4)) return CurveType.Rectangle;
            return CurveType.Polyline;
          }

          c = poly.DuplicateCurve();
          return CurveType.Curve;
        }

        c = curve.DuplicateCurve();
        return CurveType.Curve;
      }

      return CurveType.None;
    }

    /// <summary>
    /// A line is an open polyline with exactly two vertices.
    /// </summary>
    static bool IsLine(Polyline polyline, out Line line)
    {
      line = default(Line);

      if (polyline.IsClosed) return false;
      if (polyline.Count != 2) return false;

      line = new Line(polyline[0], polyline[1]);
      return true;
    }

    /// <summary>
    /// A closed triangle repeats its first vertex, so it has four points, for example
    /// (0,0),(1,0),(0,1),(0,0).
    /// </summary>
    static bool IsTriangle(Polyline polyline, out s.Triangle triangle)
    {
      triangle = default(s.Triangle);

      if (!polyline.IsClosed) return false;
      if (polyline.Count != 4) return false;

      triangle = new s.Triangle(polyline[0], polyline[1], polyline[2]);
      return true;
    }

    /// <summary>
    /// A closed rectangle has five points with the last equal to the first, and every corner must
    /// be a right angle.
    /// </summary>
    static bool IsRectangle(Polyline polyline, out Rectangle3d rectangle)
    {
      rectangle = default(Rectangle3d);
      if (!polyline.IsClosed) return false;
      if (polyline.Count != 5) return false;

      // For unit vectors the dot product is the cosine of the angle between them, so the limit
      // allows each corner to deviate from 90 degrees by about 0.0001 radians.
      var epsilon = Math.Sin(0.0001);

      for (var i = 0; i < 4; i++)
      {
        // Each pass checks the corner at vertex i+1. When i is 3, vi is p4 - p3 and (3+2)%4 = 1
        // gives vj = p1 - p4; because p4 equals p0, this is the corner at the start.
        var vi = polyline[i + 1] - polyline[i];
        var vj = polyline[(i + 2) % 4] - polyline[i + 1];
        // A zero-length edge cannot be unitized, so a rectangle with repeated vertices is
        // rejected.
        if (!vi.Unitize() || !vj.Unitize()) return false;
        if (Math.Abs(vi * vj) > epsilon) return false;
      }

      var pt0 = polyline[0];
      var pt1 = polyline[1];
      var pt3 = polyline[3];

      // The plane sits at the first vertex, with its x axis toward vertex 1 and its y axis toward
      // vertex 3. The edge lengths become the intervals, so a 2 by 3 rectangle gets x in [0,2] and
      // y in [0,3].
      var plane = new Plane(pt0, pt1 - pt0, pt3 - pt0);
      rectangle = new Rectangle3d(plane, new Interval(0.0, pt0.DistanceTo(pt1)), new Interval(0.0, pt0.DistanceTo(pt3)));

      return true;
    }

    static bool IsLine(NurbsCurve nurbs, out Line line)
    {
      if (nurbs.Degree == 1 && nurbs.Points.Count == 2)
      {
        line = new Line(nurbs.PointAtStart, nurbs.PointAtEnd);
        return true;
      }

      line = default(Line);
      return false;
    }

    /// <summary>
    /// Any degree-1 NURBS curve counts as a polyline, whatever its number of control points.
    /// </summary>
    static bool IsPolyline(NurbsCurve nurbs, out Polyline polyline)
    {
      if (nurbs.Degree == 1)
      {
        polyline = nurbs.Points.ControlPolygon();
        return true;
      }

      polyline = null;
      return false;
    }

    static bool IsPolyline(PolyCurve poly, out Polyline polyline)
    {
      if (poly.Degree == 1)
      {
        return poly.TryGetPolyline(out polyline);
      }

      polyline = null;
      return false;
    }

    /// <summary>Tries to cast the data to a curve. If that isn't possible
    /// tries to convert the data to a curve (this can fail).  (ex. points
    /// + wires)</summary>
    /// <param name="data">Data to operate.</param>
    /// <param name="p2">Line output.</param>
    /// <param name="p3">Triangle output.</param>
    /// <param name="p4">Rectangle output.</param>
    /// <param name="pn">Polyline output.</param>
    /// <param name="a360">Circle output.</param>
    /// <param name="ax">Arc output.</param>
    /// <param name="c">Curve output.</param>
    /// <returns>Type of curve contained in the data that was passed in.</returns>
    public static CurveType CastOrConvert(
      object data,
      out Line p2, out s.Triangle p3, out Rectangle3d p4, out Polyline pn, out Circle a360, out Arc ax, out Curve c)
    {
      // The cast path is tried first; conversion runs only for objects whose exact type is not
      // recognized.
      var type = IsCurve(data);

      return type == CurveType.None
        ? Convert(data, out p2, out p3, out p4, out pn, out a360, out ax, out c)
        : Cast(data, type, out p2, out p3, out p4, out pn, out a360, out ax, out c);
    }
    
    internal static CurveType CastOrConvert(
      object data,
      out Line p2, out s.Triangle p3, out Rectangle3d p4, out Polyline pn, out Circle a360, out Arc ax, out Curve c,
      out Merit merit, out string explanation)
    {
      var type = IsCurve(data);

      if (type != CurveType.None)
      {
        // A direct cast is the best possible match, so no explanation is reported.
        merit = Merit.Direct;
        explanation = null;
        return Cast(data, type, out p2, out p3, out p4, out pn, out a360, out ax, out c);
      }
      else
        return Convert(data, out p2, out p3, out p4, out pn, out a360, out ax, out c, out merit, out explanation);
    }

    /// <summary>Create a Rhino curve from the input.</summary>
    /// <param name="datum">Data to convert.</param>
    /// <returns>A Rhino curve or null.</returns>
    public static Curve ToRhinoCurve(object datum)
    {
      if (datum == null) return null;

      // An existing curve is returned as the same instance, not a copy.
      if (datum is Curve curve) return curve;

      if (datum is Line line)
      {
        // Shapes get explicit domains: a line runs over 0 to 1, a rectangle over 0 to 4 and a
        // triangle over 0 to 3, so each segment spans one unit, and a circle runs over 0 to 2π.
        return new LineCurve(line) { Domain = new Interval(0.0, 1.0) };
      }

      if (datum is Polyline poly)
      {
        return new PolylineCurve(poly);
      }

      if (datum is Rectangle3d r3d)
      {
        return new PolylineCurve(r3d.ToPolyline()) { Domain = new Interval(0.0, 4.0) };
      }

      if (datum is s.Triangle tri)
      {
        return new PolylineCurve(tri.ToPolyline()) { Domain = new Interval(0.0, 3.0) };
      }

      if (datum is Arc arc)
      {
        // An arc keeps its angle domain, so curve parameters match the arc angles in radians.
        return new ArcCurve(arc) { Domain = arc.AngleDomain };
      }

      if (datum is Circle circle)
      {
        return new ArcCurve(circle) { Domain = new Interval(0.0, Math.PI * 2.0) };
      }

      // Other types are handed to a registered curve assistant; if none is found, the result is
      // null.
      var ass = TypeAssistantServer.FindCurveAssistant(datum);
      return ass?.ConvertToRhinoCurve(datum);
    }

    /// <summary>Convert the sequence of curve-like objects to known crv instances, where possible.</summary>
    /// <param name="data">Curve-like objects to convert.</param>
    /// <returns>The curves found in the input.</returns>
    public static IEnumerable<Curve> ToRhinoCurves(IEnumerable<object> data)
    {
      // Lazy iterator: a null sequence gives an empty result, and items that cannot be turned into
      // curves are skipped.
      if (data == null) yield break;

      foreach (var d in data)
      {
        var c = ToRhinoCurve(d);
        if (c != null) yield return c;
      }
    }

    /// <summary>Attempt to simplify the data provided.</summary>
    /// <param name="curve">Curve to simplify.</param>
    /// <returns>The curve type requested or null.</returns>
    public static object Simplify(object curve)
    {
      // Non-curve input falls through all checks and comes back unchanged.
      if (curve == null) return null;

      if (curve is PolylineCurve pln)
      {
        return pln.ToPolyline();
      }

      if (curve is PolyCurve c)
      {
        // Passes 1e-06 and the following constant as the distance and angle tolerances. If
        // simplification fails and returns null, the original polycurve is kept. The result may be
        // an ArcCurve or LineCurve, which the checks below then reduce further.
        curve = c.Simplify(CurveSimplifyOptions.All, 1e-06, 0.00017453292519943296) ?? c;
      }

      if (curve is ArcCurve arc)
      {
        var a = arc.Arc;
        // A closed arc is returned as a Circle and an open one as an Arc; the cast to object lets
        // both branches share one type.
        return a.IsCircle ? new Circle(a.Plane, a.Radius) : (object)a;
      }

      if (curve is LineCurve line)
      {
        return line.Line;
      }

      // Any other curve, including a polycurve left as it is by simplification, is returned as a
      // Curve.
      return curve;
    }
  }
}
