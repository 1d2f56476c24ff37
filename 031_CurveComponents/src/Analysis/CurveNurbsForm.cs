/*
 * Breaks a curve into its NURBS description: control point locations, their weights, the knot
 * vector and the degree. The input is first converted to a NURBS curve through its curve
 * assistant. The point and knot lists are then copied into plain arrays and written to the four
 * outputs in declaration order.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  [Grasshopper2.Author("MaryK")]
  [GrasshopperIO.IoId("00000000-FA22-4441-94CB-F8E625C38513")]
  public sealed class CurveNurbsForm : ModularComponent
  {
    /// <inheritdoc />
    public CurveNurbsForm() : base(new Nomen("Curve Control Points", "Get the control-points, weights and knots of a NURBS curve.", "Curve", "Analysis", 5))
    { }

    /// <inheritdoc />
    public CurveNurbsForm(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddCurve("Curve", "Cr", "Curve to analyse.").Set(new Circle(Plane.WorldXY, 1));
    }

    /// <inheritdoc />
    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      // The outputs after the first share this key, so they group together as NURBS extras; the
      // knot and degree outputs are added hidden.
      const string nkey = "NURBS";
      outputs.RegularAdder.AddPoint("Control Points", "Cp", "Curve control points.", Access.Twig);
      outputs.AddNumber("Control Weights", "Cw", "Weights of control points.", nkey, OpenColor.Pink5, Access.Twig);
      outputs.AddHiddenNumber("Knot Vector", "Kn", "Curve knot vector. Knots indicate where along the curve the span transitions occur from one piece to the next.", nkey, OpenColor.Orange5, Access.Twig);
      outputs.AddHiddenInteger("Degree", "Dg", "Curve degree. Always equal to the number of control points, minus the number of knots, plus one.", nkey, OpenColor.Yellow6, Access.Item);
      // Icons are attached by output index, so these indices must follow the order of the Add
      // calls above.
      outputs[1].CustomValues.Set("__icon", "NurbsWeights");
      outputs[2].CustomValues.Set("__icon", "NurbsKnots");
      outputs[3].CustomValues.Set("__icon", "NurbsDegree");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var crv, out var assistant);
      var nurb = assistant.ConvertToNurbsCurve(crv);

      // Points and weights are filled in the same loop, so index i in both outputs describes the
      // same control point.
      var pts = new Point3d[nurb.Points.Count];
      var wts = new double[nurb.Points.Count];
      for (int i = 0; i < pts.Length; i++)
      {
        var pt = nurb.Points[i];
        pts[i] = pt.Location;
        wts[i] = pt.Weight;
      }

      // The knots are copied in their stored order.
      var kts = new double[nurb.Knots.Count];
      for (int i = 0; i < kts.Length; i++)
      {
        kts[i] = nurb.Knots[i];
      }

      access.SetTwig(0, pts);
      access.SetTwig(1, wts);
      access.SetTwig(2, kts);
      // The degree is written as a single item, unlike the three twig outputs.
      access.SetItem(3, nurb.Degree);
    }
  }
}
