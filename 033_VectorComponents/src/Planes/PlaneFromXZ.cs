/*
 * Builds a plane from an origin point input and x and z directions sampled from two field inputs
 * at that origin. Process checks both directions and the angle between them through access, and
 * derives the y-axis from them. It then passes origin, x and y to the Plane constructor, which
 * sets the final normal.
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
  [IoId("00000000-3111-40d7-b2c1-52f7bb97bffd"), Author("ObleDor")]

  public sealed class PlaneFromXZ : Component
  {
    public PlaneFromXZ() : base(new Nomen("Plane From XZ",
          "Create a plane out of an origin point and (X,Z) axis directions.",
          "Vector", "Plane", rank:Rank.Normal))
    { }
    public PlaneFromXZ(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Origin", "Or", "Plane origin point.")
        .Set(Point3d.Origin);

      inputs.AddField("X-Axis", "Xa", "Plane x-axis direction.")
        .Set(Vector3d.XAxis);

      inputs.AddField("Z-Axis", "Za", "Plane z-axis direction.")
        .Set(Vector3d.ZAxis);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane with specified origin point and axis directions. " +
          "Note that since the z-axis of a valid plane must be perpendicular to the x-axis, " +
          "the plane z-axis may differ from the specified direction.");
    }

    protected override void Process(IDataAccess access)
    {
      Point3d originPoint;
      access.GetItem(0, out originPoint);

      Field xField;
      access.GetItem(1, out xField);

      Field zField;
      access.GetItem(2, out zField);

      var xAxis = xField.VectorAt(originPoint);
      var zAxis = zField.VectorAt(originPoint);


      access.VerifyUnitVector(ref xAxis, "x-axis");
      access.VerifyUnitVector(ref zAxis, "z-axis");
      access.VerifyNonParallel(xAxis, zAxis, RhinoMath.ToRadians(0.001), "x-axis", "z-axis");

      // -(x × z) equals z × x, the y-axis of a right-handed frame: for x=(1,0,0) and z=(0,0,1), x
      // × z is (0,-1,0), so y becomes (0,1,0).
      var yAxis = -Vector3d.CrossProduct(xAxis, zAxis);
      // The constructor sets the normal to x × y, which is perpendicular to x, so a z input not at
      // right angles to x is replaced by its part perpendicular to x.
      access.SetItem(0, new Plane(originPoint, xAxis, yAxis));
    }
  }
}
