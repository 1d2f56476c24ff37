/*
 * Computes the torsion of a curve at a locus given as input. The locus is resolved to a parameter,
 * the point is output, and derivatives up to third order are evaluated there. Torsion is (C' ×
 * C'') · C''' divided by |C' × C''|². Zero is reported where the first two derivatives are
 * parallel or their cross product is negligibly small.
 */
using System;

using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

[IoId("00000000-ce42-4d4b-928d-c33da5ea3def")]
[Author("ObleDor")]
public sealed class CurveTorsion
  : Component
{
  public CurveTorsion()
    : base(new Nomen("Curve Torsion", "Compute the torsion of a curve at a given locus.", "Curve", "Analysis", 1, Rank.Vital))
  {
  }

  public CurveTorsion(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to evaluate.", Access.Item, Requirement.MustExist)
      .Set(new Circle(Plane.WorldXY, 1.0));

    inputs.AddCurveLocus("Locus", "Lc", "Locus at which curve torsion is computed.", Access.Item, Requirement.MustExist)
      .Set((CurveLocus)(Math.PI / 4.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Point", "Pt", "Point on the curve at given locus.", Access.Item);
    outputs.AddNumber("Torsion", "Tr", "Curve torsion at given locus.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);
    access.GetItem(1, out CurveLocus locus);

    // A locus need not be a raw parameter, so it is resolved against this curve. If that fails, an
    // error is raised and neither output is set.
    if (!locus.ResolveToParameter(curve, curveAssistant, out var param))
    {
      access.AddError("Invalid curve locus.", "Curve locus can not be resolved.");
      return;
    }

    var point = curveAssistant.EvaluatePosition(curve, param);
    // The point is set before the derivative checks, so Pt is still output when torsion cannot be
    // computed.
    access.SetItem(0, point);

    // Asking for order 3 gives indices 0 to 3, where 0 is the position and 1, 2 and 3 are the
    // successive derivatives.
    var derivatives = curveAssistant.EvaluateDerivatives(curve, param, CurveEvaluationSide.Default, 3);
    if (derivatives is null)
    {
      access.AddError("Unknown curve derivatives.", "Curve derivatives could not be computed.");
      return;
    }

    // A zero cross product, as on a straight stretch, makes the formula undefined, so 0 is
    // reported.
    var cross = Vector3d.CrossProduct(derivatives[1], derivatives[2]);
    if (cross.IsZero)
    {
      access.SetItem(1, 0.0);
      return;
    }

    // For Vector3d, the * operator is the dot product. On a circle in the XY plane the cross
    // product points along Z and the third derivative lies in the plane, so the numerator and the
    // torsion are 0.
    var num = cross * derivatives[3];
    var den = cross * cross;
    // This second guard catches a cross product that is not flagged as zero but whose squared
    // length would make the division blow up.
    if (Math.Abs(den) < 1e-64)
    {
      access.SetItem(1, 0.0);
      return;
    }

    var torsion = num / den;
    access.SetItem(1, torsion);
  }
}
