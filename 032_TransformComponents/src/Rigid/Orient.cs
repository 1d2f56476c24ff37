/*
 * Builds the rigid transformation that carries a source plane onto a target plane and applies it
 * to an optional shape. With the default inputs, world XY onto world YZ, both origins coincide, so
 * the result is a pure rotation. The transformation is written to its output independently of the
 * shape, so it is available even when no shape is connected.
 */
namespace TransformComponents.Rigid;

/// <summary>
/// Concrete Grasshopper component 'Orient' in the 'Rigid Motions' group of the 'Transform' Grasshopper tab.
/// </summary>
[IoId("00000000-c2e4-4a70-8ba1-613b51b1417f")]
[Author("MarkT")]
public sealed class Orient : Component
{
  /// <summary>
  /// Initializes a new Grasshopper component instance.
  /// </summary>
  public Orient()
    : base(new Nomen(
      "Orient",
      "Create an orientation transformation from one plane to another. "
      + "An orientation consists of translational and rotational aspects. "
      + "If an input shape is provided, it will be transformed accordingly.", 
      "Transform", "Rigid", 1))
  { }

  /// <summary>
  /// Deserialises a Grasshopper component instance.
  /// </summary>
  /// <param name="reader">Reader to deserialise with.</param>
  public Orient(IReader reader) : base(reader)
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
      "Source Plane", "Ps",
      "Initial plane for orient transformation.",
      Access.Item,
      Requirement.MustExist
      ).Set(Plane.WorldXY);

    inputs.AddPlane(
      "Target Plane", "Pt",
      "Final plane for orient transformation.",
      Access.Item,
      Requirement.MustExist
      ).Set(Plane.WorldYZ);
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

    access.GetItem(1, out Plane sourcePlane);
    access.GetItem(2, out Plane targetPlane);
    // The plane origins supply the translation and the plane axes supply the rotation. The shape
    // is never consulted, so every shape gets the same transform for the same pair of planes.
    var transformation = Transform.PlaneToPlane(sourcePlane, targetPlane);

    access.SetItem(1, transformation);

    // A missing shape leaves the shape output unset.
    if (hasShape)
      access.SetPear(0, access.TryTransform(pear, transformation));
  }
}
