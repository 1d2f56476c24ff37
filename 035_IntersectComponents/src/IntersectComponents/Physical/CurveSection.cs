/*
 * Defines a component that cuts a curve with a plane. Process gets the curve together with its
 * type assistant and asks the assistant for the curve parameters where the curve meets the plane.
 * Each parameter becomes three parallel entries: the point, the curve locus and the point's
 * coordinates in the plane's own frame. A null parameter array leaves all outputs unset, while an
 * empty array yields empty twigs.
 */
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using Grasshopper2.Components;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;

namespace IntersectComponents.Physical
{
  [IoId("00000000-dd7f-42f8-9802-62a60efe4259")]
  [Author("ObleDor")]
  public sealed class CurveSection : Component
  {

    public CurveSection() : base
    (
      new Nomen
      (
        "Curve Section",
        "Find the intersection points of a curve and a plane.",
        "Intersect",
        "Intersection",
        40,
        Rank.Obscure,
        null
      )
    )
    {
    }

    public CurveSection(IReader reader) : base(reader) { }


    protected override void AddInputs(InputAdder inputs)
    {
      // With both defaults, a radius-2 circle standing in the world ZX plane crosses the XY plane
      // at (2,0,0) and (-2,0,0). Their plane parameters are (2,0) and (-2,0).
      inputs.AddCurve
      (
        "Curve",
        "Cr",
        "Curve for intersection.",
        Access.Item
      )
      .Set(new Circle(Plane.WorldZX, 2));

      inputs.AddPlane
      (
        "Plane",
        "Pl",
        "Plane for intersection.",
        Access.Item
      )
      .Set(Plane.WorldXY);
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint
      (
        "Points",
        "Pt",
        "Intersection points.",
        Access.Twig
      );

      outputs.AddCurveLocus
      (
        "Loci",
        "Lc",
        "Curve loci at intersections.",
        Access.Twig
      );

      var ts = outputs.AddUvPoint
      (
        "Plane Parameter",
        "Uv",
        "Plane parameters at intersections.",
        Access.Twig
      );
      // This output's display is set to hidden, but its data is still assigned in Process.
      ts.Display = ObjectDisplay.Hidden;
    }


    protected override void Process(IDataAccess access)
    {

      access.GetItemWithCurveAssistant(0, out var _curve, out var curveAssistant);
      access.GetItem<Plane>(1, out var plane);

      double[] ts = curveAssistant.IntersectWith(_curve, plane);
      if (ts == null)
        return;

      var ps = new Point3d[ts.Length];
      var ls = new CurveLocus[ts.Length];
      var uvs = new Point2d[ts.Length];

      for (int i = 0; i < ts.Length; i++)
      {
        ps[i] = curveAssistant.EvaluatePosition(_curve, ts[i]);
        // The evaluated point is snapped onto the plane, so it lies exactly in the section and the
        // uv from ClosestParameter describes that same point.
        ps[i] = plane.ClosestPoint(ps[i]);
        ls[i] = CurveLocus.FromParameter(ts[i]);

        plane.ClosestParameter(ps[i], out var up, out var vp);
        uvs[i] = new Point2d(up, vp);
      }

      access.SetTwig(0, Garden.TwigFromList(ps));
      access.SetTwig(1, Garden.TwigFromList(ls));
      access.SetTwig(2, Garden.TwigFromList(uvs));

    }
  }

}
