namespace TransformComponents.Rigid;

/// <summary>
/// Concrete Grasshopper component 'Move' in the 'Rigid Motions' group of the 'Transform' Grasshopper tab.
/// </summary>
[IoId("00000000-66ce-4411-a8c7-d145bc30fd36")]
[Author("MarkT")]
public sealed class Move : Component
{
  /// <summary>
  /// Initializes a new Grasshopper component instance.
  /// </summary>
  public Move()
    : base(
      new Nomen(
        "Move", 
        "Create a translation transformation along a vector. If an input shape is provided, it will be transformed accordingly.",
        "Transform", "Rigid", 0, Rank.Important))
  { }

  /// <summary>
  /// Deserialises a Grasshopper component instance.
  /// </summary>
  /// <param name="reader">Reader to deserialise with.</param>
  public Move(IReader reader) : base(reader)
  { }

  /// <inheritdoc cref="Component.AddInputs(InputAdder)"/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric(
      "Shape", "Sh",
      "Optional shape to move.",
      Access.Item,
      Requirement.MayBeMissing);
  
    // Defaults to the world Z axis, a unit upward move.
    inputs.AddVector(
      "Motion", "Vc",
      "Motion vector for translation.",
      Access.Item,
      Requirement.MustExist
      ).Set(Vector3d.ZAxis);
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
    // The shape is optional, so the transformation is produced even when no shape arrives and the
    // shape output is then left unset.
    bool hasShape = access.GetIPear(0, out var pear);

    access.GetItem(1, out Vector3d motion);    
    var transformation = Transform.Translation(motion);

    // The transformation goes out before the shape so it is available whether or not a shape was
    // supplied.
    access.SetItem(1, transformation);

    if (hasShape)
      access.SetPear(0, access.TryTransform(pear, transformation));
  }
}
