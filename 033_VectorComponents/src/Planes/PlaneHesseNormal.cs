/*
 * Places a plane through a point so that its normal points from a reference plane's origin to that
 * point. The reference plane's axes are rotated onto that new normal and reused as the result's
 * axes.
 */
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
  [IoId("00000000-a7a8-47e4-8283-5886f46e4db8"), Author("ObleDor")]
  public sealed class PlaneHesseNormal : Component
  {
    public PlaneHesseNormal() : base(new Nomen("Plane Hesse Normal",
          "Create a plane from Hesse Normal parameterisation.", "Vector", "Plane",
          1, Rank.Normal))
    { }
    public PlaneHesseNormal(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Point", "P", "Point coincident with plane origin.")
        .Set(new Point3d(2, 1, 4));

      inputs.AddPlane("Plane", "S", "Two dimensional coordinate system for plane orientation.")
        .Set(Plane.WorldXY);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane coincident with Hesse normal equation.");
    }

    protected override void Process(IDataAccess access)
    {
      Point3d point;
      access.GetItem(0, out point);

      Plane plane;
      access.GetItem(1, out plane);

      // With the point on the origin, the direction to it is zero and no normal can be derived, so
      // the component reports an error and sets no output.
      if (plane.Origin.DistanceTo(point) < 1e-64)
      {
        access.AddError("Invalid coordinate", "The point may not be coincident with the plane origin.");
        return;
      }

      var translationVector = point - plane.Origin;
      // The rotation turns the reference normal onto the origin-to-point vector. Applying it to
      // both axes keeps them perpendicular unit vectors, and since they are vectors the rotation
      // centre does not shift them.
      var rotation = Transform.Rotation(plane.Normal, translationVector, plane.Origin);

      var xAxis = plane.XAxis;
      var yAxis = plane.YAxis;
      xAxis.Transform(rotation);
      yAxis.Transform(rotation);

      // Example: WorldXY and the point (2,1,4) give a plane through (2,1,4) with normal
      // (2,1,4)/√21, about 4.58 units from the world origin.
      access.SetItem(0, new Plane(point, xAxis, yAxis));
    }
  }
}
