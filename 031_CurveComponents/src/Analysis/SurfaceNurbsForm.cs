/*
 * Reports the NURBS form of one surface: control points, U point count, weights, both knot vectors
 * and both degrees. Non-Rhino surface values go through their assistant to a Brep, and only a
 * single-face Brep is accepted; its underlying surface is used. The surface is then converted to
 * NURBS, and its data is flattened into the outputs in the order they were registered.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

// ReSharper disable once CheckNamespace

namespace CurveComponents.Analysis
{
  /// <inheritdoc />
  [IoId("00000000-89b3-4b4b-a125-3a363994d964")]
#pragma warning disable RSBP007 // Misplaced Author Attribute
  [Author("ObleDor")]
#pragma warning restore RSBP007 // Misplaced Author Attribute
  public sealed class SurfaceNurbsForm : ModularComponent
  {
    /// <inheritdoc/>
    public SurfaceNurbsForm()
      : base(new Nomen("Surface Control Points", "Get the control-points, weights and knots of a single NURBS surface.",
        "Surface", "Analysis", 19, Rank.Normal))
    { }

    /// <inheritdoc/>
    public SurfaceNurbsForm(IReader reader)
      : base(reader) { }

    /// <inheritdoc />
    protected override void AddInputs(ModularInputAdder inputs)
    {
#pragma warning disable CA1416 // Validate platform compatibility
      // The default input is a 10 by 6 planar patch rebuilt to degree 3 in both directions with 11
      // by 7 control points. Each point is then raised in Z by simplex noise sampled at a tenth of
      // its XY position, giving a wavy sample surface.
      var srf = ((Surface) new PlaneSurface(Plane.WorldXY, new Interval(-5.0, 5.0), new Interval(-3.0, 3.0)))
        .Rebuild(3, 3, 11, 7);
#pragma warning restore CA1416 // Validate platform compatibility
      for (int u = 0; u < srf.Points.CountU; u++)
      {
        for (int v = 0; v < srf.Points.CountV; v++)
        {
          srf.Points.GetPoint(u, v, out var point);
          point.Z += SimplexNoise.Generate(0.1 * point.X, 0.1 * point.Y);
          srf.Points.SetPoint(u, v, point);
        }
      }
      inputs.RegularAdder.AddSurface("Surface", "Sf", "Surface to analyse.").Set(srf);
    }

    /// <inheritdoc />
    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddPoint("Control Points", "Cp", "Surface control points.", Access.Twig);
#pragma warning disable CA1416 // Validate platform compatibility
      outputs.RegularAdder.AddInteger("U Count", "Nu", "Number of control points in the surface U direction.");
      outputs.AddNumber("Control Weights", "Cw", "Weights of control points.", "NURBS", OpenColor.Pink5,
        Access.Twig);
      outputs.AddHiddenNumber("U Knot Vector", "Ku", "Surface knot vector in the U direction.", "NURBS", OpenColor.Red5,
        Access.Twig);
      outputs.AddHiddenInteger("U Degree", "Du", "Surface degree in the U direction.", "NURBS", OpenColor.Red6, Access.Item);
      outputs.AddHiddenNumber("V Knot Vector", "Kv", "Surface knot vector in the V direction.", "NURBS", OpenColor.Lime5,
        Access.Twig);
      outputs.AddHiddenInteger("V Degree", "Du", "Surface degree in the V direction.", "NURBS", OpenColor.Lime6,
        Access.Item);
#pragma warning restore CA1416 // Validate platform compatibility
      // Indices follow the registration order above: 2 weights, 3 U knots, 4 U degree, 5 V knots,
      // 6 V degree.
      outputs[2].CustomValues.Set("__icon", "NurbsWeights");
      outputs[3].CustomValues.Set("__icon", "NurbsKnots");
      outputs[4].CustomValues.Set("__icon", "NurbsDegree");
      outputs[5].CustomValues.Set("__icon", "NurbsKnots");
      outputs[6].CustomValues.Set("__icon", "NurbsDegree");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithSurfaceAssistant(0, out var obj, out var assistant);

      // Rhino Surface values are used directly; any other value must convert to a Brep.
      if (obj is not Surface srf)
      {
        var brep = assistant.ConvertToBrep(obj);
        if (brep is null)
        {
          access.AddError("Invalid Value", "Surface value could not be converted into a Rhino compliant type.");
          return;
        }
        if (brep.Faces.Count > 1)
        {
          access.AddError("Invalid Surface", "This component only supports surfaces consisting of a single face.");
          return;
        }
        // UnderlyingSurface ignores the face's trims, so the reported data is that of the full
        // untrimmed surface.
        srf = brep.Faces[0].UnderlyingSurface();
      }

      if (srf is null)
      {
        access.AddError("Invalid Surface", "The input value could not be converted into a single surface.");
        return;
      }

      var nurbs = srf.ToNurbsSurface();
      var pts = new Point3d[nurbs.Points.CountU * nurbs.Points.CountV];
      var ws = new double[pts.Length];

      int i = 0;
      // Points are flattened in U-major order: the point at (u, v) goes to index u * CountV + v.
      // With 11 by 7 points, (2, 3) lands at 17. The U Count output lets a consumer rebuild this
      // grid.
      for (int u = 0; u < nurbs.Points.CountU; u++)
      {
        for (int v = 0; v < nurbs.Points.CountV; v++)
        {
          var controlPoint = nurbs.Points.GetControlPoint(u, v);
          pts[i] = controlPoint.Location;
          ws[i] = controlPoint.Weight;
          i++;
        }
      }

      // RhinoCommon stores CountU + DegreeU - 1 knots in each direction, so 11 points of degree 3
      // give 13 knots.
      var kts0 = new double[nurbs.KnotsU.Count];
      for (int j = 0; j < kts0.Length; j++)
        kts0[j] = nurbs.KnotsU[j];

      var kts1 = new double[nurbs.KnotsV.Count];
      for (int j = 0; j < kts1.Length; j++)
        kts1[j] = nurbs.KnotsV[j];

      access.SetTwig(0, pts);
      access.SetItem(1, nurbs.Points.CountU);
      access.SetTwig(2, ws);
      access.SetTwig(3, kts0);
      access.SetItem(4, nurbs.Degree(0));
      access.SetTwig(5, kts1);
      access.SetItem(6, nurbs.Degree(1));
    }
  }
}
