/*
 * Moves a plane to a new origin point while keeping its axes. It takes the plane and the point as
 * inputs and emits the moved plane.
 */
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
  [IoId("00000000-b59b-4322-b73c-41b82b9dd64f"), Author("ObleDor")]
  public sealed class PlaneOrigin : Component
  {
    public PlaneOrigin() : base(new Nomen("Plane Origin", 
          "Change the origin location of a plane.", "Vector", "Plane",
          2, Rank.Normal))
    { }
    public PlaneOrigin(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Plane", "Pl", "Plane to move.")
        .Set(new Plane(new Point3d(3, 3, 1), new Vector3d(-1, 1, 1)));
      inputs.AddPoint("Origin", "Pt", "New plane origin point.")
        .Set(new Point3d(0,0,0));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane with modified origin.");
    }

    protected override void Process(IDataAccess access)
    {
      Plane plane;
      access.GetItem(0, out plane);

      Point3d origin;
      access.GetItem(1, out origin);

      // Plane is a struct, so this changes only the local copy read from the input and leaves its
      // axes as they were. The default plane, for example, keeps its normal along (-1,1,1) while
      // moving from (3,3,1) to the world origin.
      plane.Origin = origin;

      access.SetItem(0, plane);
    }
  }
}
