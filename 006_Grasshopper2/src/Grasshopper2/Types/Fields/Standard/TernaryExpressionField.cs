/*
 * Combines three sub-fields through one expression; the operator base holds the sub-fields in x,
 * y, z order, and the evaluation partial binds them to the variables of those names.
 */
using Grasshopper2.Expressions;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that is created from evaluating an expression over three other fields.
    /// </summary>
    [GrasshopperIO.IoId("00000000-cc0e-4385-9de9-a0baad30a67b")]
    public partial class TernaryExpressionField : OperatorField
    {
        /// <summary>
        /// Its result may be a number or a vector and is coerced on each request, which is why Type
        /// reports Both.
        /// </summary>
        private readonly Expression _expression;

        ///<inheritdoc />
        public TernaryExpressionField(Expression expression, Field x, Field y, Field z) : base(false, x, y, z)
        {
            // A null expression is rejected here; the reader constructor takes whatever was stored
            // without this check.
            _expression = expression ?? throw new ArgumentNullException(nameof(expression));
        }

        #region IO

        /// <inheritdoc />
        public override void Store(IWriter writer)
        {
            base.Store(writer);

            writer.Storable(nameof(_expression), _expression);
        }

        /// <inheritdoc />
        public TernaryExpressionField(IReader reader) : base(reader)
        {
            _expression = reader.Storable<Expression>(nameof(_expression));
        }

        #endregion

        /// <inheritdoc />
        public override FieldType Type => FieldType.Both;

        /// <inheritdoc />
        public override string Name => "Ternary Expression";
    }
}
