/*
 * Applies one unary arithmetic operator to a single sub-field, keeping that sub-field's scalar or
 * vector type and naming itself after the operator.
 */
using GrasshopperIO;
using System;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that is created from applying unary arithmetic to another field.
    /// </summary>
    [GrasshopperIO.IoId("00000000-6640-4ac8-a036-67bd2006651e")]
    public partial class UnaryArithmeticField : OperatorField
    {
        private readonly Arithmetic.Unary _operator;

        ///<inheritdoc />
        public UnaryArithmeticField(Field x, Arithmetic.Unary op) : base(false, x) { _operator = op; }

        #region IO

        /// <inheritdoc />
        public override void Store(IWriter writer)
        {
            base.Store(writer);
            // The operator is stored as its integer value and cast back on read, so existing enum
            // members must keep their numbers for stored fields to load with the same operator.
            writer.Integer32(nameof(_operator), (int)_operator);
        }

        /// <inheritdoc />
        public UnaryArithmeticField(IReader reader) : base(reader)
        {
            _operator = (Arithmetic.Unary)reader.Integer32(nameof(_operator));
        }

        #endregion

        /// <inheritdoc />
        public override FieldType Type => this[0].Type;

        /// <inheritdoc />
        public override string Name => $"{_operator} Field";
    }
}
