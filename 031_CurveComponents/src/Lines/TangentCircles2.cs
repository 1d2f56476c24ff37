/*
 * Finds circles tangent to two input curves that also best meet one extra condition taken from a
 * named tuple: area, radius, edge point, centre axis or centre curve. Process builds a
 * TangentSystem over both curves and hands it TangentCircle.Create as the candidate factory. Each
 * candidate's error is the sum of its two tangent angle errors and the AdditionalConstraint's
 * measure. When intersections are avoided, circles that meet either curve more than once are
 * dropped. The rest are written out as circles, loci on each curve and angle errors.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using static System.Math;

namespace CurveComponents.Lines
{
  [IoId("00000000-1db7-435b-8686-814955976cc0")]
  [Author("ObleDor")]
  public sealed class TangentCircles2 : Component, IPinCushion
  {
    public TangentCircles2() : base(new Nomen("Tangent Circles 2", "Create tangent circles between two curves and an additional constraint.", "Curve", "Conic", 20, Rank.Hidden)) { }
    public TangentCircles2(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Default inputs are a unit circle centred at (2,0,0) and a vertical line at x = -1 from y =
      // -2 to 2, with a radius of 1.25 as the extra constraint.
      var xCircle = new Circle(new Point3d(2, 0, 0), 1);
      var xLine = new Line(-1, -2, 0, -1, 2, 0);

      inputs.AddCurve("First Curve", "Ca", "First tangent constraint curve.").Set(xCircle);
      inputs.AddCurve("Second Curve", "Cb", "Second tangent constraint curve.").Set(xLine);

      inputs.AddTuple("Constraint", "Cs", "Additional constraint. Use the 'Circles Constraint' component to make one.").Set(
        new NTuple(("Radius", (IPear)Garden.Pear(1.25))));

      // Defaults to Avoid (false), which Process maps to TangentConstraint.NonIntersecting for
      // both curves.
      inputs.AddBoolean("Allow Intersections", "Cx", "Allow tangent circles which intersect with the constraint curves.",
        ("Allow", "Allow tangent circle solutions that intersect with the constraint curves."),
        ("Avoid", "Disallow tanent circle solutions that intersect with the constraint curves.")).Set(
          false
        );
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCircle("Circles", "Ci", "Circles connecting the first and second curve.", Access.Twig);
      outputs.AddCurveLocus("First Loci", "La", "Tangency loci on first curve.", Access.Twig);
      outputs.AddCurveLocus("Second Loci", "Lb", "Tangency loci on second curve.", Access.Twig);
      outputs.AddAngle("Error", "Xd", "Cumulative tangent angle error.", Access.Twig);
    }

    /// <summary>
    /// Declares the absolute and angular tolerance pins that the GetTolerance calls in Process
    /// read.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetCurve(0, out var curveA);
      access.GetCurve(1, out var curveB);
      access.GetItem(2, out NTuple additionalConstraint);
      access.GetItem(3, out bool intersect);

      // The same tangency constraint is applied to both curves; only the boolean input chooses
      // between Any and NonIntersecting.
      var constraint = intersect ? TangentConstraint.Any : TangentConstraint.NonIntersecting;
      // Parsing the tuple throws ArgumentException when a recognised key holds a value of the
      // wrong kind.
      var extra = new AdditionalConstraint(additionalConstraint);

      access.GetTolerance(out double apt);
      Angle ant = default;
      access.GetTolerance(out ant);

      // The angular tolerance is passed in radians, the same unit in which candidate tangent
      // errors are summed.
      var system = new TangentSystem(curveA, constraint, curveB, constraint, apt, ant.Radians, access.Solution.Token);

      // FindAll calls the factory with the system and a parameter on each curve, and every
      // candidate carries the extra constraint so that its error is added in.
      var solutions = system.FindAll((s, ta, tb) => TangentCircle.Create(s, ta, tb, extra));

      var circles = new List<Circle>(solutions.Length);
      var errors = new List<Angle>(solutions.Length);
      var leftLoci = new List<CurveLocus>(solutions.Length);
      var rightLoci = new List<CurveLocus>(solutions.Length);

      // Walks the solutions from last to first, so the outputs come out in reverse order of the
      // solutions array.
      for (int i = solutions.Length - 1; i >= 0; --i)
      {
        // If a Rhino intersection at 0.001 tolerance reports more than one event, the circle is
        // discarded. A single event is allowed, which leaves room for the tangent contact itself.
        // If the curve cannot be converted, the check is skipped.
        if (constraint == TangentConstraint.NonIntersecting)
        {
          var rc = curveA.Assistant.ConvertToRhinoCurve(curveA.Curve);

          if (!(rc is null) &&
            Intersection.CurveCurve(rc, new ArcCurve(solutions[i].Circle), 0.001, 0.001).Count > 1)
            continue;
        }

        // Same test against the second curve; a circle must pass both checks to be kept.
        if (constraint == TangentConstraint.NonIntersecting)
        {
          var rc = curveB.Assistant.ConvertToRhinoCurve(curveB.Curve);

          if (!(rc is null) &&
            Intersection.CurveCurve(rc, new ArcCurve(solutions[i].Circle), 0.001, 0.001).Count > 1)
            continue;
        }

        circles.Add(solutions[i].Circle);
        leftLoci.Add((CurveLocus)solutions[i].A);
        rightLoci.Add((CurveLocus)solutions[i].B);
        // Error is in radians and is scaled to degrees before being wrapped as an Angle; for
        // example, 0.01 becomes 0.573 degrees.
        errors.Add(Angle.FromDegrees((180.0 / PI) * solutions[i].Error));
      }

      // Warns when nothing survives, whether FindAll returned no solutions or every solution was
      // filtered out as intersecting.
      if (circles.Count == 0)
        access.AddWarning("No Tangents", "No tangent solutions within tolerance could be found for these inputs.");

      access.SetTwig(0, Garden.TwigFromList(circles));
      access.SetTwig(1, Garden.TwigFromList(leftLoci));
      access.SetTwig(2, Garden.TwigFromList(rightLoci));
      access.SetTwig(3, Garden.TwigFromList(errors));
    }


    /// <summary>
    /// Holds one extra condition on a candidate circle and turns it into a non-negative error.
    /// _type records the kind: 1 area, 2 radius, 3 edge point, 4 centre axis, 5 centre curve, 0
    /// none.
    /// </summary>
    internal sealed class AdditionalConstraint
    {
      internal const string NameArea = "Area";
      internal const string NameRadius = "Radius";
      internal const string NamePoint = "Point";
      internal const string NameLine = "Axis";
      internal const string NameCurve = "Curve";

      private readonly int _type;

      /// <summary>
      /// Keys are trimmed and word-cased before matching. The first recognised key decides the type
      /// and ends the loop, and unknown keys are skipped. A tuple with no recognised key leaves
      /// type 0, for which MeasureError returns 0.
      /// </summary>
      public AdditionalConstraint(NTuple tuple)
      {
        foreach (var (key, value) in tuple.Elements)
        {
          var name = Prose.ToWordCase(key.Trim());
          switch (name)
          {
            case NameArea:
              if (NumberLikeData.ToDouble(value.Item, out var area))
              {
                _type = 1;
                Area = area;
                return;
              }
              throw new ArgumentException($"Circle tangent constraints of type '{NameArea}' must have numeric values.");

            case NameRadius:
              if (NumberLikeData.ToDouble(value.Item, out var radius))
              {
                _type = 2;
                Radius = radius;
                return;
              }
              throw new ArgumentException($"Circle tangent constraints of type '{NameRadius}' must have numeric values.");

            case NamePoint:
              if (value.Item is Point3d point)
              {
                _type = 3;
                EdgePoint = point;
                return;
              }
              throw new ArgumentException($"Circle tangent constraints of type '{NamePoint}' must have point coordinate values.");

            // An Axis value may be a Line or any linear curve; for a curve, the axis runs from the
            // curve's start point to its end point.
            case NameLine:
              if (value.Item is Line line)
              {
                _type = 4;
                CentreAxis = line;
                return;
              }
              else if (CurveBroker.ToRhinoCurve(value.Item) is Curve lineCanditate && lineCanditate.IsLinear())
              {
                _type = 4;
                CentreAxis = new Line(lineCanditate.PointAtStart, lineCanditate.PointAtEnd);
                return;
              }
              throw new ArgumentException($"Circle tangent constraints of type '{NameLine}' must have line values.");

            case NameCurve:
              if (CurveBroker.ToRhinoCurve(value.Item) is Curve curve)
              {
                _type = 5;
                CentreCurve = curve;
                return;
              }
              throw new ArgumentException($"Circle tangent constraints of type '{NameCurve}' must have curve values.");
          }
        }
      }

      /// <summary>
      /// Area wins whenever it is finite, and radius is used only when area is NaN or infinite. For
      /// example, (NaN, 2) gives a radius constraint of 2, while two non-finite values leave type
      /// 0.
      /// </summary>
      public AdditionalConstraint(double area, double radius)
      {
        Area = area;
        Radius = radius;

        if (!double.IsNaN(area) && double.IsFinite(area))
        {
          _type = 1;
          return;
        }

        if (!double.IsNaN(radius) && double.IsFinite(radius))
        {
          _type = 2;
          return;
        }
      }

      /// <summary>
      /// An invalid point gives type 0, so the constraint then adds no error.
      /// </summary>
      public AdditionalConstraint(Point3d point)
      {
        Area = double.NaN;
        Radius = double.NaN;

        EdgePoint = point;
        _type = point.IsValid ? 3 : 0;
      }

      public AdditionalConstraint(Line line)
      {
        Area = double.NaN;
        Radius = double.NaN;

        CentreAxis = line;
        _type = line.IsValid ? 4 : 0;
      }

      /// <summary>
      /// A null curve gives type 0, so MeasureError never reaches the centre-curve case without a
      /// curve.
      /// </summary>
      public AdditionalConstraint(Curve curve)
      {
        Area = double.NaN;
        Radius = double.NaN;

        CentreCurve = curve;
        _type = curve is null ? 0 : 5;
      }

      public double Area { get; }
      public double Radius { get; }

      public Point3d EdgePoint { get; }
      public Line CentreAxis { get; }
      public Curve CentreCurve { get; }

      /// <summary>
      /// Returns the mismatch between the circle and the condition, in the condition's own units.
      /// For an area of 10 and a circle of radius 1, the result is |10 - 3.1416| = 6.858.
      /// </summary>
      public double MeasureError(Circle circle)
      {
        switch (_type)
        {
          case 1: // Area
            return Abs(Area - PI * circle.Radius * circle.Radius);

          case 2: // Radius
            return Abs(Radius - circle.Radius);

          case 3: // EdgePoint
            return EdgePoint.DistanceTo(circle.ClosestPoint(EdgePoint));

          case 4: // CentreAxis
            {
              var point = circle.Center;
              // The closest point is taken on the infinite line through CentreAxis, not only on
              // its segment.
              return point.DistanceTo(CentreAxis.ClosestPoint(circle.Center, false));
            }

          case 5: // CentreCurve
            {
              // If no closest point can be found on the centre curve, the circle's radius is
              // returned as the error.
              if (!CentreCurve.ClosestPoint(circle.Center, out double t))
                return circle.Radius;

              var point = CentreCurve.PointAt(t);
              return point.DistanceTo(circle.Center);
            }
        }

        return 0;
      }
    }


    /// <summary>
    /// A tangent solution whose geometry is a whole circle. Its Length is the circumference, and it
    /// is valid only when the circle is valid and neither parameter is NaN.
    /// </summary>
    private sealed class TangentCircle : TangentCurve
    {
      public readonly Circle Circle;
      public readonly AdditionalConstraint Constraint;

      internal TangentCircle(Circle circle, double ta, double tb, double error, AdditionalConstraint constraint)
        : base(ta, tb, error, circle.Circumference, circle.IsValid && !double.IsNaN(ta + tb))
      {
        Circle = circle;
        Constraint = constraint;
      }

      internal static TangentCircle Create(TangentSystem system, double a, double b, AdditionalConstraint constraint)
      {
        var pt = system.CurveA.PointAt(a);
        var pu = system.CurveB.PointAt(b);
        var tu = system.CurveA.TangentAt(a);
        var tv = system.CurveB.TangentAt(b);

        // Coincident curve points cannot define a circle, so the candidate gets an unset circle
        // and infinite error.
        if (pt.EpsilonEquals(pu, 1e-8))
          return new TangentCircle(Circle.Unset, a, b, double.PositiveInfinity, constraint);

        // arc1 starts at pu tangent to curve B and ends at pt. Its end tangent tv1 is combined
        // with curve A's tangent to give the start direction of arc0, which runs from pt to pu.
        // The circle is then rebuilt from arc0's plane, whose origin is the arc centre, and from
        // its radius.
        var arc1 = new Arc(pu, tv, pt);
        var tv1 = arc1.TangentAt(arc1.EndAngle);
        var arc0 = new Arc(pt, tu - tv1, pu);

        var circle = new Circle(arc0.Plane, arc0.Radius);

        if (!circle.IsValid)
          return new TangentCircle(Circle.Unset, a, b, double.PositiveInfinity, constraint);

        // Each tangent error compares arc0's direction at one end with the curve tangent at that
        // parameter. The extra constraint's error is then added unscaled.
        var ea = system.ErrorAtA(a, arc0.TangentAt(arc0.StartAngle));
        var eb = system.ErrorAtB(b, arc0.TangentAt(arc0.EndAngle));
        var ed = constraint.MeasureError(circle);

        return new TangentCircle(circle, a, b, ea + eb + ed, constraint);
      }

      /// <summary>
      /// Two circles count as equal when their centres agree within epsilon and their normals are
      /// parallel or opposite within 0.001; the radius is not compared.
      /// </summary>
      public override TangentCoincidence IsCoincident(TangentCurve other, double epsilon)
      {
        if (other is TangentCircle circle)
        {
          if (Circle.Center.EpsilonEquals(circle.Circle.Center, epsilon) &&
            Circle.Normal.IsParallelTo(circle.Circle.Normal, 0.001) != 0)
          {
            return TangentCoincidence.Equal;
          }
        }

        return TangentCoincidence.None;
      }

      /// <summary>
      /// Circles have no overlap to trim, so the solution is returned unchanged.
      /// </summary>
      public override TangentCurve TrimAwayOverlap(TangentSystem system)
        => this;
    }
  }
}
