/*
 * Finds three-point arcs that start on one curve, pass through a given interior point and end on a
 * second curve, scored by how far their end tangents depart from the curves. Process maps the two
 * enum choices to tangency constraints. It then gives the curves, tolerances and point to a
 * TangentSystem, whose candidates are built by TangentArc.Create. Results may be turned into full
 * circles or their shorter or longer complement, or filtered for crossings. They are output as
 * arcs, curve loci and angular errors. TangentArc also overrides IsCoincident and TrimAwayOverlap
 * from TangentCurve.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;
using CurveComponents.Lines;
using Grasshopper2.UI;

namespace CurveComponents.Circles;

[IoId("00000000-a502-4da4-8089-55665d97ded0"), Author("ObleDor")]
public sealed class TangentArcs2 : Component, IPinCushion
  {
  public TangentArcs2() : base(new Nomen(name: "Tangent Arcs Point",
                                         info: "Create 3-point tangent arcs connecting two curves.",
                                         chapter: "Curve", section: "Conic", slot: 20, rank: Rank.Vital))
   { }

  public TangentArcs2(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
   {
    inputs.AddCurve(name: "First Curve", code: "Ca",
                    info: "First curve for tangent arcs.",
                    access: Access.Item).Set(new object[] { new Circle(Plane.WorldXY, 3.0) });
 
    inputs.AddCurve(name: "Second Curve", code: "Cb",
                    info: "Second curve for tangent arcs.",
                    access: Access.Item).Set(new object[] { new Circle(new Point3d(8.0, 0.0, 0.0), 2.0) });
    
    inputs.AddPoint(name: "Interior Point", code: "Pt",
                    info: "Point on arc interior.",
                    access: Access.Item).Set(new Point3d[] { new Point3d(5.0, 0.5, 0.0) });

    inputs.AddEnum(name: "First Constraint", code: "Ma",
                   info: "Tangency constraint along the first curve.",
                   TangentArcConstraint.Any);

    inputs.AddEnum(name: "Second Constraint", code: "Mb",
                   info: "Tangency constraint along the second curve.",
                   TangentArcConstraint.Any);
   }

  protected override void AddOutputs(OutputAdder outputs)
   {
    outputs.AddArc(name: "Arcs", code: "Ar",
                   info: "Arcs connecting the first and the second curve.", access: Access.Twig);

    outputs.AddCurveLocus(name: "First Loci", code: "La",
                          info: "Loci at arc start points on the first curve.", access: Access.Twig);

    outputs.AddCurveLocus(name: "Second Loci", code: "Lb",
                          info: "Loci at arc end points on the second curve.", access: Access.Twig);

    outputs.AddAngle(name: "Error", code: "Xd",
                     info: "Cumulative tangent angle error.", access: Access.Twig);
   }

  /// <summary>
  /// Exposes the absolute and angular tolerance pins, which match the two GetTolerance reads in
  /// Process.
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
    access.GetCurve(0, out ICurve? curveA);
    access.GetCurve(1, out ICurve? curveB);
    access.GetItem(2, out Point3d point);

    access.GetItem(3, out TangentArcConstraint aT);
    access.GetItem(4, out TangentArcConstraint bT);

    // Both stay Any unless a switch below maps Along, Against or NonIntersecting. Circle, Shortest
    // and Longest never reach TangentConstraint; they only reshape the results.
    TangentConstraint ca = TangentConstraint.Any;
    TangentConstraint cb = TangentConstraint.Any;

    // A whole-arc choice on either side is copied to both. For example, Shortest on A and Circle
    // on B both become Circle.
    if (aT == TangentArcConstraint.Circle || bT == TangentArcConstraint.Circle)
     {
      aT = TangentArcConstraint.Circle;
      bT = TangentArcConstraint.Circle;
     }
    else if (aT == TangentArcConstraint.Shortest || bT == TangentArcConstraint.Shortest)
     {
      aT = TangentArcConstraint.Shortest;
      bT = TangentArcConstraint.Shortest;
     }
    else if (aT == TangentArcConstraint.Longest || bT == TangentArcConstraint.Longest)
     {
      aT = TangentArcConstraint.Longest;
      bT = TangentArcConstraint.Longest;
     }

    switch (aT)
     {
      case TangentArcConstraint.Along: ca = TangentConstraint.Along; break;
      case TangentArcConstraint.Against: ca = TangentConstraint.Against; break;
      case TangentArcConstraint.NonIntersecting: ca = TangentConstraint.NonIntersecting; break;
     }

    switch (bT)
     {
      case TangentArcConstraint.Along: cb = TangentConstraint.Along; break;
      case TangentArcConstraint.Against: cb = TangentConstraint.Against; break;
      case TangentArcConstraint.NonIntersecting: cb = TangentConstraint.NonIntersecting; break;
     }

    access.GetTolerance(out double absoluteTolerance);
    Angle angleTolerance = default;
    access.GetTolerance(out angleTolerance);

    // TrimAwayOverlap later casts system.Tag to a Point3d when it rebuilds arcs.
    TangentSystem system = new(curveA, ca, curveB, cb, absoluteTolerance, angleTolerance.Radians,
                               access.Solution.Token, point);
    // Each parameter pair the system proposes, a on curve A and b on curve B, becomes a candidate
    // through TangentArc.Create using the same interior point.
    TangentArc[] all = system.FindAll<TangentArc>((sys, a, b) => TangentArc.Create(sys, a, b, point));

    List<Arc> arcs = new(all.Length);
    List<Angle> errors = new(all.Length);
    List<CurveLocus> locii = new(all.Length);
    List<CurveLocus> locij = new(all.Length);

    // The loop walks backwards, so outputs come in reverse order. A skipped arc adds to none of
    // the four lists, which keeps them aligned.
    for (int i = all.Length - 1; i >= 0; i--)
     {
      Arc arc = all[i].Arc;

      // Keeps the arc's plane and radius but sweeps the full 0 to 2π, giving the whole circle
      // through both contact points and the interior point.
      if (aT == TangentArcConstraint.Circle)
                arc = new Arc(new Circle(arc.Plane, arc.Radius), new Interval(0.0, Math.PI * 2.0));

            else if (aT == TangentArcConstraint.Shortest)
     {
      // Reflex gives the complementary arc on the same circle; the shorter of the two is kept.
      Arc a = arc.Reflex();

      if (a.Length < arc.Length)
                    arc = a;
     }

    else if (aT == TangentArcConstraint.Longest)
     {
      // As with Shortest, but the longer of the arc and its complement is kept.
      Arc a = arc.Reflex();
      if (a.Length > arc.Length)
                    arc = a;
     }

    else
     {
      // The crossing checks run only when no whole-arc option is active. A curve that cannot be
      // turned into a Rhino curve skips its check.
      if (aT == TangentArcConstraint.NonIntersecting)
       {
        Curve? o = curveA.Assistant.ConvertToRhinoCurve(curveA.Curve);

        if (o is not null)
         {
          // The arc ends on this curve, so one intersection event is allowed. Two or more mean the
          // arc meets the curve again, and it is dropped.
          int count = Intersection.CurveCurve(o, new ArcCurve(arc), 0.001, 0.001)!.Count;

          if (count > 1)
                        continue;
         }
       }

      if (bT == TangentArcConstraint.NonIntersecting)
       {
        Curve? o = curveB.Assistant.ConvertToRhinoCurve(curveB.Curve);

        if (o is not null)
         {
          int count = Intersection.CurveCurve(o, new ArcCurve(arc), 0.001, 0.001)!.Count;

          if (count > 1)
                        continue;
         }
       }
     }

    arcs.Add(arc);
    locii.Add(all[i].A);
    locij.Add(all[i].B);
    // The error is in radians. Converting it to degrees and then reading it with FromDegrees keeps
    // the same angle: 0.01 rad becomes about 0.573°, an Angle of 0.01 rad.
    errors.Add(Angle.FromDegrees(180.0 / Math.PI * all[i].Error));
   }

    // The warning does not stop output; all four twigs are still set, empty.
    if (arcs.Count == 0)
     {
      access.AddWarning("No Tangents", "No tangent solutions within tolerance could be found for these inputs.");
     }

    access.SetTwig(0, Garden.TwigFromList(arcs));
    access.SetTwig(1, Garden.TwigFromList(locii));
    access.SetTwig(2, Garden.TwigFromList(locij));
    access.SetTwig(3, Garden.TwigFromList(errors));
   }

  /// <summary>
  /// A candidate arc with its parameters on both curves and its summed tangent error. It is valid
  /// only if the arc is valid and neither parameter is NaN, since a NaN in either one makes ta + tb
  /// NaN.
  /// </summary>
  sealed class TangentArc : TangentCurve
   {
    public readonly Arc Arc;

    internal TangentArc(Arc arc, double ta, double tb, double error) : base(ta, tb, error, arc.Length,
                                                                            arc.IsValid && !double.IsNaN(ta + tb))
     {
      this.Arc = arc;
     }

    internal static TangentArc Create(TangentSystem system, double a, double b, Point3d point)
     {
      // If the ends coincide within 1e-8, or the three-point arc is invalid, the result is an
      // Unset arc with infinite error.
      Point3d ca = system.CurveA.PointAt(a);
      Point3d cb = system.CurveB.PointAt(b);

      if (ca.EpsilonEquals(cb, 1e-8))
       {
        return new TangentArc(Arc.Unset, a, b, double.PositiveInfinity);
       }

      Arc arc = new(ca, point, cb);
      if (!arc.IsValid) { return new TangentArc(Arc.Unset, a, b, double.PositiveInfinity); }

      // The error adds the system's measure of the start tangent against curve A at a to its
      // measure of the end tangent against curve B at b.
      Vector3d va = arc.TangentAt(arc.StartAngle);
      Vector3d vb = arc.TangentAt(arc.EndAngle);
      double ea = system.ErrorAtA(a, va);
      double eb = system.ErrorAtB(b, vb);

      return new TangentArc(arc, a, b, ea + eb);
     }

    /// <summary>
    /// Returns Equal when the start, end and mid points match within epsilon, in the same or
    /// reversed direction. Otherwise it tests whether the other arc's three points lie on this arc
    /// (BSubsetOfA) or this arc's points lie on the other (ASubsetOfB). Anything else, including a
    /// non-TangentArc, gives None.
    /// </summary>
    public override TangentCoincidence IsCoincident(TangentCurve other, double epsilon)
     {
            if (other is TangentArc arc)
     {
      if (this.Arc.StartPoint.EpsilonEquals(arc.Arc.StartPoint, epsilon) &&
          this.Arc.EndPoint.EpsilonEquals(arc.Arc.EndPoint, epsilon) && 
          this.Arc.MidPoint.EpsilonEquals(arc.Arc.MidPoint, epsilon))
                {
                    return TangentCoincidence.Equal;
                }
                else if (this.Arc.StartPoint.EpsilonEquals(arc.Arc.EndPoint, epsilon) &&
          this.Arc.EndPoint.EpsilonEquals(arc.Arc.StartPoint, epsilon) && 
          this.Arc.MidPoint.EpsilonEquals(arc.Arc.MidPoint, epsilon))
                {
                    return TangentCoincidence.Equal;
                }

      Point3d pa = this.Arc.ClosestPoint(arc.Arc.StartPoint);
      Point3d pb = this.Arc.ClosestPoint(arc.Arc.EndPoint);
      Point3d pc = this.Arc.ClosestPoint(arc.Arc.MidPoint);

      double d = Maths.Max(pa.DistanceTo(arc.Arc.StartPoint), pb.DistanceTo(arc.Arc.EndPoint),
                           pc.DistanceTo(arc.Arc.MidPoint));

      if (d <= epsilon) { return TangentCoincidence.BSubsetOfA; }

      pa = arc.Arc.ClosestPoint(this.Arc.StartPoint);
      pb = arc.Arc.ClosestPoint(this.Arc.EndPoint);
      pc = arc.Arc.ClosestPoint(this.Arc.MidPoint);

      d = Maths.Max(pa.DistanceTo(this.Arc.StartPoint), pb.DistanceTo(this.Arc.EndPoint),
                    pc.DistanceTo(this.Arc.MidPoint));

      if (d <= epsilon) { return TangentCoincidence.ASubsetOfB; }
     }

    return TangentCoincidence.None;
   }

  /// <summary>
  /// Moves the start parameter along curve A in growing or shrinking steps. It returns the last
  /// accepted trial whose error is at most this arc's error. It returns this arc when no span holds
  /// A or the step is zero.
  /// </summary>
  public override TangentCurve TrimAwayOverlap(TangentSystem system)
   {
    ICurve a = system.CurveA;
    Interval[] spans = a.Spans;

    int ci = spans.FindInclusion(this.A);
    if (ci < 0) { return this; }

    int iters = 32;
    const int iterations = 64;
    // The first probe moves 0.001 of the span: for a span of length 10, d is 0.0003125 and d * 32
    // is 0.01.
    double d = 0.001 * spans[ci].Length / iters;

    if (d <= 0.0) { return this; }

    Interval domain = a.Domain;
    Vector3d tangent = a.TangentAt(this.A);
    // IsParallelTo returns 1 only for parallel vectors. So when curve A's tangent is anti-parallel
    // or not parallel to the arc's start tangent, the step runs toward lower parameters.
    if (tangent.IsParallelTo(this.Arc.TangentAt(this.Arc.StartAngle)) <= 0) d = -d;

    double lo = this.A;
    TangentArc bst = this;

    // Each rejection divides the step count by four and each acceptance doubles it. Starting from
    // 32, three rejections in a row (8, 2, 0) end the search before the 63-iteration cap.
    for (int i = 1; i < iterations; i++)
     {
      if (iters <= 0) { break; }

      double hi = lo + (d * iters);

      if (!domain.IncludesParameter(hi))
       {
        iters >>= 2;
        continue;
       }

      // Keeps the end parameter B fixed and rebuilds the arc through the point read from
      // system.Tag.
      TangentArc trial = Create(system, hi, this.B, (Point3d)system.Tag!);

      // A trial whose start point projects outside this arc's angle domain is rejected, and the
      // step shrinks.
      if (!this.Arc.AngleDomain.IncludesParameter(this.Arc.ClosestParameter(trial.Arc.StartPoint)))
       {
        iters >>= 2;
        continue;
       }

      // A trial is accepted up to Error.Next(16), but it replaces the best only if its error is no
      // greater than this arc's own Error.
      if (trial.Error > Error.Next(16))
       {
        iters >>= 2;
        continue;
       }

      iters <<= 1;
      lo = hi;

      if (trial.Error <= Error) { bst = trial; }
     }

    return bst;
   }
  }
 }
