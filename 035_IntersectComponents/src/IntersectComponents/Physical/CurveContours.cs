/*
 * Slices a curve with a stack of parallel planes stepped along a normal from a base point, and
 * outputs each crossing point, its curve parameter and its integer layer. Process reads the four
 * inputs, gets the range of layer indices covering the curve's bounding box from
 * SurfaceContours.ResolveSections, then intersects one plane per layer. The three outputs are
 * parallel lists, so entry k of each describes the same crossing.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace IntersectComponents.Physical
{
  [IoId("00000000-2bc7-4e0e-9515-20e2c9a67688")]
  [Author("SamK")]
  public sealed class CurveContours : Component
  {
    #region component
    public CurveContours()
    : base(new Nomen("Curve Contours", "Create a set of equally spaced curve contour points.", "Intersect", "Intersection", 50))
    {
    }

    public CurveContours(GrasshopperIO.IReader reader) : base(reader) { }
    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cv", "Curve to contour.")
        .Set(new Circle(Plane.WorldXY, 10.0));
      inputs.AddPoint("Point", "Pt", "Contour base point")
        .Set(Point3d.Origin);
      inputs.AddVector("Normal", "Nr", "Contour slice normal direction.")
        .Set(Garden.Pear(new Vector3d(1.0, 1.0, 0.0), MetaData.Empty.Add(StandardNames.Display.Anchor, Point3d.Origin)));
      inputs.AddNumber("Spacing", "Sp", "Spacing between contour layers.")
        .Set(1.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Contours", "Ct", "Contour points, sorted by layer.", Access.Twig);
      outputs.AddCurveLocus("Loci", "Lc", "Loci of contour points on the curve.", Access.Twig);
      outputs.AddInteger("Layer", "Ly", "Layer, i.e. contour section offset, given as an integer. Layer zero is the section through the base point.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out object curve, out var crv);
      access.GetItem(1, out Point3d point);
      access.GetItem(2, out Vector3d normal);
      access.GetItem(3, out double spacing);
      access.VerifyUnitVector(ref normal, "normal");
      // Layer i is the plane through point + i * spacing * normal; with the base point at the
      // origin, spacing 2 and a unit normal along X, layer 3 is the plane x = 6.
      var (start, end) = SurfaceContours.ResolveSections(crv.BoundingBox(curve), point, normal, spacing);
      var points = new List<Point3d>();
      var loci = new List<CurveLocus>();
      var layers = new List<int>();
      // Both bounds are inclusive; if start exceeds end, all three outputs are empty.
      for (int i = start; i <= end; ++i)
      {
        var plane = new Plane(point + i * spacing * normal, normal);
        var ts = crv.IntersectWith(curve, plane);
        // Planes that miss the curve add nothing, so layer numbers in the output can skip values.
        if (!ts.IsNullOrEmpty())
        {
          // Sorting orders crossings within one layer by increasing curve parameter, while layers
          // themselves come out in ascending order.
          Array.Sort(ts);
          foreach (var t in ts)
          {
            points.Add(crv.EvaluatePosition(curve, t));
            loci.Add(CurveLocus.FromParameter(t));
            // Adding to all three lists in the same step keeps them index-aligned.
            layers.Add(i);
          }
        }
      }
      access.SetTwig(0, Garden.TwigFromList(points));
      access.SetTwig(1, Garden.TwigFromList(loci));
      access.SetTwig(2, Garden.TwigFromList(layers));
    }
  }
}
