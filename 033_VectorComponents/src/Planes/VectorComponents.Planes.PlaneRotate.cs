/*
 * Spins a plane about its own normal by a given angle and outputs the result.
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
  [IoId("00000000-3d01-442e-b79c-c630a3741389")]
  [Author("ObleDor")]
  public sealed class PlaneRotate : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public PlaneRotate() : base(new Nomen("Rotate Plane", "Rotate a plane about its normal vector.", "Vector", "Plane", 2, Rank.Important))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public PlaneRotate(IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Process reads the inputs by index in this order: 0 is the plane and 1 is the angle.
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

      // Rotate pivots about the plane origin, so the origin and normal stay fixed while the x- and
      // y-axes turn within the plane. The default of 45° arrives here as about 0.785 radians.
      // Plane is a struct, so only this local copy changes before it is output.
      plane.Rotate(angle.Radians, plane.Normal);

      access.SetItem(0, plane);
    }
  }
}
