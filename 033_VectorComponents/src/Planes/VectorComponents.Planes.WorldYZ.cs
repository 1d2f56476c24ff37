/*
 * Outputs a plane parallel to world YZ at a chosen origin point.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Planes
{
  [IoId("00000000-e1a5-4b19-9d20-710b88ac8f12")]
  [Author("ObleDor")]
  public sealed class WorldYZ : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public WorldYZ() : base(new Nomen("World YZ", "Create a plane aligned with the World YZ system.", "Vector", "Plane", 0, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public WorldYZ(IReader reader) : base(reader)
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
      outputs.AddPlane("Plane", "Pl", "Plane aligned with World YZ.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d origin);

      // The x-axis is world Y and the y-axis is world Z, so their cross product makes the normal
      // point along world +X. Only the origin varies, and it defaults to (0,0,0).
      access.SetItem(0, new Plane(origin, Vector3d.YAxis, Vector3d.ZAxis));
    }
  }
}
