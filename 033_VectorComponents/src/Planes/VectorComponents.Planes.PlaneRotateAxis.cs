/*
 * Rotates a plane by a given angle about a user-supplied axis vector that passes through the
 * plane's origin.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Planes
{
  [IoId("00000000-d0d5-406f-af25-b3b5fdd9b82a")]
  [Author("ObleDor")]
  public sealed class PlaneRotateAxis : Component
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public PlaneRotateAxis() : base(new Nomen("Rotate Plane Axis", "Rotate a plane about a custom axis vector.", "Vector", "Plane", 2, Rank.Normal))
    {
    }

    /// <summary>
    /// Reads an existing instance from IO.
    /// </summary>
    public PlaneRotateAxis(IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Process reads the inputs by index, so the order must stay as it is: 0 is the plane, 1 the
    /// axis and 2 the angle.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPlane("Plane", "Pl", "Plane to rotate.", Access.Item, Requirement.MustExist).
        Set(Rhino.Geometry.Plane.WorldXY);
      inputs.AddVector("Axis", "Ax", "Rotation axis vector.", Access.Item, Requirement.MustExist).
        Set(new Rhino.Geometry.Vector3d(1, 1, 1));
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
      access.GetItem(1, out Rhino.Geometry.Vector3d vector);
      access.GetItem(2, out Angle angle);

      // A zero vector has no direction to rotate about, so the axis is checked before the rotation
      // is applied.
      access.VerifyNonZeroVector(vector, "rotation axis");

      // The pivot is the plane origin, so the origin stays in place. For example, rotating World
      // XY by 120° about (1,1,1) maps its x-axis onto y and its y-axis onto z.
      plane.Rotate(angle.Radians, vector);

      access.SetItem(0, plane);
    }
  }
}
