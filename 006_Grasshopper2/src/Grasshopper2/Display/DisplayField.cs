using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using System;

namespace Grasshopper2.Display
{
    /// <summary>
    /// Field display aggregate.
    /// </summary>
    public readonly struct DisplayField
    {
        #region fields

        /// <summary>
        /// <see cref="Field"/>
        /// </summary>
        public readonly Field Field;

        /// <summary>
        /// See <see cref="FieldType"/>.
        /// </summary>
        public readonly FieldType Type;

        /// <summary>
        /// See <see cref="Function"/>.
        /// </summary>
        public readonly Function Scale;

        /// <summary>
        /// See <see cref="Grasshopper2.Types.Colour.Gradient"/>.
        /// </summary>
        public readonly Gradient Gradient;

        #endregion

        #region construction

        /// <summary>
        /// Create a new instance of <see cref="DisplayField"/>.
        /// </summary>
        /// <param name="field">Field.</param>
        /// <exception cref="ArgumentNullException"><paramref name="field"/> is null.</exception>
        public DisplayField(Field field)
        {
            // Type is copied from the field when the aggregate is built.
            Field = field ?? throw new ArgumentNullException(nameof(field));
            Type = field.Type;
            Scale = new HyperbolaFunction();
            Gradient = StandardGradients.Logarithmic;
        }

        #endregion

        #region methods

        /// <summary>
        /// Draw the field.
        /// </summary>
        /// <param name="pipeline">Pipeline.</param>
        public void Draw(Rhino.Display.DisplayPipeline pipeline)
        {
        }

        #endregion
    }
}
