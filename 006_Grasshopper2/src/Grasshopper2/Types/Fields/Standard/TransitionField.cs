using System;

namespace Grasshopper2.Types.Fields.Standard
{
    /// <summary>
    /// Represents a field that transitions between two sub-fields based upon a third.
    /// </summary>
    [GrasshopperIO.IoId("00000000-49bb-4d94-bbe4-55b2ecad9271")]
    public partial class TransitionField : OperatorField
    {
        /// <summary>
        /// The transition field is stored first, so this[0] is the transition and this[1], this[2]
        /// are the two blended fields. Scalar and vector evaluation depend on this order.
        /// </summary>
        public TransitionField(Field field0, Field field1, Field transition) : base(false, transition, field0,
            field1) { }

        #region IO

        /// <inheritdoc />
        public TransitionField(GrasshopperIO.IReader reader) : base(reader) { }

        #endregion

        /// <inheritdoc />
        public override FieldType Type => this[1].Type;

        /// <inheritdoc />
        public override string Name => "Transition";
    }
}
