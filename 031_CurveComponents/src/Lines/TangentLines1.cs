/*
 * Finds lines from a source point that touch a curve tangentially. Process runs a single-curve
 * TangentSystem with TangentLine.Create as the candidate factory. Each candidate is the line from
 * the point to a curve parameter, and its error compares that line with the curve tangent there.
 * Under NonIntersecting, lines that meet the curve more than once are dropped, and the rest are
 * output as lines, loci and angle errors. TangentLine also defines how overlapping solutions are
 * recognised and how one lying along the curve is slid back.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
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
  [IoId("00000000-0f93-4990-83df-57454a3860f0")]
  [Author("ObleDor")]
  public sealed class TangentLines1 : Component, IPinCushion
  {
    public TangentLines1() : base(new Nomen("Tangent Lines 1", "Create tangent lines from a point to a curve", "Curve", "Line", 2)) { }
    public TangentLines1(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default target is a degree-3 curve interpolated through a zigzag between y = 0 and y =
      // 1, with the source point above its right end at (6,2,0).
      var xCurve =
        Curve.CreateInterpolatedCurve(
          new Point3d[]
          {
            new Point3d(-3,0,0),
            new Point3d(-2,1,0),
            new Point3d(-1,0,0),
            new Point3d(0,1,0),
            new Point3d(1,0,0),
            new Point3d(2,1,0),
            new Point3d(3,0,0),
            new Point3d(4,1,0),
            new Point3d(5,0,0),
            new Point3d(6,1,0),
          }, 3
        );

      inputs.AddPoint("Source Point", "Pt", "Source point for tangent lines start.").Set(
        new Point3d(6, 2, 0));
      inputs.AddCurve("Target Curve", "Cr", "Target curve for tangent lines.").Set(
        xCurve);
      inputs.AddEnum("Constraint", "Mt", "Tangency constraint along curve.", TangentConstraint.Any);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddLine("Lines", "Ln", "Lines starting at the point, tangent to the curve within angular tolerance.", Access.Twig);
      outputs.AddCurveLocus("Loci", "Lc", "Loci at line end points on curve.", Access.Twig);
      outputs.AddAngle("Error", "Xd", "Tangent angle error, as measured between the line and the curve at the point of coincidence.", Access.Twig);
    }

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
      access.GetItem(0, out Point3d point);
      access.GetCurve(1, out var curve);
      access.GetItem(2, out TangentConstraint constraint);

      access.GetTolerance(out double apt);
      Angle ant = default;
      access.GetTolerance(out ant);

      // No second curve is given, so the factory receives only one parameter per candidate.
      var system = new TangentSystem(curve, constraint, null, TangentConstraint.Any, apt, ant.Radians, access.Solution.Token);

      var solutions = system.FindAll((s, t) => TangentLine.Create(s, t, point));

      var lines = new List<Line>(solutions.Length);
      var errors = new List<Angle>(solutions.Length);
      var loci = new List<CurveLocus>(solutions.Length);

      // Iterates backwards, so outputs are in reverse order of the solutions array. A line
      // survives the NonIntersecting test with at most one intersection event against the curve.
      for (int i = solutions.Length - 1; i >= 0; --i)
      {
        if (constraint == TangentConstraint.NonIntersecting)
        {
          var rc = curve.Assistant.ConvertToRhinoCurve(curve.Curve);

          if (!(rc is null) &&
            Intersection.CurveCurve(rc, new LineCurve(solutions[i].Line), 0.001, 0.001).Count > 1)
            continue;
        }

        lines.Add(solutions[i].Line);
        loci.Add((CurveLocus)solutions[i].A);
        // The radian error is scaled to degrees; for example, 0.02 becomes 1.146 degrees.
        errors.Add(Angle.FromDegrees((180.0 / PI) * solutions[i].Error));
      }

      if (lines.Count == 0)
        access.AddWarning("No Tangents", "No tangent solutions within tolerance could be found for these inputs.");

      access.SetTwig(0, Garden.TwigFromList(lines));
      access.SetTwig(1, Garden.TwigFromList(loci));
      access.SetTwig(2, Garden.TwigFromList(errors));
    }

    private sealed class TangentLine : TangentCurve
    {
      public readonly Line Line;

      /// <summary>
      /// B is fixed at 0 because there is no second curve, and Length is the line's length.
      /// </summary>
      internal TangentLine(Line line, double ta, double error)
        : base(ta, 0.0, error, line.Length, line.IsValid && !double.IsNaN(ta))
      {
        Line = line;
      }

      internal static TangentLine Create(TangentSystem system, double a, Point3d point)
      {
        var pt = system.CurveA.PointAt(a);

        // A curve point lying on the source point gives no direction, so the candidate gets an
        // unset line and infinite error.
        if (pt.EpsilonEquals(point, 1e-8))
          return new TangentLine(Line.Unset, a, double.PositiveInfinity);

        var line = new Line(point, pt);

        if (!line.IsValid)
          return new TangentLine(Line.Unset, a, double.PositiveInfinity);

        // The error compares the line's direction from the source point with the curve tangent at
        // a.
        var td = line.Direction;
        var eb = system.ErrorAtA(a, td);

        return new TangentLine(line, a, eb);
      }

      /// <summary>
      /// Lines are equal when both ends match in either orientation. Otherwise the result is
      /// BSubsetOfA when both ends of other lie within epsilon of this finite segment, and
      /// ASubsetOfB the other way round.
      /// </summary>
      public override TangentCoincidence IsCoincident(TangentCurve other, double epsilon)
      {
        if (other is TangentLine line)
        {
          if (Line.From.EpsilonEquals(line.Line.From, epsilon) &&
            Line.To.EpsilonEquals(line.Line.To, epsilon))
          {
            return TangentCoincidence.Equal;
          }

          if (Line.From.EpsilonEquals(line.Line.To, epsilon) &&
            Line.To.EpsilonEquals(line.Line.From, epsilon))
          {
            return TangentCoincidence.Equal;
          }

          double da = Line.DistanceTo(line.Line.From, true);
          double db = Line.DistanceTo(line.Line.To, true);
          if (Max(da, db) <= epsilon)
            return TangentCoincidence.BSubsetOfA;

          double dc = line.Line.DistanceTo(Line.From, true);
          double dd = line.Line.DistanceTo(Line.To, true);
          if (Max(dc, dd) <= epsilon)
            return TangentCoincidence.ASubsetOfB;
        }

        return TangentCoincidence.None;
      }

      /// <summary>
      /// Slides the tangent parameter with an adaptive step. Each accepted probe doubles depth and
      /// moves a, while each probe that is off the domain, projects outside the segment or has too
      /// large an error quarters depth. The search stops when depth reaches 0 or after 63 probes;
      /// three rejections in a row from 32 go 8, 2, 0.
      /// </summary>
      public override TangentCurve TrimAwayOverlap(TangentSystem system)
      {
        int depth = 32;

        var curve = system.CurveA;
        var spans = curve.Spans;
        int spanAt = spans.FindInclusion(A);

        if (spanAt < 0)
          return this;

        // For a span of length 2 the step is 0.0000625, so the first probe moves the parameter by
        // 0.002, which is 0.001 of the span.
        double step = 0.001 * spans[spanAt].Length / depth; // Initial step factor.

        if (step <= 0.0) return this;

        var domain = curve.Domain;
        // The search moves against the line's direction, so the tangent point slides back towards
        // the source point over any part of the curve the line overlaps.
        double bias = curve.TangentAt(A).IsParallelTo(Line.UnitTangent) > 0 ? -step : step;

        double a = A;
        var curr = this;

        for (int i = 1; i < 64; ++i)
        {
          if (depth <= 0) break;

          double ia = a + bias * depth;

          if (!domain.IncludesParameter(ia))
          {
            depth >>= 2;
            continue;
          }

          var it = TangentLine.Create(system, ia, Line.From);

          // Checks within line bounds
          {
            // The probe line is rebuilt from this line's start point, so From is always that start
            // point. The test checks whether its end on the curve still projects onto this segment.
            double l = Line.ClosestParameter(it.Line.To);

            if (l < 0 || l > 1)
            {
              depth >>= 2;
              continue;
            }
          }

          // Probes are judged against this solution's Error, not against the best found so far. A
          // probe above the Error.Next(16) bound is rejected. One within it advances a, but it
          // replaces the result only when its error is no worse than Error.
          if (it.Error > Error.Next(16))
          {
            depth >>= 2;
            continue;
          }
          else
          {
            depth <<= 1;
            a = ia;
            if (it.Error <= Error) curr = it;
          }
        }

        return curr;
      }
    }
  }
}
