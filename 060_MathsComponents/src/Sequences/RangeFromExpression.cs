/*
 * Turns a text range expression into a tree of numbers. RangeNotation.ParseRangeExpression parses
 * the notation into NumericRange values, and RangeNotation.ToTree builds the output tree from
 * them.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Extensions;

namespace MathsComponents.Sequences
{
    [IoId("00000000-0349-4748-9c36-326165dd0896")]
    [Author("MarkT")]
    public sealed class RangeFromExpression : Component
    {
        public RangeFromExpression() : base(new Nomen("Range From Notation", "Create a sequence of numbers out of a range notation expression.", "Maths", "Seq", 2))
        {

        }
        public RangeFromExpression(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Notation", "Nt", "Range notation.", Access.Item).Set("0..100");
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Range", "Rn", "Range of equally spaced values.", Access.Tree);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string notation);
            NumericRange[] ranges = RangeNotation.ParseRangeExpression(notation);
            // A null or empty parse result reports an error that quotes the expression, then
            // returns before the output is set.
            if (ranges.IsNullOrEmpty())
            {
                access.AddError("Unresolved range expression.", "The range expression '" + notation + "' did not yield any values.");
                return;
            }
            // Every parsed range goes into the single tree output.
            access.SetTree(0, RangeNotation.ToTree(ranges));
        }
    }
}
