using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A <see cref="DecomposeField"/> can make a table out of a vector field.
  /// </summary>
  [IoId("00000000-97a7-4d08-bb1b-f6a87f4f1e1f")]
  public class DecomposeField : DerivedField
  {
    /// <summary>
    /// Construct a <see cref="DecomposeField"/>.
    /// </summary>
    public DecomposeField(Field f, int filter)
      : base(f)
    {
      // Filter picks the component of the underlying vector. 0, 1 and 2 give X, Y and Z. Any other
      // value makes every sample NaN.
      Filter = filter;
    }

    /// <summary>
    /// Encode <see cref="DecomposeField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("Filter", Filter);
    }

    /// <summary>
    /// Decode <see cref="DecomposeField"/> from a file.
    /// </summary>
    public DecomposeField(IReader reader)
      : base(reader)
    {
      Filter = reader.Integer32("Filter");
    }
    
    /// <inheritdoc/>
    public override FieldType Type => FieldType.Scalar;

    /// <inheritdoc/>
    public override string Name => "Decompose";

    /// <summary>
    /// The filter number.
    /// </summary>
    public int Filter { get; }

    /// <inheritdoc/>
    public override double ScalarAt(Point3d point)
    {
      switch (Filter)
      {
        case 0: return Underlying.VectorAt(point).X;
        case 1: return Underlying.VectorAt(point).Y;
        case 2: return Underlying.VectorAt(point).Z;
        default: return double.NaN;
      }
    }

    /// <inheritdoc/>
    public override Vector3d VectorAt(Point3d point)
    {
      // The scalar is packed into Z, following the pattern used by the other scalar fields.
      return new Vector3d(0, 0, ScalarAt(point));
    }
  }
}
