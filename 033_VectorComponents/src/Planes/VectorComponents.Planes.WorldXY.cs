/*
 * Outputs a plane parallel to world XY at a chosen origin point.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Planes
{
  [IoId("00000000-f398-4b41-83d3-8c849a45f7f7")]
  [Author("ObleDor")]
  public sealed class WorldXY : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public WorldXY() : base(new Nomen("World XY", "Create a plane aligned with the World XY system.", "Vector", "Plane", 0, Rank.Important))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public WorldXY(IReader reader) : base(reader)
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
      outputs.AddPlane("Plane", "Pl", "Plane aligned with World XY.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Point3d origin);

      // The x-axis is world X and the y-axis is world Y, so by the right-hand rule the normal is
      // world Z. Only the origin moves, and with the default origin the result matches
      // Plane.WorldXY.
      access.SetItem(0, new Plane(origin, Vector3d.XAxis, Vector3d.YAxis));
    }
  }
}
