/*
 * Takes the value of the second operand field from the first at each point, for either scalar or
 * vector evaluation. The result type always follows the first operand.
 */
using Grasshopper2.Types.Fields;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A field subtraction.
  /// </summary>
  [IoId("07F08010-7D52-4468-852C-8E1E0FEAAD5D")]
  public class SubtractionField : OperatorField
  {
    /// <summary>Initialises a new subtraction.</summary>
    /// <param name="a">The minuend.</param>
    /// <param name="b">The subtrahend.</param>
    public SubtractionField(Field a, Field b) : base(false, a, b)
    {
    }

    /// <inheritdoc />
    public SubtractionField(IReader reader) : base(reader)
    {
    }

    #region accessors
    /// <inheritdoc />
    public override FieldType Type => this[0].Type;

    /// <inheritdoc />
    public override string Name => "Subtraction";
    #endregion

    #region methods
    /// <inheritdoc />
    public override double ScalarAt(Point3d point)
    {
      var addend2 = this[1].ScalarAt(point);
      var addend1 = this[0].ScalarAt(point);
      // Despite the local names, this is the minuend minus the subtrahend, so swapping the
      // operands negates the field.
      return addend1 - addend2;
    }

    /// <inheritdoc />
    public override Vector3d VectorAt(Point3d point)
    {
      var addend2 = this[1].VectorAt(point);
      var addend1 = this[0].VectorAt(point);
      return addend1 - addend2;
    }
    #endregion
  }
}
