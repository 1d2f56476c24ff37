/*
 * Evaluates an expression whose variables x and y are bound to the values of two operand fields at
 * the queried point. Helpers on UnaryExpressionField then convert the expression's result into a
 * scalar or a vector. The expression is stored after the operands.
 */
using System;
using System.Linq;

using Rhino.Geometry;

using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Expressions;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-a8f2-4e75-99c1-d3821d032628")]
  public class BinaryExpressionField : OperatorField
  {
    private readonly Expression _expression;

    public BinaryExpressionField(Expression expression, Field x, Field y)
      : base(false, x, y)
    {
      this._expression = expression ?? throw new ArgumentNullException(nameof(expression));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("_expression", this._expression);
    }

    public BinaryExpressionField(IReader reader) : base(reader)
    {
      this._expression = reader.Storable<Expression>("_expression");
    }

    /// <summary>
    /// Reported as Both, so callers may ask for either ScalarAt or VectorAt.
    /// </summary>
    public override FieldType Type => FieldType.Both;

    public override string Name => "Binary Expression";

    private object EvX(Point3d point)
    {
      // A Scalar operand is bound as a double. Any other type, Both included, is bound as a
      // Vector3d.
      return this[0].Type == FieldType.Scalar
        ? this[0].ScalarAt(point)
        : (object)(this[0].VectorAt(point));
    }

    private object EvY(Point3d point)
    {
      return this[1].Type == FieldType.Scalar
        ? this[1].ScalarAt(point)
        : (object)(this[1].VectorAt(point));
    }

    public override double ScalarAt(Point3d point)
    {
      // A new resolver is built on every call, so both operands are evaluated each time and no
      // values carry over between points.
      var resolver = Resolver.Empty.Append("x", EvX(point)).Append("y", EvY(point));
      return UnaryExpressionField.ToDouble(this._expression.Evaluate(resolver));
    }

    public override Vector3d VectorAt(Point3d point)
    {
      var resolver = Resolver.Empty.Append("x", EvX(point)).Append("y", EvY(point));
      return UnaryExpressionField.ToVector(this._expression.Evaluate(resolver));
    }
  }
}
