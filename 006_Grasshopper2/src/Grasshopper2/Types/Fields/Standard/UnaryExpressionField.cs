/*
 * Evaluates one expression over a single sub-field, which the evaluation partial binds to the
 * variable x; the result is coerced to a number or vector on demand, so Type is Both.
 */
using Grasshopper2.Expressions;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that is created from evaluating an expression over another field.
    /// </summary>
    [GrasshopperIO.IoId("00000000-73f5-4a65-b574-1e7fcec1d117")]
    public partial class UnaryExpressionField : OperatorField
    {
        private readonly Expression _expression;

        ///<inheritdoc />
        public UnaryExpressionField(Expression expression, Field x) : base(false, x)
        {
            // Only this constructor rejects a null expression; the reader constructor assigns the
            // stored value as is.
            _expression = expression ?? throw new ArgumentNullException(nameof(expression));
        }

        #region IO

        /// <inheritdoc />
        public override void Store(IWriter writer)
        {
            // Base state is written before the expression, and the reader likewise runs the base
            // constructor before reading the expression.
            base.Store(writer);

            writer.Storable(nameof(_expression), _expression);
        }

        /// <inheritdoc />
        public UnaryExpressionField(IReader reader) : base(reader)
        {
            _expression = reader.Storable<Expression>(nameof(_expression));
        }

        #endregion

        /// <inheritdoc />
        public override FieldType Type => FieldType.Both;

        /// <inheritdoc />
        public override string Name => "Unary Expression";
    }
}
