using System;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using MathNet.Numerics;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Curve = Rhino.Geometry.Curve;
using Point = Rhino.Geometry.Point;

namespace GrasshopperPlugin
{
  /// <summary>https://developer.priviza.com/guides/opennurbs/nurbscurve-get-length/</summary>
  [System.Runtime.InteropServices.Guid("6e4c11cc-7607-4014-ba00-54e982429234")]
  [CommandStyle(Style.Hidden)]
  public class Grasshopper2DragCurveRetainLengthCommand : Command
  {
    public override string EnglishName => "DragCurveRetainLength";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var get = new GetPoint();
      get.SetCommandPrompt("Point on curve to drag");
      get.EnableSnapToCurves(true);

      if (get.Get() is not GetResult.Point) return Result.Cancel;

      // Null when the snapped point did not land on a curve.
      var curve = get.PointOnCurve(out var parameter);
      if (curve is null)
      {
        RhinoApp.WriteLine("You must pick a point on a curve.");
        return Result.Failure;
      }

      var crv = new CurveWithLengthRetention(curve);
      // Computed but unused; Drag receives the original picked parameter instead.
      double t0 = crv.ClosestParameter(curve.PointAt(parameter));
      Point3d basePoint = curve.PointAt(parameter);

      // Note, result will hold the drag result, and will be non-null
      // only when a succes drag calcualtion became possible:
      NurbsCurve result = null;

      var motion = new GetPoint();
      motion.SetCommandPrompt("Dragging motion");
      motion.SetBasePoint(basePoint, true);
      motion.DrawLineFromPoint(basePoint, true);
      // Each mouse move recomputes from the untouched original curve, so drags do not accumulate.
      motion.MouseMove += (object sender, GetPointMouseEventArgs mm) =>
        {
          result = crv.Drag(parameter, mm.Point - basePoint);
        };

      motion.DynamicDraw += (object sender, GetPointDrawEventArgs e) =>
        {
          if (result is not null)
          {
            var pen = new Rhino.Display.DisplayPen();
            pen.Thickness = 6;
            pen.Color = Grasshopper2.Eto.Drawing.OpenColor.Pink8.ToGdi();
            e.Display.DrawCurve(result, pen);
          }
        };

      if (motion.Get() is GetResult.Point)
      {
        // The final point may have produced no valid curve, for example when trim or extend
        // failed.
        if (result is null) return Result.Failure;
        doc.Objects.AddCurve(result);
        doc.RedrawAndReturnImmediately();
        return Result.Success;
      }
      else return Result.Cancel;
    }

    /// <summary>
    /// This object can 'drag' a nurbs curve so that the curve flows through
    /// a new point, while it retains its original length
    /// </summary>
    public sealed class CurveWithLengthRetention
    {
      private readonly NurbsCurve _curve;
      private readonly double _length;

      /// <param name="curve"></param>
      public CurveWithLengthRetention(Curve curve)
      {
        // The copy is kept as reference; every drag duplicates it rather than editing it.
        _curve = curve.ToNurbsCurve();
        _length = _curve.GetLength();
      }

      /// <summary>
      /// Get the parameter on the curve that is closest to a given point
      /// </summary>
      /// <param name="point"></param>
      /// <returns></returns>
      public double ClosestParameter(Point3d point)
      {
        if (_curve.ClosestPoint(point, out double t)) return t;
        return double.NaN;
      }

      /// <summary>
      /// Drag a curve at some parameter over a vector, retaining its original length.
      /// </summary>
      /// <param name="t"></param>
      /// <param name="motion"></param>
      /// <returns></returns>
      public NurbsCurve Drag(double t, Vector3d motion)
      {
        // Parameters outside the domain return null, which the command treats as no result.
        if (!_curve.Domain.IncludesParameter(t)) return null;
        var nurbs = DragControlPoints(t, motion);
        if (nurbs is null) return null;
        #region retain length
        return AdjustLength(nurbs, t);
        #endregion
      }

      /// <summary>
      /// States which control points support a curve over a certain parameter
      /// </summary>
      /// <param name="t"></param>
      /// <param name="i0"></param>
      /// <param name="i1"></param>
      /// <param name="w0"></param>
      /// <param name="w1"></param>
      private void GetCpIndices(double t, out int i0, out int i1, out double w0, out double w1)
      {
        // Greville parameters rise with the control point index, so the first one greater than t
        // brackets t.
        double greville0 = _curve.GrevilleParameter(0);
        for (int i = 0; i < _curve.Points.Count; ++i)
        {
          double greville_lb = _curve.GrevilleParameter(i);
          if (MathNet.Numerics.Precision.AlmostEqual(greville_lb, t, 1E-8))
          {
            //found that the drag point is equal to a control point
            i0 = i;
            i1 = i;
            w0 = 0.5;
            w1 = 0.5;
            return;
          }
          if (greville_lb > t)
          {
            // When t lies before the second Greville parameter, i0 and i1 can both be 0.
            i0 = Math.Max(0, i - 1);
            i1 = i;
            // Example: Greville values 0 and 1 with t = 0.25 give w0 = 0.75 and w1 = 0.25.
            w1 = (t - greville0) / (greville_lb - greville0);
            w0 = 1.0 - w1;
            return;
          }
          greville0 = greville_lb;
        }
        //found that the drag point has the highest parameter
        i0 = _curve.Points.Count - 1;
        i1 = i0;
        w0 = 0.5;
        w1 = 0.5;
      }

      /// <summary>
      /// Translate control points so that the curve at t translates a
      /// certain vector
      /// </summary>
      /// <param name="t"></param>
      /// <param name="motion"></param>
      /// <returns></returns>
      private NurbsCurve DragControlPoints(double t, Vector3d motion)
      {
        // don't alter an already existing curve
        NurbsCurve nurbs = (NurbsCurve)_curve.DuplicateCurve();
        // A near-zero motion returns the unchanged copy without iterating.
        if (motion.IsTiny(1E-12)) return nurbs;

        GetCpIndices(t, out int i0, out int i1, out double w0, out double w1);

        // McAtamney's method
        Vector3d loss = motion;
        Point3d reference_point = nurbs.PointAt(t) + motion;
        int silly_counter = 0;
        // Each pass moves the two control points by the remaining miss at t; the loop stops at
        // 1E-12 or after 34 passes, returning whatever it reached.
        while (loss.Length > 1E-12)
        {
          if (silly_counter++ > 32) break;
          Vector3d v0 = loss * w0;
          Vector3d v1 = loss * w1;
          nurbs.Points.GetPoint(i0, out Point3d p0);
          nurbs.Points.GetPoint(i1, out Point3d p1);
          nurbs.Points.SetPoint(i0, p0 + v0);
          nurbs.Points.SetPoint(i1, p1 + v1);
          loss = reference_point - nurbs.PointAt(t);
        }
        return nurbs;
      }

      /// <summary>
      /// Provide a curve with a specified length by extending from/ trimming a certain parameter
      /// </summary>
      /// <param name="nurbs"></param>
      /// <param name="t"></param>
      /// <returns></returns>
      private NurbsCurve AdjustLength(NurbsCurve nurbs, double t)
      {
        double attained_length = nurbs.GetLength();
        // Within ±1E-8 of the original length the curve is returned as it is.
        if (attained_length < _length - 1E-8)
        {
          //to lengthen is to extend
          return Lengthen(nurbs, t);
        }
        else if (attained_length > _length + 1E-8)
        {
          //to shorten is to trim
          return Shorten(nurbs, t);
        }
        return nurbs;
      }

      /// <summary>
      /// Trim a curve at a parameter until its length matches
      /// </summary>
      /// <param name="nurbs"></param>
      /// <param name="t"></param>
      /// <returns></returns>
      private NurbsCurve Shorten(NurbsCurve nurbs, double t)
      {
        double l1 = nurbs.GetLength(new Interval(nurbs.Domain.Min, t));
        double l2 = nurbs.GetLength(new Interval(t, nurbs.Domain.Max));
        double yield = l1 + l2;
        double loss = yield - _length;

        // contribute to the loss proportional to the length on
        // either side of the dragged point
        double loss0 = loss * l1 / yield;
        double loss1 = loss - loss0;

        if (!nurbs.LengthParameter(loss0, out double lp0)) return null;
        if (!nurbs.LengthParameter(yield - loss1, out double lp1)) return null;

        // The as-cast yields null if the trim is not a NURBS curve.
        return nurbs.Trim(new Interval(lp0, lp1)) as NurbsCurve;
      }

      /// <summary>
      /// Extend a curve at a parameter until its length matches
      /// </summary>
      /// <param name="nurbs"></param>
      /// <param name="t"></param>
      /// <returns></returns>
      private NurbsCurve Lengthen(NurbsCurve nurbs, double t)
      {
        double l1 = nurbs.GetLength(new Interval(nurbs.Domain.Min, t));
        double l2 = nurbs.GetLength(new Interval(t, nurbs.Domain.Max));
        double yield = l1 + l2;
        double excess = _length - yield;

        // contribute to the loss proportional to the length on
        // either side of the dragged poit
        double excess0 = excess * l1 / yield;
        double excess1 = excess - excess0;

        // Smooth extension continues the curve's own shape; a failed extension returns null.
        nurbs = nurbs.Extend(CurveEnd.Start, excess0, CurveExtensionStyle.Smooth) as NurbsCurve;
        if (nurbs is null) return null;

        nurbs = nurbs.Extend(CurveEnd.End, excess1, CurveExtensionStyle.Smooth) as NurbsCurve;
        if (nurbs is null) return null;

        return nurbs;
      }
    }
  }
}
