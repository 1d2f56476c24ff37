/*
 * Turns a text expression in x, y and z into a scalar field. Process parses the text with
 * Expression.TryCreate, reports any parse message as an error, and outputs an XyzExpressionField
 * wrapping the parsed expression.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Expressions;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace VectorComponents.Fields
{
    [IoId("00000000-D1F0-4A36-A8D8-66BA36476D17")]
    [Author("ObleDor")]
    public sealed class ScalarExpressionField : Component
    {
        public ScalarExpressionField() : base(new Nomen("Field From Expression", "Create a scalar field out of an x, y, and z coordinate expression.", "Vector", "Field", 6, Rank.Normal, null))
        {
        }
        
        public ScalarExpressionField(IReader reader) : base(reader)
        {
        }
        
        protected override void AddInputs(InputAdder inputs)
        {
            // The default expression depends only on x and y, so its values vary across a plane
            // and stay constant along z.
            inputs.AddText("Expression", "Ex", "Scalar value as an expression of x, y, and z variables.", Access.Item, Requirement.MustExist).Set("cos(x) + cos(y)");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Field", "Fl", "Scalar expression field.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string expStr);
            Expression exp = Expression.TryCreate(expStr, out string error);
            // The output is still set after an error is reported, using whatever TryCreate
            // returned.
            if (!string.IsNullOrWhiteSpace(error))
                access.AddError("Invalid X Expression", error);

            access.SetItem(0, new XyzExpressionField(exp));
        }
    }
}
