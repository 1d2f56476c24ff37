/*
 * Cuts a surface-like input with a plane and outputs the section curves as one twig. Process
 * converts the input to a brep through the surface broker and runs brep-plane intersection at the
 * tolerance from GetTolerance; the intersection points from that call are not output.
 */
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Eto.Forms;

namespace IntersectComponents.Physical
{
  [IoId("00000000-845c-4944-941b-b539f5a01807")]
  [Author("DevAlpha")]
  public sealed class SurfaceSection : Component
  {
    public SurfaceSection()
      : base(new Nomen("Surface Section", "Find the intersection curves between a plane and a surface.", "Intersect", "Intersection", 40, Rank.Normal, null)) { }
    public SurfaceSection(GrasshopperIO.IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface for intersection.", Access.Item);

      var plane = inputs.AddPlane("Plane", "Pl", "Plane for intersection.", Access.Item);
      // The world XY plane is the default cutter.
      plane.Set(Plane.WorldXY);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Curves at the intersection of the plane and the surface.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object surface);
      access.GetItem(1, out Plane plane);
      access.GetTolerance(out double tolerance);

      // ToBrep yields null for data it cannot turn into a brep; that case adds an error and sets
      // no output.
      var brep = Grasshopper2.Parameters.Standard.SurfaceBroker.ToBrep(surface);
      if (brep is null)
      {
        access.AddError("Invalid Input", "Input data is not a recognised surface type.");
        return;
      }

      Curve[] curves;
      Point3d[] points;
      Intersection.BrepPlane(brep, plane, tolerance, out curves, out points);
      // When the intersection gives no curve array, the output is left unset rather than given an
      // empty twig.
      if (curves == null)
        return;

      access.SetTwig(0, Garden.TwigFromList(curves,null,null));
    }

    private void ToDo()
    {
    }
  }
}
