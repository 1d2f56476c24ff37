using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TransformComponents.Utility
{
  /// <summary>
  /// Transform a shape and its associated attributes in one move.
  /// </summary>
  [IoId("00000000-e248-4a37-8f17-013bb6f8a63b")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class TransformShape : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="TransformShape"/> component.
    /// </summary>
    public TransformShape()
      : base(new Nomen("Transform Shape", "Transform a shape and its meta data with a given transformation.", "Transform", "Util", 0, Rank.Obscure))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="TransformShape"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public TransformShape(IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Shape", "Sh", "Shape to transform.");
      inputs.AddTransform("Transformation", "Tr", "Transformation to apply.");
    }
    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shape", "Sh", "Transformed shape.");
    }

    /// <inheritdoc/>
    protected override void Process(IDataAccess access)
    {
      access.GetIPear(0, out var shape);
      access.GetTransform(1, out var transformation);

      // TryTransform applies the transformation to the shape together with its meta data; the
      // shape is taken as a generic pear.
      access.SetPear(0, access.TryTransform(shape, transformation));
    }
  }
}
