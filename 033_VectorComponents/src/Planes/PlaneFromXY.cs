/*
 * Builds a plane from an origin point input and x and y directions sampled from two field inputs
 * at that origin. Process reads the three inputs, checks both directions and the angle between
 * them through access, then emits one plane whose y-axis RhinoCommon rebuilds perpendicular to x.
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
  [IoId("00000000-f1a6-46d4-a196-520f0985cd4f"), Author("ObleDor")]
  public sealed class PlaneFromXY : Component
  {
    public PlaneFromXY() : base(new Nomen("Plane From Axes",
          "Create a plane out of an origin point and (X,Y) axis directions.",
          "Vector", "Plane"))
    { }
    public PlaneFromXY(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Origin", "Or", "Plane origin point.")
        .Set(Point3d.Origin);

      inputs.AddField("X-Axis", "Xa", "Plane x-axis direction.")
        .Set(Vector3d.XAxis);

      inputs.AddField("Y-Axis", "Ya", "Plane y-axis direction.")
        .Set(Vector3d.YAxis);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane with specified origin point and axis directions. " +
          "Note that since the y-axis of a valid plane must be perpendicular to the x-axis, " +
          "the plane y-axis may differ from the specified direction.");
    }

    protected override void Process(IDataAccess access)
    {
      Point3d originPoint;
      access.GetItem(0, out originPoint);

      Field xField;
      access.GetItem(1, out xField);

      Field yField;
      access.GetItem(2, out yField);

      // Both fields are sampled at the origin point, so a field that varies in space gives axes
      // that depend on where the origin lies.
      var xAxis = xField.VectorAt(originPoint);
      var yAxis = yField.VectorAt(originPoint);

      access.VerifyUnitVector(ref xAxis, "x-axis");
      access.VerifyUnitVector(ref yAxis, "y-axis");
      // The tolerance passed is 0.001 degrees, about 1.75e-5 radians.
      access.VerifyNonParallel(xAxis, yAxis, RhinoMath.ToRadians(0.001), "x-axis", "y-axis");

      // The Plane constructor unitizes x and rebuilds y from the normal, so x=(1,0,0) with
      // y=(1,1,0) yields the y-axis (0,1,0).
      access.SetItem(0, new Plane(originPoint, xAxis, yAxis));
    }
  }
}
