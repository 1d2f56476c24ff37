/*
 * Tilts a plane about its own y-axis by a given angle and outputs the result.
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
  [IoId("00000000-4cfe-4022-9868-419c8346441e")]
  [Author("ObleDor")]
  public sealed class PlaneRotateY : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public PlaneRotateY() : base(new Nomen("Rotate Plane Y", "Rotate a plane about its y-axis vector.", "Vector", "Plane", 2, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public PlaneRotateY(IReader reader) : base(reader)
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

      // The pivot is the plane origin, so the origin and y-axis stay fixed while the x-axis and
      // normal swing. On World XY, the default 45° moves the x-axis to (0.707, 0, -0.707). Only
      // the local struct copy is changed.
      plane.Rotate(angle.Radians, plane.YAxis);

      access.SetItem(0, plane);
    }
  }
}
