using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Gallery component for <see cref="Curve"/>.
  /// </summary>
  [IoId("00000000-8c65-45f8-a3a1-668ed6b2611d")]
  [Author("ObleDor")]
  public sealed class PickCurve : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PickCurve"/> class.
    /// </summary>
    public PickCurve() : base(new Nomen("Pick Curve", "Pick a curve from a list.", "Curve", "Analysis", 0, Rank.Normal))
    {
    }

    /// <summary>
    /// Deserialising constructor. Do not use.
    /// </summary>
    public PickCurve(GrasshopperIO.IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Add inputs to the component.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curves", "Cs", "List of curves to pick from.", Access.Twig, Requirement.MustExist);
      inputs.AddPoint("Point", "Pt", "Picking point.", Access.Item, Requirement.MustExist);
      inputs.AddEnum("Method", "Mt", "Picking method.", PickingMethod.Nearest, Access.Item, Requirement.MustExist);
    }

    /// <summary>
    /// Add outputs to the component.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Picked curve.", Access.Item);
      outputs.AddInteger("Index", "Ix", "Index of picked curve.", Access.Item);
    }

    /// <summary>
    /// Process data. This happens when inputs are set and the component solution expires.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Retrieve input data.
      access.GetITwig(0, out var cs);
      access.GetItem(1, out Point3d point);
      access.GetItem(2, out PickingMethod method);

      // Find the best curve.
      var best = double.PositiveInfinity;
      // -1 marks "nothing picked"; with no non-null curves, or all keys infinite, both outputs
      // stay empty.
      var bestIndex = -1;
      for (var i = 0; i < cs.LeafCount; i++)
      {
        if (!cs.NullAt(i))
        {
          var z = PickKey(cs.ItemAt(i), point, method);
          // The strict comparison means that on a tie the earliest index wins.
          if (z < best)
          {
            best = z;
            bestIndex = i;
          }
        }
      }

      // Set output data.
      if (bestIndex >= 0)
      {
        // The whole pear is passed on, so the picked curve keeps its metadata.
        access.SetPear(0, cs[bestIndex]);
        access.SetItem(1, bestIndex);
      }
    }

    /// <summary>
    /// Score for ranking a curve against the point; lower is better. Curves with no assistant or an
    /// unknown method score infinity and are never picked.
    /// </summary>
    private static double PickKey(object curve, Point3d point, PickingMethod method)
    {
      var assistant = TypeAssistantServer.FindCurveAssistant(curve);
      if (assistant is null)
      {
        return double.PositiveInfinity;
      }

      // Special case: The "Nearest" method is closest-point-to-curve, which doesn't require the curve endpoints.
      // If we instead attempt to calculate the length of the curve, some curves - such as polylines defined by a box - might not return a length,
      // despite that having a valid and intuitive closest point.
      if (method is PickingMethod.Nearest)
      {
        var tger = assistant.FindClosestParameter(curve, point);
        return point.DistanceTo(assistant.EvaluatePosition(curve, tger));
      }

      // The end-based methods use the domain bounds, so start and end follow the curve direction.
      var domain = assistant.GetDomain(curve);
      return method switch
      {
        PickingMethod.StartPoint => point.DistanceTo(assistant.EvaluatePosition(curve, domain.T0)),
        PickingMethod.EndPoint => point.DistanceTo(assistant.EvaluatePosition(curve, domain.T1)),
        PickingMethod.EitherEnd => Math.Min(point.DistanceTo(assistant.EvaluatePosition(curve, domain.T0)), point.DistanceTo(assistant.EvaluatePosition(curve, domain.T1))),
        PickingMethod.MidPoint => EvaluateMidpointDistance(),
        _ => double.PositiveInfinity,
      };

      // The midpoint is by arc length, not by parameter, so unevenly parameterised curves still
      // measure from their true middle.
      double EvaluateMidpointDistance()
      {
        var l = assistant.GetLength(curve);
        // A failed lookup is ignored, and whatever parameter came back is still evaluated.
        _ = assistant.ParameterAtLength(curve, l / 2.0, out var tm);
        return point.DistanceTo(assistant.EvaluatePosition(curve, tm));
      }
    }
  }
}
