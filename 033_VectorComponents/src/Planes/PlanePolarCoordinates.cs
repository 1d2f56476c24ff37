using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Field = Grasshopper2.Types.Fields.Field;

namespace VectorComponents.Planes
{
    [IoId("00000000-cd71-4eab-87fd-21f831ab7e07"), Author("ObleDor")]
    public sealed class PlanePolarCoordinates : Component
    {
        public PlanePolarCoordinates() : base(new Nomen("Plane Polar Coordinates",
              "Compute the polar plane coordinates of a point in world space.", "Vector", "Plane",
              3, Rank.Normal))
        { }
        public PlanePolarCoordinates(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Point", "Pt", "Point in world XYZ space.")
        .Set(new Point3d(2, 1, 0.5));

      inputs.AddPlane("Plane", "Pl", "Plane describing the local polar coordinate system.")
        .Set(Plane.WorldXY);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      // The angle outputs are set only through the branches below. Radius is always set.
      outputs.AddAngle("XY Angle", "φ", "Angle of point in the XY plane.");
      outputs.AddAngle("Z Angle", "θ", "Angle of point in plane Z direction.");
      outputs.AddNumber("Radius", "R", "Distance from plane origin to point.");
    }

    protected override void Process(IDataAccess access)
    {
      Point3d p;
      access.GetItem<Point3d>(0, out p);

      Plane s;
      access.GetItem<Plane>(1, out s);

      var distance = p.DistanceTo(s.Origin);

      // If the distance is close to zero all polar angles should be 0 also.
      if (distance < 1e-64)
      {
        access.SetItem(0, Angle.FromDegrees(0));
        access.SetItem(1, Angle.FromDegrees(0));
      }
      else
      {
        // Radius 1 sphere centered at the plane origin.
        Sphere sp = new Sphere(s, 1);

        // Find the closest point on the the sphere and use the associated UV parameters to find phi and theta.
        double thetaU, phiV;
        // The sphere is built on the input plane, so u is measured around the plane normal from
        // the plane x-axis and v is the elevation from the plane. Only direction matters, which is
        // why the radius is 1.
        sp.ClosestParameter(p, out thetaU, out phiV);

        // Return values in degrees.
        access.SetItem(0, Angle.FromDegrees(Math.Round(RhinoMath.ToDegrees(thetaU), 10)));
        // Rounding to 10 decimals removes floating-point noise near exact angles.
        access.SetItem(1, Angle.FromDegrees(Math.Round(RhinoMath.ToDegrees(phiV), 10)));
      }
      
      // Return distance computed above.
      access.SetItem(2, distance);
    }
  }
}
