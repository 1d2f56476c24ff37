/*
 * Tilts a plane about its own x-axis by a given angle and outputs the result.
 */
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Planes
{
  [IoId("00000000-29ad-4d24-be6c-78c4a38a5317")]
  [Author("ObleDor")]
  public sealed class PlaneRotateX : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public PlaneRotateX() : base(new Nomen("Rotate Plane X", "Rotate a plane about its x-axis vector.", "Vector", "Plane", 2, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public PlaneRotateX(IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Process reads the inputs by index: 0 is the plane and 1 is the angle.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Plane", "Pl", "Plane to rotate.", Access.Item, Requirement.MustExist).
        Set(Rhino.Geometry.Plane.WorldXY);
      inputs.AddAngle("Angle", "An", "Rotation angle.", Access.Item, Requirement.MustExist).
        Set(Angle.FromDegrees(45));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Plane", "Pl", "Rotated plane.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rhino.Geometry.Plane plane);
      access.GetItem(1, out Angle angle);

      // The pivot is the plane origin, so the origin and x-axis stay fixed while the y-axis and
      // normal swing. On World XY, the default 45° moves the y-axis to (0, 0.707, 0.707). Only the
      // local struct copy is changed.
      plane.Rotate(angle.Radians, plane.XAxis);

      access.SetItem(0, plane);
    }
  }
}
