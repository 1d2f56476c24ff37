/*
 * Builds a planar transformation that carries one axis line onto another within a base plane,
 * combining translation, rotation and uniform scaling, and applies it to an optional shape. Both
 * lines are first projected onto the plane. Each line then becomes a frame made of its direction,
 * that direction turned a quarter turn about the plane normal, and the normal scaled to the
 * direction's length.
 */
namespace TransformComponents.Rigid;

/// <summary>
/// Concrete Grasshopper component 'Orient 2D' in the 'Rigid Motions' group of the 'Transform' Grasshopper tab.
/// </summary>
[IoId("00000000-5ed2-4439-ac18-c36c1576fa7a")]
[Author("MarkT")]
public sealed class Orient2D : Component
{
  /// <summary>
  /// Initializes a new Grasshopper component instance.
  /// </summary>
  public Orient2D()
    : base(new Nomen(
      "Orient 2D",
      "Create an orientation transformation from one axis to another. "
      + "A two-dimensional orientation consists of translational, rotational, and dilational aspects. "
      + "If an input shape is provided, it will be transformed accordingly.", 
      "Transform", "Rigid", 1))
  { }

  /// <summary>
  /// Deserialises a Grasshopper component instance.
  /// </summary>
  /// <param name="reader">Reader to deserialise with.</param>
  public Orient2D(IReader reader) : base(reader)
  { }

  /// <inheritdoc cref="Component.AddInputs(InputAdder)"/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric(
      "Shape", "Sh",
      "Optional shape to orient.",
      Access.Item,
      Requirement.MayBeMissing);

    inputs.AddPlane(
      "Base Plane", "Pl",
      "Plane for two-dimensional orient transformation.",
      Access.Item,
      Requirement.MustExist
      ).Set(Plane.WorldXY);

    inputs.AddLine(
      "Source Axis", "Ls",
      "Initial axis for orient transformation.",
      Access.Item,
      Requirement.MustExist
      ).Set(new Line(0.0, 0.0, 0.0, 1.0, 0.0, 0.0));

    inputs.AddLine(
      "Target Axis", "Lt",
      "Final axis for orient transformation.",
      Access.Item,
      Requirement.MustExist
      ).Set(new Line(0.0, 1.0, 0.0, 2.0, 3.0, 0.0));
  }

  /// <inheritdoc cref="Component.AddOutputs(OutputAdder)"/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric(
      "Oriented Shape", "Sh",
      "Shape with applied orientation transformation.",
      Access.Item);

    outputs.AddTransform(
      "Transformation", "Tr",
      "Orientation transformation.",
      Access.Item);
  }

  /// <inheritdoc cref="Component.Process(IDataAccess)"/>
  protected override void Process(IDataAccess access)
  {
    bool hasShape = access.GetIPear(0, out var pear);

    access.GetItem(1, out Plane basePlane);
    access.GetItem(2, out Line sourceLine);
    access.GetItem(3, out Line targetLine);

    // Projection discards any out-of-plane component, so a line perpendicular to the base plane
    // collapses to zero length, which the checks below guard against.
    sourceLine.From = basePlane.ClosestPoint(sourceLine.From);
    sourceLine.To = basePlane.ClosestPoint(sourceLine.To);
    targetLine.From = basePlane.ClosestPoint(targetLine.From);
    targetLine.To = basePlane.ClosestPoint(targetLine.To);

    var sourcePoint = sourceLine.From;
    var targetPoint = targetLine.From;
    var sourceVector = sourceLine.Direction;
    var targetVector = targetLine.Direction;
    var sourceRotation = sourceVector;
    // The quarter-turn copy has the same length as the direction, and the normal is scaled to
    // match. All three frame axes therefore share one length, and the change of basis scales
    // uniformly by the ratio of the two line lengths.
    sourceRotation.Rotate(0.5 * Math.PI, basePlane.Normal);
    var targetRotation = targetVector;
    targetRotation.Rotate(0.5 * Math.PI, basePlane.Normal);

    access.VerifyNonZeroVector(sourceVector, "projected source line");
    access.VerifyNonZeroVector(targetVector, "projected target line");

    var minus = Transform.Translation(-sourcePoint.X, -sourcePoint.Y, -sourcePoint.Z);
    var basis = Transform.ChangeBasis(
      targetVector, targetRotation, basePlane.Normal * targetVector.Length,
      sourceVector, sourceRotation, basePlane.Normal * sourceVector.Length);
    var plus = Transform.Translation(targetPoint.X, targetPoint.Y, targetPoint.Z);

    // Transforms compose right to left, so minus acts first and plus last. Example with the
    // defaults: the source runs from (0,0,0) to (1,0,0) and the target from (0,1,0) to (2,3,0),
    // which has a length of about 2.83 at 45 degrees. The shape is therefore scaled by about 2.83,
    // turned 45 degrees and moved to start at (0,1,0).
    var transformation = plus * basis * minus;

    access.SetItem(1, transformation);

    if (hasShape)
      access.SetPear(0, access.TryTransform(pear, transformation));
  }
}
