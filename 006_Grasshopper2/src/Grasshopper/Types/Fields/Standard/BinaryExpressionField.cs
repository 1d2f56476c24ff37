using System;
using Grasshopper.Expressions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Fields.Standard
{
	/// <summary>
	/// A <see cref="BinaryExpressionField"/> is a <see cref="Field"/> implementation that evaluates an expression of two input fields.
	/// </summary>
	[IoId("00000000-a8f2-4e75-99c1-d3821d032628")]
	public class BinaryExpressionField : OperatorField
	{
		readonly Expression _expression;

		/// <summary>
		/// Initialise a binary expression field from the specified expression and its two input fields.
		/// </summary>
		/// <param name="expression"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public BinaryExpressionField(Expression expression, Field x, Field y)
			: base(false, x, y)
		{
			_expression = expression ?? throw new ArgumentNullException("expression");
		}

		/// <summary>
		/// Serialise a binary expression field to its serialised form.
		/// </summary>
		/// <param name="writer"></param>
		public override void Store(IWriter writer)
		{
			base.Store(writer);
			writer.Storable("_expression", _expression);
		}
		/// <summary>
		/// Deserialise a binary expression field from its serialised form.
		/// </summary>
		/// <param name="reader"></param>
		public BinaryExpressionField(IReader reader)
			: base(reader)
		{
			_expression = reader.Storable<Expression>("_expression");
		}

		/// <summary>
		/// Gets the output field type of this implementation. This is fixed to <see cref="FieldType.Both"/>.
		/// </summary>
		public override FieldType Type => FieldType.Both;

		/// <summary>
		/// Gets the human readable name for this field. This name should be unique to the implementation type.
		/// </summary>
		public override string Name => "Binary Expression";

		object EvX(Point3d point)
		{
			// Only pure Scalar children are passed to the expression as numbers. Vector and Both
			// children are passed as vectors.
			if (this[0].Type == FieldType.Scalar)
				return this[0].ScalarAt(point);
			return this[0].VectorAt(point);
		}
		object EvY(Point3d point)
		{
			if (this[1].Type == FieldType.Scalar)
				return this[1].ScalarAt(point);
			return this[1].VectorAt(point);
		}

		/// <summary>
		/// Evaluate the scalar output of this binary expression field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override double ScalarAt(Point3d point)
		{
			// The children are evaluated again for each call. ScalarAt and VectorAt each evaluate
			// the expression once.
			var res = Resolver.Empty
				.Append("x", EvX(point))
				.Append("y", EvY(point));

			// The expression result is converted to the requested kind with the shared helpers on
			// UnaryExpressionField.
			return UnaryExpressionField.ToDouble(_expression.Evaluate(res));
		}
		/// <summary>
		/// Evaluate the vectorial output of this binary expression field at the specified spatial point.
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public override Vector3d VectorAt(Point3d point)
		{
			var res = Resolver.Empty
				.Append("x", EvX(point))
				.Append("y", EvY(point));

			return UnaryExpressionField.ToVector(_expression.Evaluate(res));
		}
	}
}
