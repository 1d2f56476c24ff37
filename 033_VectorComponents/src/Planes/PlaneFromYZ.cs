/*
 * Builds a plane from an origin point input and y and z directions sampled from two field inputs
 * at that origin. After the directions and their angle are checked through access, x is derived as
 * y × z. The plane is built from x and y, so the given y direction is kept and z is adjusted.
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
  [IoId("00000000-7f5b-46b8-a4c4-44495cf5d85f"), Author("ObleDor")]

  public sealed class PlaneFromYZ : Component
  {
    public PlaneFromYZ() : base(new Nomen("Plane From YZ",
          "Create a plane out of an origin point and (Y,Z) axis directions.",
          "Vector", "Plane", rank:Rank.Normal))
    { }
    public PlaneFromYZ(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Origin", "Or", "Plane origin point.")
        .Set(Point3d.Origin);

      inputs.AddField("Y-Axis", "Ya", "Plane y-axis direction.")
        .Set(Vector3d.YAxis);

      inputs.AddField("Z-Axis", "Za", "Plane z-axis direction.")
        .Set(Vector3d.ZAxis);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane with specified origin point and axis directions. " +
          "Note that since the z-axis of a valid plane must be perpendicular to the y-axis, " +
          "the plane z-axis may differ from the specified direction.");
    }

    protected override void Process(IDataAccess access)
    {
      Point3d originPoint;
      access.GetItem(0, out originPoint);

      Field yField;
      access.GetItem(1, out yField);

      Field zField;
      access.GetItem(2, out zField);

      var yAxis = yField.VectorAt(originPoint);
      var zAxis = zField.VectorAt(originPoint);


      access.VerifyUnitVector(ref yAxis, "y-axis");
      access.VerifyUnitVector(ref zAxis, "z-axis");
      access.VerifyNonParallel(yAxis, zAxis, RhinoMath.ToRadians(0.001), "y-axis", "z-axis");

      // y × z is perpendicular to y and right-handed: y=(0,1,0) and z=(0,0,1) give x=(1,0,0). Its
      // length is |y||z| times the sine of their angle, not 1, but the Plane constructor unitizes
      // it.
      var xAxis = Vector3d.CrossProduct(yAxis, zAxis);
      // Since x is already perpendicular to y, y keeps its direction and the plane normal becomes
      // x × y, which is the part of z perpendicular to y.
      access.SetItem(0, new Plane(originPoint, xAxis, yAxis));
    }
  }
}
