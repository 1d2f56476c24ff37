/*
 * Implements curve operations for a Circle value, treated as a closed curve parameterized by angle
 * from 0 to 2π and starting at the point along its plane's X axis. Polyline approximation and the
 * division methods turn a tolerance, length or distance into an angular step and pass it to the
 * ArrayTo extension to produce parameters. LengthToParameter and AnglePerLength convert arc length
 * to angle, and Extend depends on them. Many queries need no real work on a circle and return it
 * unchanged, a fixed value or an empty array. Trim, Extend and SetDomain return an Arc or ArcCurve
 * when the result is no longer the full circle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace Grasshopper.Types.Assistants
{
  public sealed class CircleCurveAssistant : CurveAssistant< Circle >
  {
    /// <summary>
    /// Upper limit on any angular step returned by the approximation helpers, so even loose
    /// tolerances give a bounded step.
    /// </summary>
    private const double MaximumAngle = 2.0943951023931957;

    public override NurbsCurve ConvertToNurbsCurve ( Circle instance )
    {
      // The domain is forced to 0..2π so that curve parameters match the angles used by the other
      // methods.
      var converted = instance.ToNurbsCurve ();
      converted.Domain = new Interval ( 0.0, Math.PI * 2.0 );
      return converted;
    }

    public override Curve ConvertToRhinoCurve ( Circle instance )
    {
      var converted = new ArcCurve ( instance );
      converted.Domain = new Interval ( 0.0, Math.PI * 2.0 );
      return converted;
    }

    public override Polyline ConvertToPolyline (
      Circle instance,
      double deviation,
      double angle )
    {
      if ( deviation <= 0.0 ) throw new ArgumentException ( "Tier deviation must be strictly positive." );
      if ( angle <= 0.0 )     throw new ArgumentException ( "Angle deviation must be strictly positive." );

      // The step is the smaller of the deviation-based and the angle-based limits, and a vertex is
      // placed at each resulting parameter.
      var increment = CircularApproximation ( instance.Radius, deviation, angle );
      var tiers     = 0.0.ArrayTo ( Math.PI * 2.0, increment );
      var polyline  = new Polyline ( tiers.Length + 1 );

      for ( var i = 0; i < tiers.Length; i++ )
        polyline.Add ( instance.PointAt ( tiers [ i ] ) );

      // Repeats the first vertex when the sampled points do not already end where they began.
      if ( !polyline.IsClosed )
        polyline.Add ( polyline [ 0 ] );

      return polyline;
    }

    /// <summary>
    /// For radius 10, deviation 0.5 and angle 0.1, the deviation step is about 0.635 and the angle
    /// step is 0.2, so 0.2 is used.
    /// </summary>
    public static double CircularApproximation ( double radius, double deviation, double angle )
    {
      var dev = CircularDeviationApproximation ( radius, deviation );
      var ang = CircularAngularApproximation ( angle );
      return Math.Min ( dev, ang );
    }

    public static double CircularDeviationApproximation ( double radius, double deviation )
    {
      // A chord over angle θ strays r(1 − cos(θ/2)) from the arc, so θ = 2·acos((r − d)/r). A
      // deviation above 90% of the radius skips the formula and takes the cap. This also covers a
      // zero radius with a positive deviation, which would otherwise divide by zero. Example: r =
      // 10 and d = 0.5 give a ratio of 0.95 and θ ≈ 0.635.
      if ( deviation > 0.9 * radius )
        return MaximumAngle;

      var ratio = ( radius - deviation ) / radius;
      return Math.Min ( 2.0 * Math.Acos ( ratio ), MaximumAngle );
    }

    public static double CircularAngularApproximation ( double angle )
    {
      // A chord meets the arc at half the angle it spans, so a step of twice the allowed angle
      // keeps each segment within that angle of the tangent. An angle of 0.1 gives a step of 0.2.
      return Math.Min ( 2.0 * angle, MaximumAngle );
    }

    public override object [] Explode ( Circle instance )
    {
      return new object [] { instance };
    }

    public override object [] ExplodeRecursive ( Circle instance )
    {
      return new object [] { instance };
    }

    public override double [] DivideByCount ( Circle instance, int count )
    {
      if ( count < 0 )
        throw new ArgumentException ( "Count may not be negative." );

      // Drops the entry at index count. On a closed circle, parameter 2π lands on the same point
      // as 0.
      return 0.0.ArrayTo ( Math.PI * 2.0, count ).RemoveAt ( count );
    }

    public override double [] DivideByLength ( Circle instance, double length )
    {
      if ( length <= 0.0 )
        throw new ArgumentException ( "Length must be strictly positive." );

      // A zero circumference yields the single parameter 0.
      var circumference = instance.Circumference;
      if ( circumference.Equals ( 0.0 ) )
        return new double [ 1 ];

      // The length's share of the circumference times a full turn, which equals length/radius.
      // Radius 1 and length π/2 give a quarter-turn step.
      var angle = Math.PI * 2.0 * length / circumference;
      return 0.0.ArrayTo ( Math.PI * 2.0, angle );
    }

    public override double [] DivideByDistance ( Circle instance, double distance )
    {
      if ( distance <= 0.0 )
        throw new ArgumentException ( "Distance must be strictly positive." );

      // A chord of length c spans θ = 2·asin(c/(2r)), so radius 1 and distance 1 give π/3. A
      // distance longer than the diameter, or a zero radius, makes Asin return NaN, and the result
      // is then the single parameter 0.
      var angle = 2.0 * Math.Asin ( 0.5 * distance / instance.Radius );
      if ( double.IsNaN ( angle ) )
        return new double [ 1 ];
      return 0.0.ArrayTo ( Math.PI * 2.0, angle );
    }

    public override double [] IntersectWith ( Circle instance, Plane plane )
    {
      // Tangent contact gives one parameter, a secant gives two, and any other outcome gives none.
      switch ( Intersection.PlaneCircle ( plane, instance, out var t1, out var t2 ) )
      {
        case PlaneCircleIntersection.Tangent: return new [] { t1     };
        case PlaneCircleIntersection.Secant:  return new [] { t1, t2 };
      }

      return new double[ 0 ];
    }

    public override object FlipDirection ( Circle instance )
    {
      // Negating Y and Z keeps the X axis, so parameter 0 stays at the same point. The plane stays
      // right-handed while the direction of travel reverses.
      var plane = instance.Plane;
      plane.YAxis *= -1.0;
      plane.ZAxis *= -1.0;

      return new Circle ( plane, instance.Radius );
    }

    public override object FlipDirection ( Circle instance, Vector3d guide )
    {
      // A vector guide leaves the circle as it is.
      return instance;
    }

    public override object FlipDirection ( Circle instance, Plane guide, CurvePlaneOrientation orientation )
    {
      // Only Clockwise and AntiClockwise can flip the circle; Convergent and Divergent return it
      // unchanged.
      switch ( orientation )
      {
        case CurvePlaneOrientation.Clockwise:
          return IsClockwise ( guide, instance ) ? instance : FlipDirection ( instance );
        case CurvePlaneOrientation.AntiClockwise:
          return !IsClockwise ( guide, instance ) ? instance : FlipDirection ( instance );
        case CurvePlaneOrientation.Convergent:
        case CurvePlaneOrientation.Divergent:
          return instance;
        default:
          throw new ArgumentOutOfRangeException ( nameof ( orientation ), orientation, null );
      }
    }

    public static bool IsClockwise ( Plane plane, Circle circle )
    {
      var pn = plane.ZAxis;
      var cn = circle.Normal;

      // With a π/2 tolerance, IsParallelTo returns 0 or 1 for normals within about a quarter turn
      // of each other. The circle therefore counts as clockwise only when its normal points
      // roughly opposite to the plane's normal.
      if ( pn.IsParallelTo ( cn, Math.PI * 0.5 ) >= 0 )
        return false;

      return true;
    }

    public override object Trim ( Circle instance, Interval domain )
    {
      var min = domain.Min;
      var max = domain.Max;

      // A domain covering a full turn or more keeps the whole circle. Because Min and Max are
      // used, a reversed interval behaves like its increasing form. Otherwise an arc is built from
      // the start point, start tangent and end point, and then given the circle's center and
      // radius.
      if ( min + Math.PI * 2.0 <= max )
        return instance;
      
      return new Arc ( instance.PointAt ( min ), instance.TangentAt ( min ), instance.PointAt ( max ) ) {Center = instance.Center, Radius = instance.Radius};
    }

    public override void Split ( Circle instance, double parameter, out object below, out object above )
    {
      // The circle is not split: the parameter is ignored, the whole circle comes back as below,
      // and above is null.
      below = instance;
      above = null;
    }

    public override object Extend ( Circle instance, CurveExtension start, CurveExtension end )
    {
      if ( instance.Circumference.Equals ( 0.0 ) )
        return instance;

      // The circle comes back unchanged when it has no length or when the two extension lengths
      // sum to zero or more. Only a negative total reaches the arc construction.
      if ( start.Length + end.Length >= 0.0 )
        return instance;

      // Only the parameters are used, and the range flag from LengthToParameter is ignored;
      // wrapping brings each parameter back into 0..2π. Example: radius 1, start.Length −1 and
      // end.Length −1 give tm = 1 and tp = −1, which wraps to about 5.283, so the arc runs from 1
      // rad around to 5.283 rad.
      var ts = LengthToParameter ( instance, -start.Length, out var tm );
      var te = LengthToParameter ( instance,  end.Length, out var tp );

      tm = Maths.Wrap ( tm, 0.0, Math.PI * 2.0 );
      tp = Maths.Wrap ( tp, 0.0, Math.PI * 2.0 );

      var start_pt = instance.PointAt ( tm );
      var end_pt   = instance.PointAt ( tp );

      // Coincident end points would not define an arc, so the circle is returned.
      if ( start_pt.Equals ( end_pt ) )
        return instance;

      var start_tx = instance.TangentAt ( tm );
      var start_ty = start_tx;
      var arc      = new Arc ( start_pt, start_ty, end_pt );

      return arc;
    }

    public override bool IsLinear ( Circle instance, double tolerance )
    {
      return false;
    }

    public override void IsLinear ( Circle instance, out Line line, out double deviation )
    {
      // The nearest line is taken across the diameter from parameter 0 to π, and its deviation is
      // the radius.
      line      = new Line ( instance.PointAt ( 0.0 ), instance.PointAt ( Math.PI ) );
      deviation = instance.Radius;
    }

    public override bool IsPlanar ( Circle instance, double tolerance )
    {
      return true;
    }

    public override void IsPlanar ( Circle instance, out Plane plane, out double deviation )
    {
      plane     = instance.Plane;
      deviation = 0.0;
    }

    public override bool IsClosed ( Circle instance )
    {
      return true;
    }

    public override bool IsPeriodic ( Circle instance )
    {
      return false;
    }

    public override bool IsContinuous ( Circle instance, double parameter, Continuity continuity )
    {
      return true;
    }

    public override Interval GetDomain ( Circle instance )
    {
      return new Interval ( 0.0, Math.PI * 2.0 );
    }

    public override object SetDomain ( Circle instance, Interval domain )
    {
      // Only the exact domain 0..2π keeps the Circle; any other domain turns it into an ArcCurve
      // that carries that domain.
      if ( domain.T0.Equals ( 0.0 ) )
        if ( domain.T1.Equals ( Math.PI * 2.0 ) )
          return instance;

      return new ArcCurve ( instance ) { Domain = domain };
    }

    public override Interval [] GetSpans ( Circle instance )
    {
      return new [] { new Interval ( 0.0, Math.PI * 2.0 ) };
    }

    public override double FindClosestParameter ( Circle instance, Point3d point )
    {
      // Falls back to 0 when no closest parameter is found.
      return instance.ClosestParameter ( point, out var t ) ? t : 0.0;
    }

    public override double FindFurthestParameter ( Circle instance, Point3d point )
    {
      if ( !instance.ClosestParameter ( point, out var t ) )
        return 0.0;

      // The furthest point lies half a turn from the closest one, so t = 1.0 becomes about 4.142.
      t += Math.PI;
      t =  Maths.Wrap ( t, 0.0, Math.PI * 2.0 );

      return t;
    }

    public override void FindPositionExtremes ( Circle instance, Plane plane, out double minimum, out double maximum )
    {
      var normal = plane.ZAxis;
      // The plane's Z axis is projected into the circle's plane. The circle point nearest to the
      // center minus this vector is lowest along that axis, and the point half a turn later is
      // highest. Both parameters are wrapped into 0..2π.
      normal.Transform ( Rhino.Geometry.Transform.PlanarProjection ( instance.Plane ) );

      // A circle lying in a plane parallel to the target plane projects the plane's Z axis to zero,
      // which leaves no defined extremes.
      if ( normal.IsZero )
      {
        minimum   = 0.0;
        maximum   = 0.0;
        return;
      }

      instance.ClosestParameter ( instance.Center - normal, out minimum );
      maximum =  minimum + Math.PI;

      minimum = Maths.Wrap ( minimum, 0.0, Math.PI * 2.0 );
      maximum = Maths.Wrap ( maximum, 0.0, Math.PI * 2.0 );
    }

    public override void FindCurvatureExtremes ( Circle instance, out double minimum, out double maximum )
    {
      // Curvature is constant on a circle, so both extremes are reported at parameter 0.
      minimum = 0.0;
      maximum = 0.0;
    }

    public override double [] FindInflections ( Circle instance )
    {
      return new double [ 0 ];
    }

    public override void GetEndPoints ( Circle instance, out Point3d start, out Point3d end )
    {
      // Start and end coincide at parameter 0 because the circle is closed.
      start = instance.PointAt ( 0.0 );
      end   = start;
    }

    public override void GetEndTangents ( Circle instance, out Vector3d start, out Vector3d end )
    {
      start = instance.TangentAt ( 0.0 );
      end   = start;
    }

    public override BoundingBox BoundingBox ( Circle instance )
    {
      return instance.BoundingBox;
    }

    public override Point3d EvaluatePosition ( Circle instance, double parameter )
    {
      return instance.PointAt ( parameter );
    }

    public override Vector3d EvaluateTangent ( Circle instance, double parameter, CurveEvaluationSide side )
    {
      return instance.TangentAt ( parameter );
    }

    public override Vector3d EvaluateCurvature ( Circle instance, double parameter, CurveEvaluationSide side )
    {
      // A zero radius has no defined curvature and returns Vector3d.Unset. Otherwise the vector
      // points toward the center with length 1/r, for example 0.5 for radius 2.
      if ( instance.Radius.Equals ( 0.0 ) )
        return Vector3d.Unset;

      var point       = instance.PointAt ( parameter );
      var direction   = instance.Center - point;
      direction.Unitize ();
      direction *= 1.0 / instance.Radius;

      return direction;
    }

    public override Plane EvaluatePerpendicular ( Circle instance, double parameter, CurveEvaluationSide side )
    {
      var point    = instance.PointAt ( parameter );
      var tangent  = instance.TangentAt ( parameter );
      var normal   = point - instance.Center;
      // The plane sits on the curve, with X along tangent × radial and Y pointing outward from the
      // center.
      var binormal = Vector3d.CrossProduct ( tangent, normal );

      return new Plane ( point, binormal, normal );
    }

    public override Vector3d [] EvaluateDerivatives ( Circle instance, double parameter, CurveEvaluationSide side, int count )
    {
      // Derivatives come from an ArcCurve built from the circle.
      var arc = new ArcCurve ( instance );
      return arc.DerivativeAt ( parameter, count );
    }

    public override double GetLength ( Circle instance )
    {
      return instance.Circumference;
    }

    public override bool LengthToParameter ( Circle instance, double length, out double parameter )
    {
      if ( instance.Radius.Equals ( 0.0 ) )
      {
        parameter = 0.0;
        return false;
      }

      // The parameter is set even when it is out of range and the result is false, which Extend
      // relies on. Radius 2 and length 3 give 1.5 and true; length 20 gives 10 and false.
      parameter = AnglePerLength ( instance.Radius, length );
      return parameter >= 0.0 && parameter <= 2.0 * Math.PI;
    }

    public override bool ParameterToLength ( Circle instance, double parameter, out double length )
    {
      // Negative parameters still give a positive length, and values past 2π are not clipped.
      // Parameter π on radius 1 gives length π.
      var ratio = parameter / ( Math.PI * 2.0 );
      length = Math.Abs ( ratio * instance.Circumference );
      return true;
    }

    public override CurveDiscontinuity [] FindDiscontinuities ( Circle instance, Continuity continuityLimit )
    {
      return new CurveDiscontinuity [ 0 ];
    }

    public static double AnglePerLength ( double radius )
    {
      // Gives the angle swept by one unit of length.
      return AnglePerLength ( radius, 1.0 );
    }

    public static double AnglePerLength ( double radius, double length )
    {
      // A zero radius throws rather than dividing by zero. The radius's sign is dropped but the
      // length's sign is kept, so a negative length gives a negative angle.
      if ( radius.Equals ( 0.0 ) )
        throw new ArgumentException ( "Radius may not be zero." );

      if ( length.Equals ( 0.0 ) )
        return 0.0;

      return length / Math.Abs ( radius );
    }
  }
}
