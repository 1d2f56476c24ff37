/*
 * Builds a curve that passes through each input point with the matching tangent direction, from
 * paired point and vector lists. Process pairs the inputs, drops incomplete pairs, and then picks
 * one of two fits. The cubic fit builds tangent handles straight into a control-point curve. The
 * degree 5 fit gives each point a group of control points and moves the interior groups over
 * several passes until each one lines up with its point and tangent. Each Handle owns one group
 * and writes it into the shared NurbsCurve. Every handle adjusts against the same curve before any
 * of them writes back.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CurveComponents.Freeform
{
  [IoId("00000000-9bfe-4eb8-a5f9-81b3e6816ffd")]
  [Author("PeterK")]
  public sealed class CurveThroughTangents : Component
  {
    public CurveThroughTangents() : base(new Nomen("Curve Through Tangents", "Create a curve through a sequence of points and tangents.", "Curve", "Freeform", 1, Rank.Normal)) { }
    public CurveThroughTangents(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Points", "Pt", "Points to interpolate.", Access.Twig)
      .Set([new Point3d(0.0, 0.0, 0.0), new Point3d(5.0, 5.0, 0.0), new Point3d(10.0, 0.0, 0.0), new Point3d(5.0, -5.0, 0.0)]);
      inputs.AddVector("Tangents", "Tn", "Tangent constraint for each point.", Access.Twig)
      .Set([Vector3d.XAxis, Vector3d.XAxis, -Vector3d.YAxis, -Vector3d.XAxis]);

      // Blend scales each handle length relative to the neighbouring chord lengths. With the
      // default of one third, a cubic segment whose tangents follow its chord gets inner control
      // points at one third and two thirds along that chord.
      inputs.AddNumber("Blend", "Bl", "Blend factor for local control-point group sizing.", new UiNumber(3, 0.333333333333333m, 0m, 2m));
      inputs.AddEnum<TangentFitMethod>("Method", "Mt", "Fitting method to use.", TangentFitMethod.Degree5);
    }
    
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Interpolated curve with Nurbs degree 5.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> points);
      access.GetTwig(1, out Twig<Vector3d> tangents);
      access.GetItem(2, out double blend);
      access.GetItem(3, out TangentFitMethod method);
      access.GetTolerance(out double tolerance);

      // The range given here excludes zero and negative factors, which would collapse or reverse
      // the tangent handles.
      access.RectifyDomain(ref blend, (0.0001, 10000.0), "blend factor");

      // Both arrays are sized by the point count and trimmed afterwards to the number of pairs
      // kept.
      Point3d[] pointArray = new Point3d[points.ItemCount];
      Vector3d[] tangentArray = new Vector3d[points.ItemCount];

      int head = 0;
      // Points and tangents pair up by index. Items past the shorter list are ignored, and a null
      // on either side drops that whole pair. For example, 4 points and 3 tangents with a null
      // second tangent give 2 pairs, from indices 0 and 2.
      for (int i = 0; i < Math.Min(points.LeafCount, tangents.LeafCount); i++)
      {
        if (! points.NullAt(i) && ! tangents.NullAt(i))
        {
          pointArray[head] = points.ItemAt(i);
          tangentArray[head] = tangents.ItemAt(i);
          ++head;
        }
      }
      Array.Resize(ref pointArray, head);
      Array.Resize(ref tangentArray, head);

      // Fewer than two pairs cannot define a curve, so the component reports an error and sets no
      // output.
      if (pointArray.Length < 2)
      {
        access.AddError("Insufficient Points", "At least two point+vector pair constraints are required.");
        return;
      }

      Curve? curve = null;

      // A degree 5 polygon needs at least three pairs, so two pairs use the cubic fit.
      if (method == TangentFitMethod.Degree5 && pointArray.Length == 2)
        method = TangentFitMethod.Degree3;

      switch (method)
      {
      case TangentFitMethod.Degree3:
        curve = FitDegree3(pointArray, tangentArray, blend);
        break;
      case TangentFitMethod.Degree5:
        // The degree 5 fit checks the solution token so it can be cancelled. If the residual stays
        // above tolerance, the best curve found is still output alongside the warning.
        curve = FitDegree5(pointArray, tangentArray, blend, tolerance, out double residual, access.Solution.Token);
        if (residual > tolerance)
          access.AddWarning("Failed Fit", "No valid limit curve satisfying the constraints could be found.");
        break;
      }

      access.SetItem(0, curve);
    }

    /// <summary>
    /// Builds a cubic control polygon of 3n-2 points. Each point gets a handle point behind it
    /// (except the first) and one ahead of it (except the last), placed on its unit tangent at
    /// blend times the distance to that neighbour. Example: points (0,0,0) and (10,0,0) with X
    /// tangents and blend 1/3 give (0,0,0), (3.33,0,0), (6.67,0,0), (10,0,0).
    /// </summary>
    private static Curve FitDegree3(Point3d[] points, Vector3d[] tangents, double blend)
    {
      var controlPoints = new List<Point3d>();

      int i_max = points.Length - 1;
      for (int i = 0; i <= i_max; ++i)
      {
        var pt = points[i];
        // Unitizing makes handle length depend only on chord length and blend, not on the
        // magnitude of the input vector.
        var tn = tangents[i]; tn.Unitize();

        if (i > 0)
        {
          var s_prev = pt.DistanceTo(points[i-1]);
          var c_prev = pt - (s_prev * blend * tn);
          controlPoints.Add(c_prev);
        }

        controlPoints.Add(pt);

        if (i < i_max)
        {
          var s_next = pt.DistanceTo(points[i+1]);
          var c_next = pt + (s_next * blend * tn);
          controlPoints.Add(c_next);
        }
      }

      return Curve.CreateControlPointCurve(controlPoints, 3);
    }

    /// <summary>
    /// Uses the same 3n-2 control layout as the cubic fit: two control points for each end point
    /// and three for each interior point, so 4 points give 10. The handles seed the polygon, then
    /// up to 64 passes move the interior handles. residualMotion is the total control-point
    /// movement of the last pass.
    /// </summary>
    private static Rhino.Geometry.NurbsCurve FitDegree5(Point3d[] points, Vector3d[] tangents, double blend, double tolerance, out double residualMotion, CancellationToken token)
    {
      var nurbs = new Rhino.Geometry.NurbsCurve(5, 2 + (points.Length - 2) * 3 + 2);
      nurbs.Knots.CreateUniformKnots(1.0); // Affinity requirement

      var handles = new Handle[points.Length];
      for (int i = 0; i < points.Length; ++i)
      {
        var terminal = i == 0 || i == points.Length - 1;

        // The span is the chord to the single neighbour at the ends, and the mean of both adjacent
        // chords for interior points; either is then multiplied by blend.
        double length;
        if (i == 0)
          length = points[0].DistanceTo(points[1]);
        else if (i == points.Length - 1)
          length = points[points.Length - 1].DistanceTo(points[points.Length - 2]);
        else
          length = (0.5 * points[i].DistanceTo(points[i-1])) + (0.5 * points[i].DistanceTo(points[i+1]));

        handles[i] = new Handle(i, terminal, points[i], tangents[i], length * blend);
        handles[i].Apply(nurbs);
      }

      // Greville parameters depend only on the knots, which the loop never changes, so computing
      // them once is enough.
      var grevilles = nurbs.GrevilleParameters();
      int iterations = 0;
      double residual = 0.0;

      // Adjust runs for every handle before any Apply, so each pass measures all handles against
      // the same curve. The loop stops early once the summed motion drops below tolerance.
      for (int i = 0; i < 64; ++i)
      {
        // The token is checked once per pass, so a cancelled solution stops by throwing instead of
        // running all 64 passes.
        token.ThrowIfCancellationRequested();

        ++iterations;
        residual = 0.0;

        foreach (Handle handle in handles)
        {
          handle.Adjust(nurbs, grevilles, out double motion);
          residual += motion;
        }

        foreach (Handle handle in handles)
          handle.Apply(nurbs);

        if (residual < tolerance)
          break;
      }
      residualMotion = residual;
      return nurbs;
    }

    /// <summary>
    /// Holds one input point's share of the control polygon: three collinear points centred on the
    /// point constraint along its tangent. Apply writes them to fixed indices of the curve.
    /// </summary>
    private sealed class Handle
    {
      public readonly bool Terminal;
      public readonly int SampleIndex;
      public readonly Point3d PointConstraint;
      public readonly Vector3d TangentConstraint;
      /// <summary>
      /// Stored in order: backward handle, point, forward handle. Terminal handles write only two
      /// of the three.
      /// </summary>
      public readonly Point3d[] ControlPoints;

      public Handle(int index, bool terminal, Point3d pointConstraint, Vector3d tangentConstraint, double span)
      {
        SampleIndex = index;
        Terminal = terminal;
        PointConstraint = pointConstraint;
        TangentConstraint = tangentConstraint;

        var unitTangent = tangentConstraint; unitTangent.Unitize();
        // Sampling this line at 0, 0.5 and 1 gives the point minus span times the unit tangent,
        // the point itself, and the point plus that offset.
        var line = new Line(pointConstraint - (span * unitTangent), pointConstraint + (span * unitTangent));

        ControlPoints = new Point3d[3];
        for (int i = 0; i < ControlPoints.Length; ++i)
          ControlPoints[i] = line.PointAt(i * 0.5);
      }

      /// <summary>
      /// Terminal handles report zero motion and never move, so the residual counts interior
      /// handles only.
      /// </summary>
      public void Adjust(Rhino.Geometry.NurbsCurve nurbs, double[] greville, out double motion)
      {
        motion = 0.0; 
 
        if (! Terminal)
          AdjustInterior(nurbs, greville, out motion);
      }

    private void AdjustInterior(Rhino.Geometry.NurbsCurve nurbs, double[] greville, out double motion)
      {
        // This is the index of the handle's middle control point, the same as ic_0 + 1 in
        // ApplyInterior. For the second input point it is 3.
        var g_idx = 2 + ((SampleIndex - 1) * 3) + 1;
        var g_param = greville[g_idx];
        var c_pt = nurbs.PointAt(g_param);
        var c_tn = nurbs.TangentAt(g_param);

        // Affine transformation of control polygon to preserve adjacency
        var t_translation = Transform.Translation(PointConstraint - c_pt);
        var t_rotation = Transform.Rotation(c_tn, TangentConstraint, c_pt);
        // In this product the rotation about the evaluated point applies first and the translation
        // second. The three points therefore move as one rigid group and stay collinear.
        var t_xform = t_translation * t_rotation;

        motion = 0.0;
        for (int j = 0; j < ControlPoints.Length; ++j)
        {
          var cp = ControlPoints[j];
          cp.Transform(t_xform);
          // Motion is the distance each control point travels in this pass. It is measured from
          // the old position before the new one is stored.
          motion += ControlPoints[j].DistanceTo(cp);
          ControlPoints[j] = cp;
        }
      }

      public void Apply(Rhino.Geometry.NurbsCurve nurbs)
      {
        if (Terminal)
        {
          if (SampleIndex == 0)
            ApplyStart(nurbs);
          else
            ApplyEnd(nurbs);
        }
        else
          ApplyInterior(nurbs);
      }

      /// <summary>
      /// The start handle skips its backward point. Control point 0 takes the point constraint and
      /// control point 1 the forward handle.
      /// </summary>
      private void ApplyStart(Rhino.Geometry.NurbsCurve nurbs)
      {
        nurbs.Points.SetPoint(0, ControlPoints[1]);
        nurbs.Points.SetPoint(1, ControlPoints[2]);
      }

      /// <summary>
      /// The end handle skips its forward point. The last control point takes the point constraint
      /// and the one before it the backward handle.
      /// </summary>
      private void ApplyEnd(Rhino.Geometry.NurbsCurve nurbs)
      {
        nurbs.Points.SetPoint(nurbs.Points.Count - 2, ControlPoints[0]);
        nurbs.Points.SetPoint(nurbs.Points.Count - 1, ControlPoints[1]);
      }

      private void ApplyInterior(Rhino.Geometry.NurbsCurve nurbs)
      {
        // The group starts after the two start points plus three per earlier interior point. With
        // 4 points, index 1 writes control points 2 to 4 and index 2 writes 5 to 7.
        var ic_0 = 2 + (SampleIndex - 1) * 3;
        nurbs.Points.SetPoint(ic_0, ControlPoints[0]);
        nurbs.Points.SetPoint(ic_0+1, ControlPoints[1]);
        nurbs.Points.SetPoint(ic_0+2, ControlPoints[2]);
      }
    }
  }
}
