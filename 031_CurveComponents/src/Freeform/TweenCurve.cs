/*
 * Produces a curve between two input curves at a factor from 0 to 1. Process rejects non-finite
 * factors and clamps factors outside the range with a warning. At or beyond the ends it returns
 * the matching input unchanged. Otherwise both curves are converted to NURBS and passed to one of
 * two static helpers. ExtractMeanWeightsCurve blends control points, and weights too when both
 * curves are rational, index by index. ExtractIsoCurve extracts an isocurve from a ruled surface
 * between the two curves. A null result from either helper, or a method value that neither branch
 * handles, is reported as an error.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [IoId("00000000-4bf5-4cc2-83ca-dc65748b7ae6")]
  [Author("EvvaLia")]
  public sealed class TweenCurve : Component
  {
    public TweenCurve() : base(new Nomen("Tween Curve", "Create an intermediate curve between two curves.", "Curve", "Freeform", 5, Rank.Normal))
    {
    }

    public TweenCurve(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      var cr0 = Curve.CreateControlPointCurve(new Point3d[] { new Point3d(-4.0, -2.0, 0.0), new Point3d(-1.0, -7.0, 0.0), new Point3d(1.0, 3.0, 0.0), new Point3d(4.0, -3.0, 0.0) });
      inputs.AddCurve("First Curve", "Ca", "Curve to tween from.").Set(cr0);
      var cr1 = Curve.CreateControlPointCurve(new Point3d[] { new Point3d(-4.0, 2.0, 0.0), new Point3d(-1.0, 6.0, 0.0), new Point3d(1.0, -1.0, 0.0), new Point3d(4.0, 3.0, 0.0) });
      inputs.AddCurve("Second Curve", "Cb", "Curve to tween to.").Set(cr1);
      inputs.AddNumber("Factor", "Fc", "Tween factor. A tween factor of 0.0 returns the first curve while a factor of 1.0 returns the second curve.", new UiNumber(3, 0.5m, 0.0m, 1.0m));
      inputs.AddEnum("Method", "Md", "Method used to create the tween curve.", TweeningMethod.MeanWeights);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Tween", "Tc", "Resulting tween curve.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var cr0, out var cc0);
      access.GetItemWithCurveAssistant(1, out var cr1, out var cc1);
      access.GetItem<double>(2, out var factor);
      access.GetItem<TweeningMethod>(3, out var method);

      if (!RhinoMath.IsValidDouble(factor))
      {
        access.AddError("Invalid tween factor.", "The tween factor must be a valid number.");
        return;
      }
      // The small slack means values within 1e-6 of the range pass without a warning. For example,
      // −5e-7 skips the warning and is then caught by the factor <= 0 check.
      if (factor < -1e-6 || factor > 1.000001)
      {
        access.AddWarning("Tween factor out of range.", "The tween factor will be clamped to the range $[0,1]$ for expected results.");
        factor = Math.Max(0.0, Math.Min(1.0, factor));
      }

      // The exact ends skip NURBS conversion and return the input objects as they are.
      if (factor <= 0.0)
      {
        access.SetItem(0, cr0);
        return;
      }
      else if (factor >= 1.0)
      {
        access.SetItem(0, cr1);
        return;
      }

      var nc0 = cc0.ConvertToNurbsCurve(cr0);
      var nc1 = cc1.ConvertToNurbsCurve(cr1);
      Curve? s = null;

      // Only IsoCurve and MeanWeights are handled; any other method value leaves s null and
      // reaches the error below.
      if (method == TweeningMethod.IsoCurve)
      {
        s = ExtractIsoCurve(nc0, nc1, factor);
      }
      else if (method == TweeningMethod.MeanWeights)
      {
        s = ExtractMeanWeightsCurve(nc0, nc1, factor);
      }

      if (s is null)
      {
        access.AddError("Tween failed.", "An unexpected error was encountered while creating the tween curve.");
        return;
      }

      access.SetItem(0, s);
    }

    public static Curve? ExtractMeanWeightsCurve(Rhino.Geometry.NurbsCurve curve0, Rhino.Geometry.NurbsCurve curve1, double factor)
    {
      Rhino.Geometry.NurbsCurve? result = null; //Failure Case
      if (curve0.IsValid && curve1.IsValid)
      {
        int count0 = curve0.Points.Count;
        int count1 = curve1.Points.Count;

        int maxCount = Math.Max(count0, count1);

        // The curve with more control points is copied, so its degree and knot vector are used for
        // the result. On equal counts the first curve is used.
        result = count0 >= count1
            ? curve0.DuplicateCurve().ToNurbsCurve()
            : curve1.DuplicateCurve().ToNurbsCurve();

        Point3d pt0;
        Point3d pt1 = Point3d.Unset;

        //If both curves are rational, force result rational and process weights
        bool rational = curve0.IsRational && curve1.IsRational;
        // Weights are blended only when both curves are rational. Otherwise the result keeps the
        // weights of the copied curve.
        if (rational)
        {
          result.Points.MakeRational();
        }

        for (int i = 0; i < maxCount; i++)
        {
          // The shorter curve repeats its last control point for the missing indices. For example,
          // with 5 and 3 points, indices 3 and 4 pair with the second curve's point 2.
          if (count0 > i)
          {
            pt0 = curve0.Points[i].Location;
          }
          else
          {
            pt0 = curve0.Points[count0 - 1].Location;
          }

          if (count1 > i)
          {
            pt1 = curve1.Points[i].Location;
          }
          else
          {
            pt1 = curve1.Points[count1 - 1].Location;
          }

          // Linear blend of the paired points: a factor of 0.25 moves a quarter of the way from
          // pt0 to pt1.
          Point3d ptNew = pt0 + (factor * (pt1 - pt0));
          result.Points.SetPoint(i, ptNew);
          if (rational)
          {
            double w0 = curve0.Points[Math.Min(i, count0 - 1)].Weight;
            double w1 = curve1.Points[Math.Min(i, count1 - 1)].Weight;
            double wNew = w0 + (factor * (w1 - w0));
            result.Points.SetWeight(i, wNew);
          }
        }
      }

      return result;
    }
    public static Curve? ExtractIsoCurve(Rhino.Geometry.NurbsCurve curve0, Rhino.Geometry.NurbsCurve curve1, double factor)
    {
      if (curve0.IsValid && curve1.IsValid)
      {
        Rhino.Geometry.NurbsSurface? ruledSrf = Rhino.Geometry.NurbsSurface.CreateRuledSurface(curve0, curve1);
        if (ruledSrf is null) return null;
        // ParameterAt maps the 0–1 factor into the surface's second domain. The isocurve is then
        // taken in direction 0 at that parameter.
        var param = ruledSrf.Domain(1).ParameterAt(factor);
        var iso = ruledSrf.IsoCurve(0, param);
        if (iso is null) return null;
        ruledSrf.Dispose();
        return iso;
      }

      return null;
    }
  }
}
