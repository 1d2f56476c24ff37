/*
 * Rotates a plane so that one chosen axis points along a direction sampled from a field at the
 * plane's origin. The axis enum selects which axis turns: the normal by default, or the X-axis,
 * Y-axis or reversed normal. The rotation pivots on the origin, and the angle between that axis
 * and the direction is reported as an Angle in degrees. A zero direction is checked before any
 * rotation.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using VectorComponents;

namespace VectorComponents.Planes;

/// <summary>
/// Align a plane with a direction.
/// </summary>
[IoId("00000000-4bd3-431a-a150-063ba61f63fa")]
[Author("JaneD")]
public sealed class AlignPlane : Component
{
  /// <summary>
  /// Align a plane with a direction.
  /// </summary>
  public AlignPlane() : base(
    new Nomen("Orient Plane", "Align a plane with a direction by minimally rotating one of its axes.", "Vector", "Plane", 2, Rank.Obscure))
  {
  }

  /// <inheritdoc />
  public AlignPlane(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    var defaultField = new SimplexVectorField();
    inputs.AddPlane("Plane", "Pl", "Plane to align.")
      .Set(Rhino.Geometry.Plane.WorldXY);
    inputs.AddField("Direction", "Fl", "Guiding direction for plane alignment.")
      .Set(defaultField);
    inputs.AddEnum("Axis", "Ax", "Axis to align.", PlaneAlignAxis.Z);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPlane("Plane", "Pl", "Aligned plane.");
    outputs.AddAngle("Angle", "An", "Applied rotation angle.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs.
    access.GetItem(0, out Rhino.Geometry.Plane plane);
    access.GetItem(1, out Field field);
    access.GetItem(2, out PlaneAlignAxis axis);

    // Calculate alignment and updated plane.
    var vector = field.VectorAt(plane.Origin);
    // A zero vector has no direction to rotate towards, so it is checked before it is used.
    access.VerifyNonZeroVector(vector, "direction vector");

    // The normal is the starting choice and also covers the Z case. ZNeg flips it, so the plane's
    // normal ends up pointing away from the direction.
    var from = plane.Normal;
    switch(axis)
    {
      case PlaneAlignAxis.X: from = plane.XAxis; break;
      case PlaneAlignAxis.Y: from = plane.YAxis; break;
      case PlaneAlignAxis.ZNeg: from = -from; break;
    }
    // VectorAngle returns radians in the range 0 to π, which are converted to degrees. For
    // example, from (0,0,1) to (1,0,0) gives π/2, or 90 degrees.
    var angle = Angle.FromDegrees((180.0 / Math.PI) * Rhino.Geometry.Vector3d.VectorAngle(from, vector));
    // The rotation carries the chosen axis onto the direction about the origin. It acts on the
    // local plane struct, which is then output.
    plane.Transform(Rhino.Geometry.Transform.Rotation(from, vector, plane.Origin));

    // Set outputs.
    access.SetItem(0, plane);
    access.SetItem(1, angle);
  }
}
