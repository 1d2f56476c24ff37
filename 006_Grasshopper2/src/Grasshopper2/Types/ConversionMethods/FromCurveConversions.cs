/*
 * Turns Rhino arcs, circles, general curves, lines, polylines, rectangles and triangles into
 * angles, measurements, intervals, planes, points, vectors, boxes, surfaces, regions, meshes and
 * constant fields. Each result is returned through an out parameter, and each overload is tagged
 * with a Merit level and an Explanation text. Many overloads forward to others so that one
 * implementation handles each target: arcs and circles become ArcCurve, and rectangles and
 * triangles become Polyline and then PolylineCurve, all ending in the Curve overloads for Brep and
 * Region. The Curve overloads ask ToCurveConversions.RecogniseShape for a known shape and branch
 * on its runtime type, throwing a CustomError exception when nothing fits. Integer results always
 * come from the double overload of the same source type, and most field results wrap that same
 * double.
 */
using System;
using System.Linq;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods
{
  /// <summary>
  /// Holds no fields; every member is a static Convert overload told apart only by its source type
  /// and out-parameter type, so a second overload with the same pair of types would not compile.
  /// </summary>
  public class FromCurveConversions :
    ConversionRepository
  {

    #region ARC

    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the sweep angle of the arc in degrees.")]
    public static void Convert(Arc from, out Angle to)
    {
      // AngleDegrees is the sweep, not a position on the circle: a quarter arc yields 90 degrees
      // and a full-turn arc 360, the same value the Circle overload returns.
      to = Angle.FromDegrees(from.AngleDegrees);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the axis-aligned bounding box of the arc.")]
    public static void Convert(Arc from, out Box to)
    {
      // Arc exposes BoundingBox as a method, while Circle and Line expose it as a property; either
      // way the box is aligned to the world axes before it is wrapped in a Box.
      to = new Box(from.BoundingBox());
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a planar surface from the arc interior.")]
    public static void Convert(Arc from, out Brep to)
    {
      // Wrapping the arc as an ArcCurve lets the Curve overload do the work. An arc is open, so
      // that overload closes it with a chord from end to start, and a half-circle arc becomes a
      // half-disc bounded by its diameter.
      ArcCurve curve = new ArcCurve(from);
      Convert(curve, out to);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures the length of the arc.")]
    public static void Convert(Arc from, out double to)
    {
      // Length is the arc length, radius times sweep in radians; a radius of 2 with a 90 degree
      // sweep gives 2 × π/2 ≈ 3.1416.
      to = from.Length;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures and rounds the length of the arc.")]
    public static void Convert(Arc from, out int to)
    {
      // Goes through the double overload so the integer follows the same length; turning that
      // double into an integer is left entirely to IntegerConversions.ToInt.
      Convert(from, out double x);
      to = IntegerConversions.ToInt(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the parameter domain of the arc.")]
    public static void Convert(Arc from, out Interval to)
    {
      // AngleDomain is measured in radians, not by length, so an arc sweeping 90 degrees from its
      // plane's X axis gives the interval 0 to about 1.5708.
      to = from.AngleDomain;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the base plane of the arc.")]
    public static void Convert(Arc from, out Plane to)
    {
      to = from.Plane;
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the centre of the arc.")]
    public static void Convert(Arc from, out Point3d to)
    {
      // This is the centre of the underlying circle, not a point on the arc itself, so for a
      // shallow arc it lies well away from the curve.
      to = from.Center;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Converts the interior of arcs which span a full turn into a filled region.")]
    public static void Convert(Arc from, out Region to)
    {
      // Passes through the Curve overload, which hands the curve to Region.CreateFromCurves; no
      // full-turn test is made here, so the outcome for a partial arc depends on that call.
      ArcCurve curve = new ArcCurve(from);
      Convert(curve, out to);
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the sphere whose equator is coincident with the arc, provided the arc spans a full turn.")]
    public static void Convert(Arc from, out Sphere to)
    {
      // IsCircle guards the conversion: only an arc that sweeps a full turn has a whole equator,
      // and any other arc throws instead of giving a sphere built from a partial sweep.
      if (from.IsCircle)
        to = new Sphere(from.Plane, from.Radius);
      else
        throw CustomError(typeof(Arc), typeof(Sphere), "Only arcs which span a full turn can be converted into spheres.");
    }


    [Merit(Merit.Strange)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the normal vector of the arc plane.")]
    public static void Convert(Arc from, out Vector3d to)
    {
      // Normal is the Z axis of the arc's plane, so its direction follows how that plane is
      // oriented and not anything measured along the curve.
      to = from.Normal;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a scalar field with the length of the arc as constant value.")]
    public static void Convert(Arc from, out Fields.Field to)
    {
      // The field holds the arc length from the double overload, so its constant equals what
      // Convert(Arc, out double) returns.
      Convert(from, out double x);
      to = new ConstantScalarField(x);
    }

    #endregion


    #region CIRCLE

    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the sweep angle of the circle in degrees.")]
    public static void Convert(Circle from, out Angle to)
    {
      // A circle always sweeps one full turn, so the angle is fixed and does not depend on the
      // circle's size or plane.
      to = Angle.FromDegrees(360.0);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the axis-aligned bounding box of the circle.")]
    public static void Convert(Circle from, out Box to)
    {
      to = new Box(from.BoundingBox);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a planar surface from the circle interior.")]
    public static void Convert(Circle from, out Brep to)
    {
      // A circle is already closed, so the Curve overload skips the closing segment and needs only
      // TryGetPlane and Brep.CreateTrimmedPlane to produce a disc.
      ArcCurve curve = new ArcCurve(from);
      Convert(curve, out to);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures the circumference of the circle.")]
    public static void Convert(Circle from, out double to)
    {
      // Circumference is 2πr; a radius of 1 gives about 6.2832, and the int overload hands that
      // value to IntegerConversions.ToInt.
      to = from.Circumference;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures and rounds the circumference of the circle.")]
    public static void Convert(Circle from, out int to)
    {
      Convert(from, out double x);
      to = IntegerConversions.ToInt(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the parameter domain of the circle.")]
    public static void Convert(Circle from, out Interval to)
    {
      // Fixed at 0 to 2π, about 6.2832, whatever the radius, because a circle's angular parameter
      // covers exactly one turn.
      to = new Interval(0.0, Math.PI * 2.0);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the base plane of the circle.")]
    public static void Convert(Circle from, out Plane to)
    {
      to = from.Plane;
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the centre of the circle.")]
    public static void Convert(Circle from, out Point3d to)
    {
      to = from.Center;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Converts the circle interior into a filled region.")]
    public static void Convert(Circle from, out Region to)
    {
      ArcCurve curve = new ArcCurve(from);
      Convert(curve, out to);
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the sphere whose equator is coincident with the circle.")]
    public static void Convert(Circle from, out Sphere to)
    {
      // Unlike the Arc overload, no check is needed, because a circle always spans a full turn;
      // the sphere takes the circle's plane and radius.
      to = new Sphere(from.Plane, from.Radius);
    }


    [Merit(Merit.Strange)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the normal vector of the circle plane.")]
    public static void Convert(Circle from, out Vector3d to)
    {
      to = from.Normal;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a scalar field with the circumference of the circle as constant value.")]
    public static void Convert(Circle from, out Fields.Field to)
    {
      Convert(from, out double x);
      to = new ConstantScalarField(x);
    }

    #endregion


    #region CURVE

    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the sweep angle of circular and arc-shaped curves in degrees.")]
    public static void Convert(Curve from, out Angle to)
    {
      // RecogniseShape returns an object whose runtime type picks the branch. Circle is tested
      // before Arc, and both give the sweep in degrees; any other shape, or none at all, ends in
      // the thrown error.
      object shape = ToCurveConversions.RecogniseShape(from);
      if (shape is Circle c4)
        Convert(c4, out to);
      else if (shape is Arc a4)
        Convert(a4, out to);
      else
        throw CustomError(typeof(Curve), typeof(Angle), "Only circular and arc-shaped curves can be converted into angles.");
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the axis-aligned bounding box of the curve.")]
    public static void Convert(Curve from, out Box to)
    {
      // Passing true asks for the accurate box instead of a quicker estimate, so the Box fits the
      // curve itself rather than a looser bound.
      to = new Box(from.GetBoundingBox(true));
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a planar surface from the curve interior.")]
    public static void Convert(Curve from, out Brep to)
    {
      // Close non-closed curves with a matching line.
      if (!from.IsClosed)
      {
        // An open curve cannot bound a surface, so a PolyCurve joins it to a straight segment
        // running from its end back to its start. Reassigning the parameter changes only the local
        // reference and leaves the caller's variable as it was.
        PolyCurve close = new PolyCurve();
        close.Append(from);
        close.Append(new LineCurve(from.PointAtEnd, from.PointAtStart));
        from = close;
      }

      // The plane is found after closing, so the closing segment takes part in the planarity test;
      // a closed but twisted curve fails here with the non-planar message.
      if (!from.TryGetPlane(out Plane p))
        throw CustomError(typeof(Curve), typeof(Brep), "Non-planar curves cannot be converted into planar surfaces.");

      // CreateTrimmedPlane reports failure by returning null, and that case becomes an exception,
      // so this overload never hands back a null Brep.
      to = Brep.CreateTrimmedPlane(p, from);
      if (to is null)
        throw CustomError(typeof(Curve), typeof(Brep), "Curve could not be converted into a planar surface.");
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures the length of the curve.")]
    public static void Convert(Curve from, out double to)
    {
      // GetLength measures the length along the curve itself, not its parameter span.
      to = from.GetLength();
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures and rounds the length of the curve.")]
    public static void Convert(Curve from, out int to)
    {
      Convert(from, out double x);
      to = IntegerConversions.ToInt(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the parameter domain of the curve.")]
    public static void Convert(Curve from, out Interval to)
    {
      // Domain is the curve's own parameter interval; it need not start at zero or match the
      // length, so a curve 10 units long may still have the domain 0 to 1.
      to = from.Domain;
    }
    
    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a single facet mesh covering the interior of a rectangular curve.")]
    public static void Convert(Curve from, out Mesh to)
    {
      // Only a recognised rectangle is meshed, through the Rectangle3d overload that builds a
      // single quad; any other curve, even a closed planar one, is rejected.
      object shape = ToCurveConversions.RecogniseShape(from);
      if (shape is Rectangle3d r3)
        Convert(r3, out to);
      else
        throw CustomError(typeof(Curve), typeof(Mesh), "Only rectangular curves can be converted into meshes.");
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the plane of a planar curve; straight curves give the plane through their middle, normal to their direction.")]
    public static void Convert(Curve from, out Plane to)
    {
      // Order matters: Line is tested first, so a straight curve gives the plane through its
      // middle normal to its direction, and only then do circles, arcs and rectangles use their
      // own planes. The fallback for an unrecognised curve demands that it is not linear within
      // 1e-6, because a straight curve lies in countless planes. TryGetPlane fills the out
      // parameter itself, so a bare return is enough.
      object shape = ToCurveConversions.RecogniseShape(from);
      if (shape is Line l4)
        Convert(l4, out to);
      else if (shape is Circle c4)
        Convert(c4, out to);
      else if (shape is Arc a4)
        Convert(a4, out to);
      else if (shape is Rectangle3d r4)
        Convert(r4, out to);
      else if (!from.IsLinear(1e-6) && from.TryGetPlane(out to, 1e-6)) // do not want TRYconvert here, since should not kerb other straight lines conversions.
        return;
      else
        throw CustomError(typeof(Curve), typeof(Plane), "Only curves which lie in a single plane, and are not straight, can be converted into planes.");
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the middle of straight curves and the centre of rectangular, triangular, circular and arc-shaped curves.")]
    public static void Convert(Curve from, out Point3d to)
    {
      // Each recognised shape supplies its own centre: the midpoint of a line, the centre of a
      // rectangle, the area centre of a triangle, and the centre of a circle or arc. An
      // unrecognised curve has no such point and throws.
      object shape = ToCurveConversions.RecogniseShape(from);
      if (shape is Line l4)
        Convert(l4, out to);
      else if (shape is Rectangle3d r4)
        Convert(r4, out to);
      else if (shape is Triangle t4)
        Convert(t4, out to);
      else if (shape is Circle c4)
        Convert(c4, out to);
      else if (shape is Arc a4)
        Convert(a4, out to);
      else
        throw CustomError(typeof(Curve), typeof(Point3d), "Only straight, rectangular, triangular, circular and arc-shaped curves can be converted into points.");
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Converts the curve interior into a filled region.")]
    public static void Convert(Curve curve, out Region to)
    {
      // The Arc, Circle, Polyline and Rectangle3d region overloads all arrive here. Unlike the
      // Brep overload, an open curve is not closed first; it goes to Region.CreateFromCurves as it
      // is.
      to = Region.CreateFromCurves(curve);
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the sphere whose equator is coincident with a circular curve.")]
    public static void Convert(Curve from, out Sphere to)
    {
      // An arc is forwarded to the Arc overload, which throws its own full-turn error, so a
      // partial arc never reaches the message below.
      object shape = ToCurveConversions.RecogniseShape(from);
      if (shape is Circle c4)
        Convert(c4, out to);
      else if (shape is Arc a4)
        Convert(a4, out to);
      else
        throw CustomError(typeof(Curve), typeof(Sphere), "Only circular curves can be converted into spheres.");
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Straight curves yield their direction and length, planar curves their normal vector.")]
    public static void Convert(Curve from, out Vector3d to)
    {
      // A line keeps its length in the result, while circles, arcs, rectangles and triangles give
      // their plane normal. Unlike the Plane overload, this TryGetPlane fallback has no linearity
      // test.
      object shape = ToCurveConversions.RecogniseShape(from);
      if (shape is Line l4)
        Convert(l4, out to);
      else if (shape is Circle c4)
        Convert(c4, out to);
      else if (shape is Arc a4)
        Convert(a4, out to);
      else if (shape is Rectangle3d r4)
        Convert(r4, out to);
      else if (shape is Triangle t4)
        Convert(t4, out to);
      else if (from.TryGetPlane(out Plane p4, 1e-6)) // do not want TRYconvert here, since should not kerb other straight lines conversions.
        to = p4.Normal;
      else
        throw CustomError(typeof(Curve), typeof(Vector3d), "Only straight or flat curves can be converted into vectors.");
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a scalar field with the length of the curve as constant value.")]
    public static void Convert(Curve from, out Fields.Field to)
    {
      Convert(from, out double x);
      to = new ConstantScalarField(x);
    }

    #endregion


    #region LINE

    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the axis-aligned bounding box of the line.")]
    public static void Convert(Line from, out Box to)
    {
      to = new Box(from.BoundingBox);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures the length of the line.")]
    public static void Convert(Line from, out double to)
    {
      to = from.Length;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures and rounds the length of the line.")]
    public static void Convert(Line from, out int to)
    {
      Convert(from, out double x);
      to = IntegerConversions.ToInt(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the parameter domain of the line.")]
    public static void Convert(Line from, out Interval to)
    {
      // A line is parameterised from From at 0 to To at 1 whatever its length; PointAt(0.5) in
      // this region relies on the same parameterisation.
      to = new Interval(0.0, 1.0);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a plane whose normal matches the line direction.")]
    public static void Convert(Line from, out Plane to)
    {
      // A zero-length line has no usable tangent, so the IsValid and IsZero tests send it to
      // PlaneConversions with its start point. Otherwise a line from (0,0,0) to (0,0,10) gives a
      // plane at (0,0,5) with normal +Z.
      Vector3d t = from.UnitTangent;
      if (!t.IsValid || t.IsZero)
        PlaneConversions.Convert(from.From, out to);
      else
        to = new Plane(from.PointAt(0.5), t);
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the middle of the line.")]
    public static void Convert(Line from, out Point3d to)
    {
      // Parameter 0.5 on the unit domain is the midpoint: (0,0,0) to (4,0,0) gives (2,0,0).
      to = from.PointAt(0.5);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a vector from the line's direction and length.")]
    public static void Convert(Line from, out Vector3d to)
    {
      // Direction is To minus From, so the vector keeps the line's length, whereas the Polyline
      // overload yields a unit tangent.
      to = from.Direction;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a vector field with the line's direction and length as constant value.")]
    public static void Convert(Line from, out Fields.Field to)
    {
      // Unlike the other field conversions, this one wraps a vector, the full-length direction, in
      // a ConstantVectorField instead of wrapping a length in a scalar field.
      Convert(from, out Vector3d x);
      to = new ConstantVectorField(x);
    }
    #endregion


    #region POLYLINE

    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the axis-aligned bounding box of the polyline.")]
    public static void Convert(Polyline from, out Box to)
    {
      to = new Box(from.BoundingBox);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a planar surface from the polyline interior.")]
    public static void Convert(Polyline from, out Brep to)
    {
      // Wrapping the polyline as a PolylineCurve lets the Curve overload close it and trim a
      // plane; rectangles and triangles reach this overload through ToPolyline.
      PolylineCurve curve = new PolylineCurve(from);
      Convert(curve, out to);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures the length of the polyline.")]
    public static void Convert(Polyline from, out double to)
    {
      // Length is the sum of every segment: the points (0,0,0), (3,0,0), (3,4,0) give 3 + 4 = 7.
      to = from.Length;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures and rounds the length of the polyline.")]
    public static void Convert(Polyline from, out int to)
    {
      Convert(from, out double x);
      to = IntegerConversions.ToInt(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the parameter domain of the polyline.")]
    public static void Convert(Polyline from, out Interval to)
    {
      // A polyline is parameterised at one unit per segment, so five points make four segments and
      // the interval 0 to 4.
      to = new Interval(0.0, from.SegmentCount);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the plane containing a planar polyline.")]
    public static void Convert(Polyline from, out Plane to)
    {
      // FitPlaneToPoints also reports how far the points stray from the fitted plane. Only a
      // successful fit with a deviation of at most 1e-6 is accepted; anything else throws.
      if ((Plane.FitPlaneToPoints(from, out to, out double r3) == PlaneFitResult.Success) && (r3 <= 1.0e-6))
        return;
      else
        throw CustomError(typeof(Polyline), typeof(Plane), "Only polylines which lie in a single plane, and are not straight, can be converted into planes.");
    }   


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Converts the polyline interior into a filled region.")]
    public static void Convert(Polyline from, out Region to)
    {
      // Goes through PolylineCurve and then the Curve overload, so Region.CreateFromCurves builds
      // this region too.
      PolylineCurve curve = new PolylineCurve(from);
      Convert(curve, out to);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Linear polylines yield tangent vectors, planar polylines yield normal vectors.")]
    public static void Convert(Polyline from, out Vector3d to)
    {
      // Straightness is tested first because collinear points lie in every plane through them. A
      // straight polyline yields a unit tangent of length 1, not its full length as the Line
      // overload gives; otherwise a plane fit within 1e-6 supplies the normal.
      if (ToCurveConversions.TryGetLine(from, out Line line))
        to = line.UnitTangent;
      else if ((Plane.FitPlaneToPoints(from, out Plane plane, out double deviation) == PlaneFitResult.Success) && (deviation <= 1.0e-6))
        to = plane.Normal;
      else
        throw CustomError(typeof(Polyline), typeof(Vector3d), "Only straight or flat polylines can be converted into vectors.");
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a scalar field with the length of the polyline as constant value.")]
    public static void Convert(Polyline from, out Fields.Field to)
    {
      Convert(from, out double x);
      to = new ConstantScalarField(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a single facet mesh covering the interior of the rectangle.")]
    public static void Convert(Rectangle3d from, out Mesh to)
    {
      // The rectangle's plane and its X and Y intervals, with one face in each direction, give a
      // single quad over the rectangle; a 4 by 2 rectangle becomes one face of area 8.
      to = Mesh.CreateFromPlane(from.Plane, from.X, from.Y, 1, 1);
    }

    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the axis-aligned bounding box of the rectangle.")]
    public static void Convert(Rectangle3d from, out Box to)
    {
      to = new Box(from.BoundingBox);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a planar surface from the rectangle interior.")]
    public static void Convert(Rectangle3d from, out Brep to)
    {
      // Turns the rectangle into a closed Polyline so the Polyline overload, and then the Curve
      // overload, build the trimmed planar surface.
      Polyline polyline = from.ToPolyline();
      Convert(polyline, out to);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures the perimeter of the rectangle.")]
    public static void Convert(Rectangle3d from, out double to)
    {
      // Circumference here is the perimeter: a 4 by 2 rectangle gives 4 + 2 + 4 + 2 = 12.
      to = from.Circumference;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures and rounds the perimeter of the polyline.")]
    public static void Convert(Rectangle3d from, out int to)
    {
      Convert(from, out double x);
      to = IntegerConversions.ToInt(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the parameter domain of the rectangle.")]
    public static void Convert(Rectangle3d from, out Interval to)
    {
      // The domain 0 to 4 gives one unit to each side, matching the four segments of the
      // rectangle's polyline form.
      to = new Interval(0.0, 4.0);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the plane containing the rectangle.")]
    public static void Convert(Rectangle3d from, out Plane to)
    {
      // Plane is a value type, so changing Origin alters only the copy in the out parameter. The
      // axes stay those of the rectangle; for X 0 to 4 and Y 0 to 2, the origin moves to the plane
      // coordinates (2,1).
      to = from.Plane;
      to.Origin = from.Center;
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the centre of the rectangle.")]
    public static void Convert(Rectangle3d from, out Point3d to)
    {
      to = from.Center;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Converts the rectangle interior into a filled region.")]
    public static void Convert(Rectangle3d from, out Region to)
    {
      Polyline polyline = from.ToPolyline();
      Convert(polyline, out to);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the normal vector of the rectangle plane.")]
    public static void Convert(Rectangle3d from, out Vector3d to)
    {
      // This is the normal of the rectangle's plane, and it does not depend on where that plane's
      // origin sits.
      to = from.Plane.Normal;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a scalar field with the perimeter of the rectangle as constant value.")]
    public static void Convert(Rectangle3d from, out Fields.Field to)
    {
      Convert(from, out double x);
      to = new ConstantScalarField(x);
    }

    #endregion


    #region SHAPES.TRIANGLE

    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates the axis-aligned bounding box of the triangle.")]
    public static void Convert(Triangle from, out Box to)
    {
      to = new Box(from.BoundingBox);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a planar surface from the triangle interior.")]
    public static void Convert(Triangle from, out Brep to)
    {
      // Builds a closed Polyline so the shared Polyline-to-Curve path produces the surface.
      Polyline polyline = from.ToPolyline();
      Convert(polyline, out to);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures the perimeter of the triangle.")]
    public static void Convert(Triangle from, out double to)
    {
      // The perimeter is the sum of the three side lengths: a 3-4-5 right triangle gives 12.
      to = from.Perimeter;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Measures and rounds the perimeter of the triangle.")]
    public static void Convert(Triangle from, out int to)
    {
      Convert(from, out double x);
      to = IntegerConversions.ToInt(x);
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the parameter domain of the triangle.")]
    public static void Convert(Triangle from, out Interval to)
    {
      // One unit for each side, so the three edges give the interval 0 to 3.
      to = new Interval(0.0, 3.0);
    }


    [Merit(Merit.Plausible)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the area centre of the triangle.")]
    public static void Convert(Triangle from, out Point3d to)
    {
      to = from.AreaCentre;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Extracts the normal vector of the triangle plane.")]
    public static void Convert(Triangle from, out Vector3d to)
    {
      // The plane through A, B and C takes its normal from the order A to B to C, so swapping B
      // and C flips the resulting vector.
      Plane p = new Plane(from.A, from.B, from.C);
      to = p.Normal;
    }


    [Merit(Merit.Fair)]
    [Grasshopper2.Types.Conversion.Explanation("Creates a scalar field with the perimeter of the triangle as constant value.")]
    public static void Convert(Triangle from, out Fields.Field to)
    {
      // Wraps the perimeter from the double overload, so a 3-4-5 triangle gives a constant field
      // of 12.
      Convert(from, out double x);
      to = new ConstantScalarField(x);
    }
    #endregion
  }
}
