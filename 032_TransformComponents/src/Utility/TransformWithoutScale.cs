/*
 * Applies a transformation to a shape while discarding its scaling, so the shape keeps its size.
 * Process finds the shape's bounding box centre through its type assistant. If the type has no
 * bounding box, or the centre is invalid, it reports an error and passes the shape through
 * untouched. Otherwise it places a world-aligned plane at the centre, transforms a copy, and
 * rebuilds the motion as a plane-to-plane mapping applied to the shape.
 */
using Grasshopper2.Components;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace TransformComponents.Utility
{
  /// <summary>
  /// Apply transformation to a shape, excluding shapes scale from transformation.
  /// </summary>
  [IoId("00000000-95ca-4298-aeb8-321c983180d2")]
  [Grasshopper2.Author("ObleDor")]
  public sealed class TransformWithoutScale : Component
  {
    /// <summary>
    /// Initialise a new instance of the <see cref="TransformWithoutScale"/> component.
    /// </summary>
    public TransformWithoutScale()
      : base(new Nomen("Transform Without Scale", "Transform a shape and its meta data with a given transformation, while retaining the original size.", "Transform", "Util", 0, Rank.Obscure))
    {
    }
    /// <summary>
    /// Initialise a new instance of the <see cref="TransformWithoutScale"/> component.
    /// </summary>
    /// <param name="reader">Data source.</param>
    public TransformWithoutScale(IReader reader)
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
      access.GetIPearWithTypeAssistant(0, out var shape, out var assistant);
      access.GetTransform(1, out var transformation);

      if (!assistant.ZupportsBoundingBox)
      {
        access.AddError("Unsupported data.", "The '" + access.NameIn(0) + "' input contains a value without a known bounding box metric.");
        // The untouched shape is still written, so the output holds the item even when the error
        // fires.
        access.SetPear(0, shape);
        return;
      }

      var shapeBBoxCenter = assistant.BoundingBox(shape.Item).Center;
      
      if (!shapeBBoxCenter.IsValid)
      {
        access.AddError("Invalid data.", "The '" + access.NameIn(0) + "' input contains a value without a valid bounding box.");

        access.SetPear(0, shape);
        return;
      }

      var sourcePlane = new Plane(shapeBBoxCenter, Vector3d.XAxis, Vector3d.YAxis);
      // Plane is a value type, so this is a copy, and transforming it leaves sourcePlane
      // unchanged.
      var targetPlane = sourcePlane;

      targetPlane.Transform(transformation);

      // Mapping between the two frames keeps only the position and orientation the transformation
      // gives the plane. For example, a uniform scale by 2 about the world origin, applied to a
      // shape centred at (1,0,0), becomes a plain move to (2,0,0).
      transformation = Transform.PlaneToPlane(sourcePlane, targetPlane);
      
      access.SetPear(0, access.TryTransform(shape, transformation));
    }
  }
}
