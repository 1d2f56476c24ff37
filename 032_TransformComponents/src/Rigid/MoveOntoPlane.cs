/*
 * Slides a shape along the normal of a plane until the lowest point of its box, measured in the
 * plane's frame, lies on the plane, and outputs that translation. Process rejects shape types
 * without aligned box support, measures the box in plane coordinates, and skips shapes excluded by
 * the Above and Below flags. Every exit path writes both outputs: when no motion applies, the
 * shape passes through untouched with the identity transform.
 */
namespace TransformComponents.Rigid;

/// <summary>
/// Concrete Grasshopper component 'Move Onto Plane' in the 'Rigid Motions' group of the 'Transform' Grasshopper tab.
/// </summary>
[IoId("00000000-5a53-4204-82c9-87815ca8358f")]
[Author("MarkT")]
public sealed class MoveOntoPlane : Component
{
  /// <summary>
  /// Initializes a new Grasshopper component instance.
  /// </summary>
  public MoveOntoPlane()
    : base(
      new Nomen(
        "Move Onto Plane",
        "Move a shape in a direction perpendicular to a plane, until the plane and shape come into contact.",
        "Transform", "Rigid", 0, Rank.Obscure))
  { }

  /// <summary>
  /// Deserialises a Grasshopper component instance.
  /// </summary>
  /// <param name="reader">Reader to deserialise with.</param>
  public MoveOntoPlane(IReader reader) : base(reader)
  { }

  /// <inheritdoc cref="Component.AddInputs(InputAdder)"/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric(
      "Shape", "Sh",
      "Shape to move.");

    inputs.AddPlane(
      "Plane", "Pl",
      "Plane to move up to.",
      Access.Item,
      Requirement.MustExist
      ).Set(Plane.WorldXY);

    inputs.AddBoolean(
      "Above", "Ab",
      "If true, move objects above the plane.",
      Access.Item,
      Requirement.MustExist
      ).Set(true);

    inputs.AddBoolean(
      "Below", "Be",
      "If true, move objects below the plane.",
      Access.Item,
      Requirement.MustExist
      ).Set(true);
  }

  /// <inheritdoc cref="Component.AddOutputs(OutputAdder)"/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric(
      "Moved Shape", "Sh",
      "Shape moved onto the plane.",
      Access.Item);

    outputs.AddTransform(
      "Transformation", "Tr",
      "Motion transformation.",
      Access.Item);
  }

  /// <inheritdoc cref="Component.Process(IDataAccess)"/>
  protected override void Process(IDataAccess access)
  {
    access.GetIPearWithTypeAssistant(0, out var pear, out var assistant);
    access.GetItem(1, out Plane plane);
    access.GetItem(2, out bool above);
    access.GetItem(3, out bool below);

    // Both outputs are still set on failure, so downstream components receive the unchanged shape
    // and an identity transform.
    if (!assistant.ZupportsTransformBox)
    {
      access.AddError("Unsupported data type.",
        "Only shape data which support aligned bounding boxes can be used in this component.");
      
      access.SetPear(0, pear);
      access.SetItem(1, Transform.Identity);
      return;
    }

    // Transform that takes the plane to the world XY plane.
    var toWorld = Transform.PlaneToPlane(plane, Plane.WorldXY);

    // The box is measured after mapping the plane to world XY, so Min.Z is the signed height of
    // the shape's lowest point above the plane.
    var box = assistant.TransformBox(pear.Item, toWorld);

    // Only Min.Z decides the side, so a shape crossing the plane has a negative Min.Z and counts
    // as below. A Min.Z of exactly zero matches neither test and falls through to the zero-delta
    // case.
    if (!above && box.Min.Z > 0.0
      || !below && box.Min.Z < 0.0)
    {
      access.SetPear(0, pear);
      access.SetItem(1, Transform.Identity);
      return;
    }

    // Example: with the world XY plane and a Min.Z of 3, delta is (0,0,-3), which drops the shape
    // onto the plane.
    var delta = -plane.ZAxis * box.Min.Z;
    if (delta.IsZero)
    {
      access.SetPear(0, pear);
      access.SetItem(1, Transform.Identity);
      return;
    }

    var transformation = Transform.Translation(delta);

    access.SetItem(1, transformation);
    access.SetPear(0, access.TryTransform(pear, transformation));
  }
}
