using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using CurveComponents.Lines;

namespace CurveComponents.Circles
{
  /// <summary>
  /// Implements the "Tangent Arcs" component. This component creates an arc starting at the given
  /// start point, and which has the requested tangent. This arc ends on a target curve.
  /// The parameter on the target curve and an angle error are also produced.
  /// </summary>
  [Author("ExampleAuthor")]
  [IoId("00000000-f9a1-4b16-9326-eae562e456c2")]
  public sealed class TangentArcs1 : Component, IPinCushion
  {
    /// <summary>
    /// An output tangent arc data structure.
    /// </summary>
    private sealed class TangentArc : TangentCurve
    {
      /// <summary>
      /// The carried arc.
      /// </summary>
      public readonly Arc Arc;

      /// <summary>
      /// Create a new tangent arc.
      /// </summary>
      /// <param name="arc">The carried, tangent arc.</param>
      /// <param name="ta">The target curve parameter.</param>
      /// <param name="error">The angle error at the target curve.</param>
      internal TangentArc(Arc arc, double ta, double error)
        : base(ta, 0.0, error, arc.Length, arc.IsValid && !double.IsNaN(ta))
      {
        Arc = arc;
      }

      /// <summary>
      /// Create a new tangent arc from a tangent system and a parameter on the constraint curve.
      /// </summary>
      /// <param name="system">A tangent system.</param>
      /// <param name="a">A domain parameter against constraint curve curve A.</param>
      /// <returns>A TangentArc.</returns>
      internal static TangentArc Create(TangentSystem system, double a)
      {
        var pb = system.CurveA.PointAt(a);
        // The tag carries the arc start point and start tangent handed to the system in Process.
        var (pa, t) = ((Point3d, Vector3d))system.Tag;

        // A target point at the start point gives no arc, so it is marked invalid with infinite
        // error.
        if (pb.EpsilonEquals(pa, 1e-8))
        {
          return new(Arc.Unset, a, double.PositiveInfinity);
        }

        var arc = new Arc(pa, t, pb);

        if (!arc.IsValid)
        {
          return new(Arc.Unset, a, double.PositiveInfinity);
        }

        // The tangent at the arc end is compared with the target curve tangent to give the angle
        // error.
        var te = arc.TangentAt(arc.EndAngle);
        var error = system.ErrorAtA(a, te);
        return new(arc, a, error);
      }

      /// <inheritdoc />
      public override TangentCoincidence IsCoincident(TangentCurve other, double epsilon)
      {
        if (other is TangentArc b)
        {
          if (Arc.StartPoint.EpsilonEquals(b.Arc.StartPoint, epsilon)
            && Arc.EndPoint.EpsilonEquals(b.Arc.EndPoint, epsilon)
            && Arc.MidPoint.EpsilonEquals(b.Arc.MidPoint, epsilon))
          {
            return TangentCoincidence.Equal;
          }

          // An arc running the same path in the opposite direction also counts as equal.
          if (Arc.StartPoint.EpsilonEquals(b.Arc.EndPoint, epsilon)
            && Arc.EndPoint.EpsilonEquals(b.Arc.StartPoint, epsilon)
            && Arc.MidPoint.EpsilonEquals(b.Arc.MidPoint, epsilon))
          {
            return TangentCoincidence.Equal;
          }

          var spa = Arc.ClosestPoint(b.Arc.StartPoint);
          var epa = Arc.ClosestPoint(b.Arc.EndPoint);
          var mpa = Arc.ClosestPoint(b.Arc.MidPoint);

          var max = Maths.Max(spa.DistanceTo(b.Arc.StartPoint), epa.DistanceTo(b.Arc.EndPoint), mpa.DistanceTo(b.Arc.MidPoint));
          if (max <= epsilon) return TangentCoincidence.BSubsetOfA;

          var spb = b.Arc.ClosestPoint(Arc.StartPoint);
          var epb = b.Arc.ClosestPoint(Arc.EndPoint);
          var mpb = b.Arc.ClosestPoint(Arc.MidPoint);

          max = Maths.Max(spb.DistanceTo(Arc.StartPoint), epb.DistanceTo(Arc.EndPoint), mpb.DistanceTo(Arc.MidPoint));
          if (max <= epsilon) return TangentCoincidence.ASubsetOfB;
        }

        return TangentCoincidence.None;
      }

      /// <inheritdoc />
      public override TangentCurve TrimAwayOverlap(TangentSystem system)
      {
        var cA = system.CurveA;
        var spans = cA.Spans;
        var sIx = spans.FindInclusion(this.A);
        if (sIx < 0) return this;
        // The search starts with steps of 32 units of one thousandth of the span length, doubling
        // after a good step and quartering after a bad one; it stops after 63 tries or when the
        // step count reaches zero.
        var tCount = 32;
        var span = 1.0e-3 * spans[sIx].Length / tCount;
        if (span <= 0.0) return this;
        var dom = cA.Domain;
        // The walk along the target goes in the direction the target tangent agrees with the arc
        // start tangent.
        var reverse = cA.TangentAt(this.A).IsParallelTo(Arc.TangentAt(Arc.StartAngle)) > 0 ? +span : -span;
        var a = A;
        var best = this;
        for (var i = 1; i < 64; ++i)
        {
          if (tCount <= 0) break;
          var p = a + reverse * tCount;
          if (!dom.IncludesParameter(p))
          {
            tCount >>= 2;
            continue;
          }

          var arbitrary = TangentArc.Create(system, p);
          if (!Arc.AngleDomain.IncludesParameter(Arc.ClosestParameter(arbitrary.Arc.StartPoint)))
          {
            // We started curving away from this arc, it is not valid to compare
            // but we might be better off using the arc should we decrement the parameter.
            tCount >>= 2;
            continue;
          }

          // A candidate only a few representable steps worse than the current error is still
          // followed, so the walk is not stopped by rounding noise.
          if (arbitrary.Error > Error.Next(16))
          {
            // We are worse than this arc.
            tCount >>= 2;
            continue;
          }

          tCount <<= 1; // We are going the right direction so increase the step.
          a = p;
          if (arbitrary.Error <= this.Error)
          {
            // We are getting better.
            best = arbitrary;
          }
        }

        return best;
      }
    }

    /// <summary>
    /// Build a component that creates a tangent arc to a specific constraint curve.
    /// </summary>
    public TangentArcs1()
      : base(new Nomen("Tangent Arcs",
        "Create tangent circles or arcs between a point and a curve.",
        "Curve", "Conic", 20))
    {
    }

    /// <summary>
    /// Read a component instance from a stream.
    /// </summary>
    /// <param name="reader">Reader.</param>
    public TangentArcs1(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      var circ = new Circle(new Point3d(3.0, 2.0, 0), 1.0);
      inputs.AddPoint("Arc Start", "As", "Start point for tangent arcs.", Access.Item, Requirement.MayBeMissing).Set(Point3d.Origin);
      inputs.AddVector("Arc Tangent", "At", "Start direction of tangent arcs.").Set(Vector3d.XAxis);
      inputs.AddCurve("Target Curve", "Ct", "Constraining curve for tangent arcs.").Set(circ);
      inputs.AddEnum<TangentArcConstraint>("Method", "Mt", "Tangent arc output method.", TangentArcConstraint.Any);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddArc("Arcs", "Ar", "Arcs from the given point to the constraint curve.", Access.Twig);
      outputs.AddCurveLocus("Loci", "Lc", "Constraint curve loci at arc end points.", Access.Twig);
      outputs.AddAngle("Error", "Xd", "Tangent angle error at the constraint curve.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItem<Point3d>(0, out var p);
      access.GetItem<Vector3d>(1, out var t);
      access.GetCurve(2, out var target);
      access.GetItem(3, out TangentArcConstraint required);
      access.GetTolerance(out double epsilon);
      Angle angular = default;
      access.GetTolerance(out angular);

      var constraint = TangentConstraint.Any;
      switch (required)
      {
        case TangentArcConstraint.Along:
          constraint = TangentConstraint.Along;
          break;
        case TangentArcConstraint.Against:
          constraint = TangentConstraint.Against;
          break;
      }

      var system = new TangentSystem(target,
        constraint, null, TangentConstraint.Any,
        epsilon, angular.Radians, access.Solution.Token, (p, t));
      var all = system.FindAll((s, t) => TangentArc.Create(s, t));
      var arcs = new List<Arc>(all.Length);
      var errors = new List<Angle>(all.Length);
      var loci = new List<CurveLocus>(all.Length);
      // Solutions are read in reverse order, so outputs list them last found first.
      for (var i = all.Length - 1; i >= 0; --i)
      {
        var arc = all[i].Arc;
        switch (required)
        {
          case TangentArcConstraint.Circle:
            // The Circle method swaps each arc for the full circle on the same plane and radius.
            arc = new(new Circle(arc.Plane, arc.Radius), new Interval(0, 2.0 * Math.PI));
            break;
          case TangentArcConstraint.Shortest:
            // The reflex arc is the complementary arc on the same circle; the shorter or longer of
            // the pair is kept.
            var shortest = arc.Reflex();
            if (shortest.Length < arc.Length) arc = shortest;
            break;
          case TangentArcConstraint.Longest:
            var longest = arc.Reflex();
            if (longest.Length > arc.Length) arc = longest;
            break;
          case TangentArcConstraint.NonIntersecting:
            var c = target.Assistant.ConvertToRhinoCurve(target.Curve);
            // Any arc meeting the target more than once, beyond its touching end, is dropped from
            // the outputs.
            if (c is not null && Intersection.CurveCurve(c, new ArcCurve(arc), 1e-3, 1e-3).Count > 1) continue;
            break;
        }

        arcs.Add(arc);
        loci.Add((CurveLocus)all[i].A);
        // The error is stored in radians and converted to degrees here, 57.29577951308232 being
        // 180 over pi.
        errors.Add(Angle.FromDegrees(57.29577951308232 * all[i].Error));
      }

      // An empty result is only a warning; the empty lists are still written to the outputs.
      if (arcs.Count == 0)
      {
        access.AddWarning("No Tangents", "No tangent solutions within tolerance could be found for these inputs.");
      }

      access.SetTwig(0, Garden.TwigFromList(arcs));
      access.SetTwig(1, Garden.TwigFromList(loci));
      access.SetTwig(2, Garden.TwigFromList(errors));
    }
  }
}
