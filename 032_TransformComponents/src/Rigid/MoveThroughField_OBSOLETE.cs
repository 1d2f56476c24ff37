/*
 * Translates a shape by the field vector sampled at the centre of its bounding box, so the
 * vector's magnitude is the distance travelled. Process validates in three stages: the shape type,
 * then the box and its centre, then the field vector. Each failure reports an error and passes the
 * shape through with an identity transform. The field is read once, with no stepping or
 * integration.
 */
namespace TransformComponents.Rigid;

/// <summary>
/// Concrete obsolete Grasshopper component 'Move With Field' in the 'Rigid Motions' group of the 'Transform' Grasshopper tab.
/// </summary>
[IoId("00000000-9e4e-4bb0-869a-cd9d62d29b31")]
[Author("MarkT")]
[Obsolete]
public sealed class MoveThroughField_OBSOLETE : Component
{
  /// <summary>
  /// Initializes a new Grasshopper component instance.
  /// </summary>
  public MoveThroughField_OBSOLETE()
    : base(
      new Nomen(
        "Move With Field", 
        "Move a shape using the direction and magnitude of a vector field, as measured at the centre of the shape bounding box.",
        "Transform", "Rigid", 0, Rank.Obscure))
  { }

  /// <summary>
  /// Deserialises a Grasshopper component instance.
  /// </summary>
  /// <param name="reader">Reader to deserialise with.</param>
  public MoveThroughField_OBSOLETE(IReader reader) : base(reader)
  { }
  
  /// <inheritdoc cref="Component.AddInputs(InputAdder)"/>
  protected override void AddInputs(InputAdder inputs)
  {
    var defaultField = new SimplexVectorField(Plane.WorldXY, 1, 1.0, 0.5, 5.0, 0.5);
    const int defaultGridSize = 6;

    // The default shape is a 6 by 6 grid of 36 points at integer coordinates 0 to 5 on Z = 0. The
    // running index addHere fills it row by row, so point (i, j) lands at slot i * 6 + j.
    var defaultPoints = new object[defaultGridSize * defaultGridSize];
    int addHere = 0;
    for (int i = 0; i < defaultGridSize; ++i)
      for (int j = 0; j < defaultGridSize; ++j)
        defaultPoints[addHere++] = new Point3d(i, j, 0.0);
    
    inputs.AddGeneric(
      "Shape", "Sh",
      "Shape to move.")
    .Set(defaultPoints);

    inputs.AddField(
      "Field", "Fl",
      "Field exerting a force on the shape.")
    .Set(defaultField);
  }

  /// <inheritdoc cref="Component.AddOutputs(OutputAdder)"/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric(
      "Dragged Shape", "Sh",
      "Shape moved by the field.",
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
    access.GetItem(1, out Field field);

    if (!assistant.ZupportsBoundingBox)
    {
      access.AddError("Unsupported data type", $"The '{access.NameIn(0)}' input contains a data type which does not have a bounding box.");

      access.SetPear(0, pear);
      access.SetItem(1, Transform.Identity);
      return;
    }

    var box = assistant.BoundingBox(pear.Item);
    var center = box.Center;
    // Either an invalid box or an invalid centre stops the motion before the field is sampled.
    if (!box.IsValid || !center.IsValid)
    {
      access.AddError("Invalid value", $"The '{access.NameIn(0)}' input contains a value with an invalid bounding box.");

      access.SetPear(0, pear);
      access.SetItem(1, Transform.Identity);
      return;
    }
    
    // The field is sampled at the box centre only, so every part of the shape moves by the same
    // vector regardless of the shape's extent.
    var vector = field.VectorAt(center);
    if (!vector.IsValid)
    {
      access.AddError("Invalid field", $"The '{access.NameIn(1)}' input does not yield a valid vector at the shape centre.");

      access.SetPear(0, pear);
      access.SetItem(1, Transform.Identity);
      return;
    }

    // Example: a field vector of (0,0,2) at the centre lifts the whole shape by 2 units.
    var transformation = Transform.Translation(vector);

    access.SetPear(0, access.TryTransform(pear, transformation));
    access.SetItem(1, transformation);
  }
}
