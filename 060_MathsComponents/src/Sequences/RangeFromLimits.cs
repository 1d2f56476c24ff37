/*
 * Builds a range of equally spaced values between a start and an end, divided into a given number
 * of steps through RangeNotation.CreateRangeWithStepCount. Process unifies start and end to one
 * number-like type and switches on it. Integers, big integers and decimals get a range plus
 * "start..end..#count" notation, while angles and complex numbers are ranged as plain doubles and
 * rebuilt through the static helpers at the bottom. Those helpers are internal so RangeApproximate
 * can reuse them for its own angle and complex results.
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
    [IoId("00000000-14FC-4E36-8D1E-175CF7250824")]
    [Author("MarkT")]
    public sealed class RangeFromLimits : Component
    {
        public RangeFromLimits() : base(new Nomen("Range From Limits", "Create a range of equally spaced values between two limits.", "Maths", "Seq", 1, Rank.Normal))
        {

        }
        public RangeFromLimits(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddNumeric("Start", "A", "First value in range.", Access.Item, Requirement.MustExist).Set(0.0).ExoticFilter = NumericFilter.Angle;
            inputs.AddNumeric("End", "B", "Last value in range.", Access.Item, Requirement.MustExist).Set(1.0).ExoticFilter = NumericFilter.Angle;
            inputs.AddInteger("Steps", "#", "Number of steps in the range.", new UiInteger(10, 1, 1000), Access.Item, Requirement.MustExist);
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
            access.GetItem(2, out int stepCount);
            // stepCount is passed by reference, so this call can change the count before any range
            // is built from it.
            access.RectifyPositive(ref stepCount, "Step Count");
            Array numbers = null;
            string notation = string.Empty;
            // Only start and end are unified here; the step count stays an int for every type.
            if (NumberLikeData.UnifyTypes(start, end, out start, out end, out NumberLikeType type))
            {
                switch (type)
                {
                    case NumberLikeType.Integer:
                        numbers = RangeNotation.CreateRangeWithStepCount((int)start, (int)end, stepCount).Array;
                        // Example: integer inputs 0 and 10 with 5 steps give the notation
                        // "0..10..#5".
                        notation = $"{(int)start}..{(int)end}..#{stepCount}";
                        break;
                    case NumberLikeType.IntegerX:
                        // Unlike RangeApproximate, big integers are ranged directly as BigInteger
                        // rather than converted to double first.
                        numbers = RangeNotation.CreateRangeWithStepCount((System.Numerics.BigInteger)start, (System.Numerics.BigInteger)end, stepCount).Array;
                        notation = $"{(System.Numerics.BigInteger)start}..{(System.Numerics.BigInteger)end}..#{stepCount}";
                        break;
                    case NumberLikeType.Decimal:
                        numbers = RangeNotation.CreateRangeWithStepCount((double)start, (double)end, stepCount).Array;
                        notation = $"{(double)start}..{(double)end}..#{stepCount}";
                        break;
                    case NumberLikeType.Angle:
                        // Angles are ranged in the unit most common to start and end, then
                        // converted back to Angle values in that unit; seximal angles share the
                        // degree path.
                        switch (Types.Numeric.Angle.MostCommonKind((Types.Numeric.Angle)start, (Types.Numeric.Angle)end))
                        {
                            case Types.Numeric.AngleKind.Degree:
                            case Types.Numeric.AngleKind.Seximal:
                                numbers = AnglesFromDegrees(RangeNotation.CreateRangeWithStepCount(((Types.Numeric.Angle)start).Degrees, ((Types.Numeric.Angle)end).Degrees, stepCount));
                                break;
                            case Types.Numeric.AngleKind.Radian:
                                numbers = AnglesFromRadians(RangeNotation.CreateRangeWithStepCount(((Types.Numeric.Angle)start).Radians, ((Types.Numeric.Angle)end).Radians, stepCount));
                                break;
                            case Types.Numeric.AngleKind.Turn:
                                numbers = AnglesFromTurns(RangeNotation.CreateRangeWithStepCount(((Types.Numeric.Angle)start).Turns, ((Types.Numeric.Angle)end).Turns, stepCount));
                                break;
                            default: throw new InvalidOperationException("Unknown angle type.");
                        }
                        notation = $"Range notation is not defined for angle sequences.";
                        break;
                    case NumberLikeType.Complex:
                        numbers = ComplexNumbers(
                            RangeNotation.CreateRangeWithStepCount(((System.Numerics.Complex)start).Real, ((System.Numerics.Complex)end).Real, stepCount),
                            RangeNotation.CreateRangeWithStepCount(((System.Numerics.Complex)start).Imaginary, ((System.Numerics.Complex)end).Imaginary, stepCount));
                        notation = $"Range notation is not defined for complex sequences.";
                        break;
                    default:
                        access.AddError("Non-numeric values.", "The input values were not recognised kinds of numbers.");
                        numbers = Array.Empty<object>();
                        notation = $"...?";
                        break;
                }
            }
            access.SetTwig(0, Garden.ITwigFromList(numbers));
            access.SetItem(1, notation);
        }

        /// <summary>
        /// Converts each double of a degree range to an Angle; the three angle helpers differ only
        /// in which unit the doubles are read as.
        /// </summary>
        internal static Types.Numeric.Angle[] AnglesFromDegrees(NumericRange degrees)
        {
            return degrees.ToDoubleArray().Convert(d => Types.Numeric.Angle.FromDegrees(d));
        }
        internal static Types.Numeric.Angle[] AnglesFromRadians(NumericRange radians)
        {
            return radians.ToDoubleArray().Convert(d => Types.Numeric.Angle.FromRadians(d));
        }
        internal static Types.Numeric.Angle[] AnglesFromTurns(NumericRange turns)
        {
            return turns.ToDoubleArray().Convert(d => Types.Numeric.Angle.FromTurns(d));
        }
        /// <summary>
        /// Pairs a real range with an imaginary range element by element. The result has the length
        /// of the longer range, and the shorter one is clamped to its last index: with 3 real and 5
        /// imaginary values, indices 3 and 4 both reuse real[2].
        /// </summary>
        internal static System.Numerics.Complex[] ComplexNumbers(NumericRange real, NumericRange imaginary)
        {
            System.Numerics.Complex[] results = new System.Numerics.Complex[Math.Max(real.Length, imaginary.Length)];
            for (int i = 0; i < Math.Max(real.Length, imaginary.Length); i++)
            {
                int r = Math.Min(i, real.Length - 1);
                int m = Math.Min(i, imaginary.Length - 1);
                results[i] = new System.Numerics.Complex((double)real[r], (double)imaginary[m]);
            }
            return results;
        }
    }
}
