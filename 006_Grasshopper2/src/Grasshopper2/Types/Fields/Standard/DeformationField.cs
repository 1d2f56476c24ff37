using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="DeformationField"/> is a field that is subject to another deformation field.
  /// </summary>
  [IoId("00000000-a39e-4eec-b035-6e4e631b988d")]
  public class DeformationField : OperatorField
  {
    /// <summary>
    /// Construct a <see cref="DeformationField"/>.
    /// </summary>
    public DeformationField(Field field, Field deformer)
      : base(false, field, deformer)
    { }
    
    #region IO

    /// <summary>
    /// Decode a <see cref="DeformationField"/> from a file.
    /// </summary>
    public DeformationField(IReader reader)
      : base(reader)
    {
      // Nothing new to restore.
    }

    #endregion

    /// <inheritdoc/>
    public override FieldType Type => this[0].Type;

    /// <inheritdoc/>
    public override string Name => "Deformation";

    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      // The field is sampled at the point moved by the deformer's vector, not at the point itself.
      Vector3d d = this[1].VectorAt(point);
      return this[0].ScalarAt(point + d);
    }

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      Vector3d d = this[1].VectorAt(point);
      return this[0].VectorAt(point + d);
    }
  }
}
