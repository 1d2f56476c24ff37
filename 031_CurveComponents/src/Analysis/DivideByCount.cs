/*
 * Divides a curve into a given number of equal-length segments and outputs the division points,
 * their tangents and curve loci. Process reads the curve, count, kink flag and start/end options.
 * It may trim half a segment off either end and rebuild the curve assistant for the trimmed curve.
 * It then divides the curve, adjusts the first and last parameters, optionally inserts kink
 * parameters, and passes the result to DivideByLength.ParametersToOutput.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  [IoId("00000000-f026-4bc0-9d46-37098f6b19fe")]
  [Author("ObleDor")]
  public sealed class DivideByCount : ModularComponent
  {
    public DivideByCount()
    : base(new Nomen("Divide By Count", "Place a number of equally spaced points on a curve.", "Curve", "Fragment", 2, Rank.Normal))
    {
    }

    public DivideByCount(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      object defCurve = new Circle(Plane.WorldXY, 1.0);
      inputs.RegularAdder.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item, Requirement.MustExist).Set(new object[] { defCurve });
      inputs.RegularAdder.AddInteger("Count", "N", "Number of segments.", new UiInteger(10, 1, 1000));
      // kinks.Set(new bool[1]) gives this hidden option a single default of false.
      Parameter<bool> kinks = inputs.AddHiddenBoolean("Kinks", "Ks", "True to add additional division points at kinks on the curve interior.", "Options", OpenColor.Cyan4);
      kinks.Set(new bool[1]);

      inputs.AddHiddenEnum("Start Options", "Os", "Options for the start of the division sequence.", "Options", OpenColor.Yellow5, DivisionEndOptions.Normal);
      inputs.AddHiddenEnum("End Options", "Oe", "Options for the end of the division sequence.", "Options", OpenColor.Yellow6, DivisionEndOptions.Normal);

      // Icons are attached by position, so these indices assume the order Curve 0, Count 1, Kinks
      // 2, Start Options 3, End Options 4, the same indices Process reads.
      inputs[2].CustomValues.Set("__icon", "DivisionKinks");
      inputs[3].CustomValues.Set("__icon", "DivisionStartOptions");
      inputs[4].CustomValues.Set("__icon", "DivisionEndOptions");
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddPoint("Points", "Pt", "Points at fragment transitions.", Access.Twig);
      outputs.RegularAdder.AddVector("Tangents", "Tn", "Tangent vectors at fragment transitions.", Access.Twig);
      outputs.RegularAdder.AddCurveLocus("Loci", "Lc", "Curve loci at fragment transitions.", Access.Twig);

      outputs[1].Display = Grasshopper2.Doc.ObjectDisplay.Hidden;
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);
      access.GetItem(1, out int count);
      // count passes through RectifyPositive before it is used as the segment count and as a
      // divisor below.
      access.RectifyPositive(ref count, "count");
      access.GetItem(2, out bool kinks);
      access.GetItem(3, out DivisionEndOptions start);
      access.GetItem(4, out DivisionEndOptions end);

      // Length() measures the curve lazily and caches the result in _length, with NaN meaning not
      // yet measured, so the length is computed only when a TrimHalf or MoveHalf option needs it.
      double _length = double.NaN;
      double Length()
      {
        if (double.IsNaN(_length))
        {
          _length = curveAssistant.GetLength(curve);
        }
        return _length;
      }

      // TrimHalf cuts half a segment off the chosen ends before dividing. Example: length 10 and
      // count 5 give a step of 2, so the start is trimmed at length 1 and the end at length 9, and
      // the remaining 8 units are divided into 5 segments of 1.6.
      if (start == DivisionEndOptions.TrimHalf || end == DivisionEndOptions.TrimHalf)
      {
        // This holds a full segment length; the trims below use halfStep / 2.
        double halfStep = Length() / count;
        Interval domain = curveAssistant.GetDomain(curve);
        if (start == DivisionEndOptions.TrimHalf)
        {
          bool success = curveAssistant.ParameterAtLength(curve, halfStep / 2, out double firstPoint);
          if (!success)
          {
            access.AddError("Invalid Trim", "Curve could not be trimmed to ensure the start point adjustment.");
            return;
          }
          domain.T0 = firstPoint;
        }
        if (end == DivisionEndOptions.TrimHalf)
        {
          bool success = curveAssistant.ParameterAtLength(curve, Length() - (halfStep / 2), out double lastPoint);
          if (!success)
          {
            access.AddError("Invalid Trim", "Curve could not be trimmed to ensure the end point adjustment.");
            return;
          }
          domain.T1 = lastPoint;
        }
        // Both trims are applied in one Trim call on the adjusted domain. The cached length is
        // cleared so that later Length() calls measure the trimmed curve.
        curve = curveAssistant.Trim(curve, domain);
        _length = double.NaN;
        if (curve == null)
        {
          access.AddError("Invalid Trim", "Curve could not be trimmed to ensure the end point adjustments.");
          return;
        }
        // The trimmed curve may have a different type, so a matching assistant is looked up again
        // and used for every step that follows.
        curveAssistant = TypeAssistantServer.FindCurveAssistant(curve);
        if (curveAssistant == null)
        {
          access.AddError("Invalid Trim", "Curve trimming did not yield a known type of curve.");
          return;
        }
      }

      var parameters = curveAssistant.DivideByCount(curve, count);
      // Omit drops the first parameter. MoveHalf moves it half a segment in: length 10 with count
      // 5 gives offset 1. A failed conversion reports an error but keeps the original parameter.
      switch (start)
      {
        case DivisionEndOptions.Omit:
          parameters = parameters.RemoveAt(0);
          break;

        case DivisionEndOptions.MoveHalf:
          double offset = 0.5 * Length() / count;
          var conv = curveAssistant.ParameterAtLength(curve, offset, out double firstParameter);
          if (!conv)
          {
            access.AddError("Failed Adjustment", "The start point count not be moved to the middle of the first segment.");
          }
          else
          {
            parameters[0] = firstParameter;
          }
          break;
      }

      switch (end)
      {
        case DivisionEndOptions.Omit:
          // MoveHalf puts the last parameter at Length() - offset, for example at length 9 on a
          // length-10 curve with count 5.
          parameters = parameters.RemoveAt(parameters.Length - 1);
          break;

        case DivisionEndOptions.MoveHalf:
          var offset = 0.5 * Length() / count;
          var success = curveAssistant.ParameterAtLength(curve, Length() - offset, out double lastPoint);
          if (!success)
          {
            access.AddError("Failed Adjustment", "The end point count not be moved to the middle of the last segment.");
          }
          else
          {
            parameters[parameters.Length - 1] = lastPoint;
          }
          break;
      }

      // Only G1 tangency discontinuities are inserted. The binary search relies on parameters
      // being in ascending order, and a kink equal to an existing parameter gives a non-negative
      // index and is skipped.
      if (kinks)
      {
        var discontinuities = curveAssistant.FindDiscontinuities(curve, DiscontinuityLevel.G1_Tangency);
        if (!discontinuities.IsNullOrEmpty())
        {
          foreach (var dis in discontinuities)
          {
            if (dis.Level == DiscontinuityLevel.G1_Tangency)
            {
              if (parameters.IsNullOrEmpty())
              {
                // If the array is empty, the first kink becomes its only element.
                parameters = new double[] { dis.Parameter };
              }
              else
              {
                int index = Array.BinarySearch(parameters, dis.Parameter);
                if (index < 0)
                {
                  // ~index is the insertion point. Example: with parameters {0, 1, 2} and a kink
                  // at 1.5, BinarySearch returns -3, so index becomes 2 and the kink is compared
                  // with parameters[1] and parameters[2]. The Max and Min clamps keep both lookups
                  // in range at either end.
                  index = ~index;
                  var point = curveAssistant.EvaluatePosition(curve, dis.Parameter);

                  var ptBefore = curveAssistant.EvaluatePosition(curve, parameters[Math.Max(index - 1, 0)]);
                  var ptAfter = curveAssistant.EvaluatePosition(curve, parameters[Math.Min(index, parameters.Length - 1)]);

                  // The kink is inserted only if its point lies more than 0.00001 from both
                  // neighbouring division points, which avoids near-duplicate points.
                  if (point.DistanceTo(ptBefore) > 0.00001 && point.DistanceTo(ptAfter) > 0.00001)
                  {
                    parameters = parameters.Insert(index, dis.Parameter);
                  }
                }
              }
            }
          }
        }

      }

      DivideByLength.ParametersToOutput(curve, curveAssistant, parameters, out Point3d[] points, out Vector3d[] tangents, out MetaData[] meta, out CurveLocus[] loci);

      access.SetTwig(0, points);
      access.SetTwig(1, tangents, meta);
      access.SetTwig(2, loci);
    }
  }
}
