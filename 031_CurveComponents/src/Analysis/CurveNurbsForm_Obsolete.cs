/*
 * Exposes a curve's NURBS form. The curve assistant converts the input to a NURBS curve, and its
 * control points are split into a location list and a weight list. The knot values are copied into
 * a third list, and the degree is output as a single item.
 */
using System;

using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

[IoId("00000000-8990-4c21-b75f-e9b0415d8296")]
[Author("ObleDor")]
[Obsolete]
public sealed class CurveNurbsForm_Obsolete
  : Component
{
  public CurveNurbsForm_Obsolete()
    : base(new Nomen("Curve Control Points", "Get the control points, weights and knots of a curve.", "Curve", "Analysis", 5, Rank.Vital))
  {
  }

  /// <summary>
  /// Rebuilds the component from an IReader, leaving all setup to the base class.
  /// </summary>
  public CurveNurbsForm_Obsolete(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to analyse.", Access.Item, Requirement.MustExist)
      .Set(new Circle(Plane.WorldXY, 1.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Control Points", "Cp", "Curve control points.", Access.Twig);
    outputs.AddNumber("Control Weights", "Cw", "Weights of control points.", Access.Twig);
    outputs.AddNumber("Knot Vector", "Kn", "Curve knot vector. Knots are the curve parameters between NURBS spans.", Access.Twig);
    outputs.AddInteger("Degree", "Dg", "Curve degree. Always equal to the number of control points minus the number of knots, plus one.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);

    var nurbs_curve = curveAssistant.ConvertToNurbsCurve(curve);
    // Both arrays are sized from Points.Count and filled in the same loop, so item i of Cp and
    // item i of Cw always describe the same control point.
    var control_points = new Point3d[nurbs_curve.Points.Count];
    var weights = new double[nurbs_curve.Points.Count];
    for (var i = 0; i < control_points.Length; i++)
    {
      var control_point = nurbs_curve.Points[i];
      control_points[i] = control_point.Location;
      weights[i] = control_point.Weight;
    }

    // RhinoCommon stores points + degree - 1 knots, without the two end knots, so for example 4
    // points at degree 3 give 6 knots here.
    var knots = new double[nurbs_curve.Knots.Count];
    for (var i = 0; i < knots.Length; i++)
    {
      knots[i] = nurbs_curve.Knots[i];
    }

    access.SetTwig(0, control_points); // Control points
    access.SetTwig(1, weights); // Control weights
    access.SetTwig(2, knots); // Nurbs curve knots
    access.SetItem(3, nurbs_curve.Degree); // Nurbs curve degree
  }
}
