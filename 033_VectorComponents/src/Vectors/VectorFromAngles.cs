/*
 * Builds a vector from an elevation angle and a turn angle in a chosen plane. It starts from the
 * plane's X axis, tilts it toward the plane's Z axis by the Z angle, then turns it about the Z
 * axis by the XY angle. The defaults of 0° and 90° with world XY give the world Z axis. The plane
 * origin goes out as the vector's anchor.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;

using Rhino.Geometry;

using static System.Math;

namespace VectorComponents.Vectors
{
  /// <summary>
  /// This component creates a unit vector from tangent xy and z angles.
  /// </summary>
  [IoId("00000000-c1d2-4b71-9ce0-1f5bf4bdf341")]
  [Author("AlexK")]
  public sealed class VectorFromAngles : Grasshopper2.Components.Component
  {
    public VectorFromAngles() : base(
      new Nomen("Vector From Angles", "Create a unit vector out of angles.", "Vector", "Vector",0, Grasshopper2.UI.Rank.Important)
    )
    {}

    /// <inheritdoc />
    public VectorFromAngles(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddAngle("XY Angle", "XY", "Angle within the coordinate system XY plane.", Access.Item, Requirement.MustExist)
        .Set(new Angle[] {Angle.FromDegrees(0)});
      inputs.AddAngle("Z Angle", "Z", "Angle perpendicular to the coordinate system XY plane.", Access.Item, Requirement.MustExist)
        .Set(new Angle[] {Angle.FromDegrees(90)});
      inputs.AddPlane("Plane", "Pl","Coordinate system for the angles.", Access.Item, Requirement.MustExist)
        .Set(new Plane[] {Plane.WorldXY});
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddVector("Vector", "Vc", "Unit vector with specified angles.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      Angle xyAngle; access.GetItem(0, out xyAngle);
      Angle zAngle; access.GetItem(1, out zAngle);
      Plane plane; access.GetItem(2, out plane);

      Vector3d vector = plane.XAxis;
      // The sign is negated because a positive rotation of X about Y turns it toward −Z. Negating
      // lifts it toward +Z, so a Z angle of 30° gives 30° of elevation above the plane.
      vector.Rotate(-zAngle.Radians, plane.YAxis);
      // Rotating about the plane normal leaves the elevation unchanged. With a Z angle of 0 and an
      // XY angle of 90°, the result is the plane's Y axis.
      vector.Rotate(xyAngle.Radians, plane.ZAxis);
      Grasshopper2.Data.Meta.MetaData metaData = Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Display.Anchor, plane.Origin);
      Grasshopper2.Data.Pear<Vector3d> vector3D = Grasshopper2.Data.Pear<Vector3d>.Create(vector, metaData);
      access.SetPear(0, vector3D);
    }
  }
}
