using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// The <see cref="CrossProductField"/> is a vector field that is cross product of
  /// two inner fields.
  /// </summary>
  [IoId("00000000-C8E2-4B1E-B621-E2D50740F532")]
  public class CrossProductField : OperatorField
  {
    /// <summary>
    /// Construct a <see cref="CrossProductField"/>.
    /// </summary>
    public CrossProductField(Field a, Field b)
      : base(false, a, b)
    { }
    
    #region IO

    /// <summary>
    /// Decode <see cref="CrossProductField"/> from a file.
    /// </summary>
    public CrossProductField(IReader reader)
      : base(reader)
    {
      // Nothing new to restore.
    }

    #endregion

    /// <inheritdoc/>
    public override FieldType Type => FieldType.Vector;

    /// <inheritdoc/>
    public override string Name => "Cross Product";
    
    /// <inheritdoc/>
    public override double ScalarAt(Point3d point) => VectorAt(point).Length;
    
    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      // The first inner field is the left operand. Swapping the order flips the sign of the
      // result, because the cross product is anti-commutative.
      Vector3d b = this[0].VectorAt(point);
      Vector3d a = this[1].VectorAt(point);
      
      // Example: X × Y gives Z, while Y × X gives -Z.
      return Vector3d.CrossProduct(b, a);
    }
  }
}
