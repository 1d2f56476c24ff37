/*
 * Outputs a plane parallel to world XZ at a chosen origin point.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Planes
{
  [IoId("00000000-4649-4a59-828f-28d8ebd1fa73")]
  [Author("ObleDor")]
  public sealed class WorldXZ : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public WorldXZ() : base(new Nomen("World XZ", "Create a plane aligned with the World XZ system.", "Vector", "Plane", 0, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public WorldXZ(IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Process reads this single input at index 0.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Origin", "Or", "Plane origin point.", Access.Item, Requirement.MustExist).
        Set(Rhino.Geometry.Point3d.Origin);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Plane aligned with World XZ.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d origin);

      // The x-axis is world X and the y-axis is world Z, so their cross product makes the normal
      // point along world −Y, not +Y. Only the origin varies, and it defaults to (0,0,0).
      access.SetItem(0, new Plane(origin, Vector3d.XAxis, Vector3d.ZAxis));
    }
  }
}
