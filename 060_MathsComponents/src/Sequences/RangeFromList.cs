/*
 * Produces two sequences with one value per item in an input list, starting at a given value and
 * advancing by a step. The start and step are unified to one number-like type, and angles are
 * rebuilt in their most common unit. The loop then uses dynamic addition, so the same code serves
 * every numeric type. The first output advances on every item, while the second advances only past
 * items that are not null, so repeated values show where the nulls sit.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using Types = Grasshopper2.Types;

namespace MathsComponents.Sequences
{
    [IoId("00000000-4ae5-4e5b-9b1a-ff7071144b11")]
    [Author("MarkT")]
    public sealed class RangeFromList : Component
    {
        public RangeFromList() : base(new Nomen("Range From List", "Generate a range of equally spaced values which matches a given list", "Maths", "Seq", 1))
        {

        }
        public RangeFromList(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to track.", Access.Twig).Set(new object[] { "A", "B", "C", 4, 40, 400 });
            inputs.AddNumeric("Start", "R0", "First value in the range.", Access.Item, Requirement.MustExist).Set(0).ExoticFilter = NumericFilter.Angle;
            inputs.AddNumeric("Step Size", "Rn", "Step size between range elements.", Access.Item, Requirement.MustExist).Set(1).ExoticFilter = NumericFilter.Angle;
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumeric("Range", "Rn", "Range of equally spaced values.", Access.Twig);
            outputs.AddNumeric("Alternate", "Ra", "Range without increments over nulls.", Access.Twig);
        }
        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            access.GetItem(1, out object start);
            access.GetItem(2, out object stepSize);
            // wrapped holds the start value and skipped holds the step; both stay null when
            // UnifyTypes fails.
            object wrapped = null;
            dynamic skipped = null;
            if (NumberLikeData.UnifyTypes(start, stepSize, out start, out stepSize, out NumberLikeType type))
            {
                switch (type)
                {
                    case NumberLikeType.Angle:
                        // Start and step are rebuilt as Angles of the kind most common to the
                        // pair, so both are in one unit before they are added together.
                        switch (Types.Numeric.Angle.MostCommonKind((Types.Numeric.Angle)start, (Types.Numeric.Angle)stepSize))
                        {
                            case Types.Numeric.AngleKind.Degree:
                            case Types.Numeric.AngleKind.Seximal:
                                wrapped = Types.Numeric.Angle.FromDegrees(((Types.Numeric.Angle)start).Degrees);
                                skipped = Types.Numeric.Angle.FromDegrees(((Types.Numeric.Angle)stepSize).Degrees);
                                break;
                            case Types.Numeric.AngleKind.Radian:
                                wrapped = Types.Numeric.Angle.FromRadians(((Types.Numeric.Angle)start).Radians);
                                skipped = Types.Numeric.Angle.FromRadians(((Types.Numeric.Angle)stepSize).Radians);
                                break;
                            case Types.Numeric.AngleKind.Turn:
                                wrapped = Types.Numeric.Angle.FromTurns(((Types.Numeric.Angle)start).Turns);
                                skipped = Types.Numeric.Angle.FromTurns(((Types.Numeric.Angle)stepSize).Turns);
                                break;
                            default: throw new InvalidOperationException("Unknown angle type.");
                        }
                        break;
                    case NumberLikeType.Integer:
                    case NumberLikeType.IntegerX:
                    case NumberLikeType.Decimal:
                    case NumberLikeType.Complex:
                        // These types pass through unchanged; their + operators are resolved at
                        // runtime through dynamic.
                        wrapped = start;
                        skipped = stepSize;
                        break;
                    default:
                        access.AddError("Non-numeric values.", "The input values were not recognised kinds of numbers.");
                        // Unlike the other range components, this error returns without setting
                        // either output.
                        return;
                }
            }

            List<object> alone = new List<object>(list.LeafCount);
            List<object> match = new List<object>(list.LeafCount);
            dynamic wrappedTrack = wrapped;
            // Both trackers begin at the start value; the step itself lives only in skipped.
            dynamic skippedTrack = wrapped;
            for (int i = 0; i < list.LeafCount; i++)
            {
                // Values are recorded before incrementing, so the null check on item i affects
                // items i+1 onward. Example: list 1, null, 3 with start 0 and step 1 gives 0, 1, 2
                // for Range and 0, 1, 1 for Alternate.
                alone.Add(wrappedTrack);
                match.Add(skippedTrack);
                wrappedTrack += skipped;
                if(!list.NullAt(i))
                    skippedTrack += skipped;
            }
            access.SetTwig(0, Garden.ITwigFromList(alone));
            access.SetTwig(1, Garden.ITwigFromList(match));
        }
    }
}
