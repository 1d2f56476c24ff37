/*
 * Wraps a field for preview, taking its type and defaulting to a scale of 1 and the logarithmic
 * standard gradient.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Fields;
using Grasshopper.Types.Functions;
using Rhino.Display;
using System;

namespace Grasshopper.Preview
{
    public readonly struct DisplayField
    {
        public readonly Field Field;
        public readonly FieldType Type;

        public readonly Function Scale;
        public readonly Gradient Gradient;

        public DisplayField(Field field)
        {
            // Shallow parse
            Field = field ?? throw new ArgumentNullException("field");
            Type = field.Type;

            // The number 1 is converted to a Function by the Function type's implicit conversion.
            Scale = 1;
            Gradient = StandardGradients.Logarithmic;
        }

        public void Draw(DisplayPipeline pipeline)
        {
            pipeline.Viewport.GetNearRect();
        }
    }
}
