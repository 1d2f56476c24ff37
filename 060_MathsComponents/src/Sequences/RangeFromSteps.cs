/*
 * Builds an evenly spaced sequence from a start value, a step size and a number of steps, and also
 * reports it as range notation text. Process reads the three inputs and converts start and step to
 * one shared number kind. It then picks a branch for that kind. Integers, big integers and doubles
 * go straight to RangeNotation. Angles are ranged as plain numbers in one unit and turned back
 * into angles, and complex numbers are ranged one part at a time. Both outputs are written on
 * every call, even when the inputs could not be converted to a shared kind.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Numeric;
using System.Collections.Generic;
using System.Numerics;
using System;

namespace MathsComponents.Sequences {
  [IoId("00000000-06b1-4252-8a12-f9d56f03b469")]
  [Author("ObleDor")]
  public sealed class RangeFromSteps : Component {

    public RangeFromSteps() : base(new Nomen("Range From Steps", "Create a range of equally spaced values out of a number of steps.", "Maths", "Seq", 1, Rank.Obscure)) { }

    public RangeFromSteps(global::GrasshopperIO.IReader reader) : base(reader) { }

    protected sealed override void AddInputs(InputAdder inputs) {
      // Start and step accept any numeric kind and default to the integer values 0 and 1.
      inputs.AddNumeric("Start", "A", "First value in range.", Access.Item, Requirement.MayBeMissing).Set(new int[] { 0 }).ExoticFilter = NumericFilter.None;
      inputs.AddNumeric("Step Size", "S", "Increment between successive range elements.", Access.Item, Requirement.MayBeMissing).Set(new int[] { 1 }).ExoticFilter = NumericFilter.None;
      inputs.AddInteger("Steps", "#", "Number of steps in the range.", new UiInteger(10, 1, 1000), Access.Item, Requirement.MayBeMissing);
    }

    protected sealed override void AddOutputs(OutputAdder outputs) {
      outputs.AddGeneric("Range", "Rn", "Range of equally spaced values.", Access.Twig);
      outputs.AddText("Notation", "Nt", "Range notation, when it can be formulated.", Access.Item);
    }

    protected sealed override void Process(IDataAccess access) {

      _ = access.GetItem(0, out object a);
      _ = access.GetItem(1, out object b);
      // Only start and step stay untyped objects, because only those two take part in type
      // unification; the step count is always a plain int.
      _ = access.GetItem(2, out int c);
      // The count is passed by reference, so every branch below uses the rectified value rather
      // than the raw input.
      access.RectifyNonNegative(ref c, "Step Count");

      // If UnifyTypes returns false, neither variable is reassigned, so a null result and an empty
      // notation are what get written at the end.
      Array result = null;
      string notation = string.Empty;

      // UnifyTypes replaces a and b with values of one common kind, which is what makes the hard
      // casts in each branch valid.
      if (NumberLikeData.UnifyTypes(a, b, out a, out b, out NumberLikeType type)) {
        switch (type) {

          case NumberLikeType.Integer:
            result = RangeNotation.CreateRangeWithStepCountAndStepSize((int)a, c, (int)b).Array;
            // For example, start 0, step 1 and 10 steps give the text "0..#10..1", with the step
            // count marked by '#' between start and step.
            notation = $"{(int)a}..#{c}..{(int)b}";
            break;
          case NumberLikeType.IntegerX:
            result = RangeNotation.CreateRangeWithStepCountAndStepSize((BigInteger)a, c, (BigInteger)b).Array;
            notation = $"{(BigInteger)a}..#{c}..{(BigInteger)b}";
            break;
          case NumberLikeType.Decimal:
            result = RangeNotation.CreateRangeWithStepCountAndStepSize((double)a, c, (double)b).Array;
            notation = $"{(double)a}..#{c}..{(double)b}";
            break;
          case NumberLikeType.Angle:
            // Angles are stepped in the unit most common among the inputs, so a degree start with
            // a degree step stays in whole degrees. Grads and seximal angles go through degrees.
            switch (Angle.MostCommonKind(new Angle[] { (Angle)a, (Angle)b })) {
              case AngleKind.Degree:
              case AngleKind.Grade:
              case AngleKind.Seximal:
                result = RangeFromLimits.AnglesFromDegrees(RangeNotation.CreateRangeWithStepCountAndStepSize(((Angle)a).Degrees, c, ((Angle)b).Degrees));
                break;
              case AngleKind.Radian:
                result = RangeFromLimits.AnglesFromRadians(RangeNotation.CreateRangeWithStepCountAndStepSize(((Angle)a).Radians, c, ((Angle)b).Radians));
                break;
              case AngleKind.Turn:
                result = RangeFromLimits.AnglesFromTurns(RangeNotation.CreateRangeWithStepCountAndStepSize(((Angle)a).Turns, c, ((Angle)b).Turns));
                break;
              default:
                throw new InvalidOperationException("Unknown angle type.");
            }
            notation = "Range notation is not defined for angle sequences.";
            break;
          case NumberLikeType.Complex:
            // The real parts and the imaginary parts are ranged separately with the same step
            // count, then handed together to RangeFromLimits.ComplexNumbers to build the complex
            // values.
            result = RangeFromLimits.ComplexNumbers(
              RangeNotation.CreateRangeWithStepCountAndStepSize(((System.Numerics.Complex)a).Real, c, ((System.Numerics.Complex)b).Real),
              RangeNotation.CreateRangeWithStepCountAndStepSize(((System.Numerics.Complex)a).Imaginary, c, ((System.Numerics.Complex)b).Imaginary));
            notation = "Range notation is not defined for complex sequences.";
            break;
          default: {
            // An error is raised, but the outputs are still set: an empty array and a placeholder
            // notation.
            access.AddError("Non-numeric values.", "The input values were not recognised kinds of numbers.");
            result = new object[0];
            notation = "...?";
          }
          break;
        }
      }
      // Every path reaches these two calls, including the one where type unification failed.
      access.SetTwig(0, Garden.ITwigFromList(result));
      access.SetItem(1, notation);
    }
  }
}
