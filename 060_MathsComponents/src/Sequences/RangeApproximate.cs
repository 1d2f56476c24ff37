/*
 * Builds an evenly spaced sequence from a start, an end and an approximate step. It uses
 * RangeNotation.CreateRangeWithApproximateStepSize so the first and last values land exactly on
 * the limits while the actual step is adjusted to fit. Process reads the three inputs, unifies
 * them to one number-like type through NumberLikeData.UnifyTypes, and switches on that type to
 * choose both the arithmetic and the notation text. Angle and complex inputs are ranged as plain
 * doubles and then rebuilt by the static converters on RangeFromLimits. The values go to a twig
 * output and the notation string to a text output.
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
    [IoId("00000000-c862-41f8-9d04-ecf52b77df3c")]
    [Author("MarkT")]
    public sealed class RangeApproximate : Component
    {
        public RangeApproximate() : base(new Nomen("Range Approximate", "Create a range with an approximate step size, which starts and ends exactly at the given limits.", "Maths", "Seq", 1))
        {
        }
        
        public RangeApproximate(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Start and End accept angles as well as plain numbers through the exotic filter; the
            // approximate step input has no such filter.
            inputs.AddNumeric("Start", "A", "First value in range.", Access.Item, Requirement.MustExist).Set(0).ExoticFilter = NumericFilter.Angle;
            inputs.AddNumeric("End", "B", "Last value in range.", Access.Item, Requirement.MustExist).Set(5).ExoticFilter = NumericFilter.Angle;
            inputs.AddNumeric("Approximate Step", "~", "Approximate increment between successive range elements.", Access.Item, Requirement.MustExist).Set(0.8);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Range", "Rn", "Range of equally spaced values.", Access.Twig);
            outputs.AddText("Notation", "Nt", "Range notation, when it can be formulated.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out object start);
            access.GetItem(1, out object end);
            access.GetItem(2, out object stepSize);
            // When UnifyTypes fails, numbers and notation keep these null and empty values, and
            // those are what get written to the outputs.
            Array numbers = null;
            string notation = string.Empty;
            // UnifyTypes converts all three values to a common number-like type and reports which
            // one, so each case below can cast start, end and stepSize directly to that type.
            if (NumberLikeData.UnifyTypes(start, end, stepSize, out start, out end, out stepSize, out NumberLikeType type))
            {
                switch (type)
                {
                    case NumberLikeType.Integer:
                        numbers = RangeNotation.CreateRangeWithApproximateStepSize((int)start, (int)end, (int)stepSize).Array;
                        // Notation has the form start..end..~step, so start 0, end 5 and step 2
                        // give "0..5..~2".
                        notation = $"{(int)start}..{(int)end}..~{(int)stepSize}";
                        break;
                    case NumberLikeType.IntegerX:
                        // The BigInteger values are narrowed to double before the range is built,
                        // so the range is computed in double precision while the notation below
                        // keeps the exact integer text.
                        numbers = RangeNotation.CreateRangeWithApproximateStepSize((double)(System.Numerics.BigInteger)start, (double)(System.Numerics.BigInteger)end, (double)(System.Numerics.BigInteger)stepSize).Array;
                        notation = $"{(System.Numerics.BigInteger)start}..{(System.Numerics.BigInteger)end}..~{(System.Numerics.BigInteger)stepSize}";
                        break;
                    case NumberLikeType.Decimal:
                        numbers = RangeNotation.CreateRangeWithApproximateStepSize((double)start, (double)end, (double)stepSize).Array;
                        notation = $"{(double)start}..{(double)end}..~{(double)stepSize}";
                        break;
                    case NumberLikeType.Angle:
                        // The range is computed in the unit most common to start and end, and each
                        // value is turned back into an Angle in that unit; seximal angles take the
                        // degree path. The step is read in the same unit as the limits.
                        switch (Types.Numeric.Angle.MostCommonKind((Types.Numeric.Angle)start, (Types.Numeric.Angle)end))
                        {
                            case Types.Numeric.AngleKind.Degree:
                            case Types.Numeric.AngleKind.Seximal:
                                numbers = RangeFromLimits.AnglesFromDegrees(RangeNotation.CreateRangeWithApproximateStepSize(((Types.Numeric.Angle)start).Degrees, ((Types.Numeric.Angle)end).Degrees, ((Types.Numeric.Angle)stepSize).Degrees));
                                break;
                            case Types.Numeric.AngleKind.Radian:
                                numbers = RangeFromLimits.AnglesFromRadians(RangeNotation.CreateRangeWithApproximateStepSize(((Types.Numeric.Angle)start).Radians, ((Types.Numeric.Angle)end).Radians, ((Types.Numeric.Angle)stepSize).Radians));
                                break;
                            case Types.Numeric.AngleKind.Turn:
                                numbers = RangeFromLimits.AnglesFromTurns(RangeNotation.CreateRangeWithApproximateStepSize(((Types.Numeric.Angle)start).Turns, ((Types.Numeric.Angle)end).Turns, ((Types.Numeric.Angle)stepSize).Turns));
                                break;
                            default: throw new InvalidOperationException("Unknown angle type.");
                        }
                        notation = $"Range notation is not defined for angle sequences.";
                        break;
                    case NumberLikeType.Complex:
                        // Real and imaginary parts are ranged independently and then paired by
                        // ComplexNumbers, which reuses the last value of the shorter range if the
                        // two differ in length.
                        numbers = RangeFromLimits.ComplexNumbers(
                            RangeNotation.CreateRangeWithApproximateStepSize(((System.Numerics.Complex)start).Real, ((System.Numerics.Complex)end).Real, ((System.Numerics.Complex)stepSize).Real),
                            RangeNotation.CreateRangeWithApproximateStepSize(((System.Numerics.Complex)start).Imaginary, ((System.Numerics.Complex)end).Imaginary, ((System.Numerics.Complex)stepSize).Imaginary));
                        notation = $"Range notation is not defined for complex sequences.";
                        break;
                    default:
                        access.AddError("Non-numeric values.", "The input values were not recognised kinds of numbers.");
                        // The error still leaves the outputs set, with an empty twig and a
                        // placeholder notation.
                        numbers = Array.Empty<object>();
                        notation = $"...?";
                        break;
                }
            }
            access.SetTwig(0, Garden.ITwigFromList(numbers));
            access.SetItem(1, notation);
        }
    }
}
