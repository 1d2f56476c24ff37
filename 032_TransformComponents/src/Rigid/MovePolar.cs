/*
 * Builds a translation from a distance and two angles, and applies it to the shape when one is
 * supplied. The transformation output is written whether or not a shape arrives, so the component
 * also works as a plain transform source.
 */
namespace TransformComponents.Rigid;

/// <summary>
/// Concrete Grasshopper component 'Move Polar' in the 'Rigid Motions' group of the 'Transform' Grasshopper tab.
/// </summary>
[IoId("00000000-0ef8-4cf6-aa7d-7308c4dd4e60")]
[Author("MarkT")]
public sealed class MovePolar : Component
{
  /// <summary>
  /// Initializes a new Grasshopper component instance.
  /// </summary>
  public MovePolar()
    : base(
      new Nomen(
        "Move Polar",
        "Create a translation transformation using polar coordinates. If an input shape is provided, it will be transformed accordingly.",
        "Transform", "Rigid"))
  { }

  /// <summary>
  /// Deserialises a Grasshopper component instance.
  /// </summary>
  /// <param name="reader">Reader to deserialise with.</param>
  public MovePolar(IReader reader) : base(reader)
  { }

  /// <inheritdoc cref="Component.AddInputs(InputAdder)"/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric(
      "Shape", "Sh",
      "Optional shape to move.",
      Access.Item,
      Requirement.MayBeMissing);
  
    inputs.AddNumber(
      "Distance", "Ds",
      "Distance to move shape.",
      Access.Item,
      Requirement.MustExist
      ).Set(1.0);
    
    inputs.AddAngle(
      "XY Angle", "XY",
      "Angle in world XY direction.",
      Access.Item,
      Requirement.MustExist
      ).Set(Angle.FromDegrees(45.0));
    
    inputs.AddAngle(
      "Z Angle", "Z",
      "Angle in world Z direction.",
      Access.Item,
      Requirement.MustExist
      ).Set(Angle.FromDegrees(0.0));
  }

  /// <inheritdoc cref="Component.AddOutputs(OutputAdder)"/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric(
      "Moved Shape", "Sh",
      "Shape with applied motion transformation.",
      Access.Item);
  
    outputs.AddTransform(
      "Transformation", "Tr",
      "Motion transformation.",
      Access.Item);
  }

  /// <inheritdoc cref="Component.Process(IDataAccess)"/>
  protected override void Process(IDataAccess access)
  {
    bool hasShape = access.GetIPear(0, out var pear);

    // A negative distance reverses the motion vector through the scaling below.
    access.GetItem(1, out double distance);
    access.GetItem(2, out Angle xyAngle);
    access.GetItem(3, out Angle zAngle);

    // The unit X vector is first tilted about Y by the Z angle while it still lies in the XZ
    // plane, then swung about Z by the XY angle. Swapping the two rotations would give a different
    // direction whenever both angles are non-zero.
    Vector3d motion = Vector3d.XAxis;
    motion.Rotate(zAngle.Radians, Vector3d.YAxis);
    motion.Rotate(xyAngle.Radians, Vector3d.ZAxis);
    // Example: a distance of 2, an XY angle of 45 degrees and a Z angle of 0 give a motion of
    // about (1.414, 1.414, 0).
    motion *= distance;
    var transformation = Transform.Translation(motion);
    
    access.SetItem(1, transformation);

    // Without a shape, only the transformation output is set.
    if (hasShape)
      access.SetPear(0, access.TryTransform(pear, transformation));
  }
}
