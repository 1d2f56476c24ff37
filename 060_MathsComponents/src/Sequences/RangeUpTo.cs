/*
 * Builds an evenly spaced sequence from a start, a limit and a step size, and reports it as range
 * notation text. Process converts all three inputs to one shared number kind and branches on that
 * kind. Integer, big-integer and double inputs go to RangeNotation.CreateRangeWithStepSize. Angles
 * are ranged as plain numbers in the unit most common among the three inputs and turned back into
 * angles, and complex numbers are ranged separately on their real and imaginary parts. Both
 * outputs are set on every call.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Data;

namespace MathsComponents.Sequences {
  [IoId("00000000-94f7-48d8-8800-81e662425709")]
  [Author("ObleDor")]
  public sealed class RangeUpTo : Component {

    public RangeUpTo() : base(new Nomen("Range Up To", "Create a range of equally spaced values not exceeding a limit.", "Maths", "Seq", 1, Rank.Important)) { }

    public RangeUpTo(global::GrasshopperIO.IReader reader) : base(reader) { }

    protected sealed override void AddInputs(InputAdder inputs) {
      // All three inputs default to integers (0, 20 and 3), so with no input connected the integer
      // branch runs.
      inputs.AddNumeric("Start", "A", "First value in range.", Access.Item, Requirement.MayBeMissing).Set(new int[] { 0 }).ExoticFilter = NumericFilter.None;
      inputs.AddNumeric("Limit", "L", "Range limit, not to be exceeded.", Access.Item, Requirement.MayBeMissing).Set(new int[] { 20 }).ExoticFilter = NumericFilter.None;
      inputs.AddNumeric("Step Size", "S", "Increment between successive range elements.", Access.Item, Requirement.MayBeMissing).Set(new int[] { 3 }).ExoticFilter = NumericFilter.None;
    }

    protected sealed override void AddOutputs(OutputAdder outputs) {
      outputs.AddGeneric("Range", "Rn", "Range of equally spaced values.", Access.Twig);
      outputs.AddText("Notation", "Nt", "Range notation, when it can be formulated.", Access.Item);
    }

    protected sealed override void Process(IDataAccess access) {

      _ = access.GetItem(0, out object a);
      _ = access.GetItem(1, out object b);
      // The step is read as an untyped object because all three inputs, not just start and limit,
      // take part in type unification.
      _ = access.GetItem(2, out object c);

      // If UnifyTypes returns false, no branch runs, and the null result and empty notation are
      // written as they stand.
      Array result = null;
      string notation = string.Empty;

      // The three-value overload converts start, limit and step together, so a single non-integer
      // input moves all three into a wider kind.
      if (NumberLikeData.UnifyTypes(a, b, c, out a, out b, out c, out NumberLikeType type)) {
        switch (type) {

          case NumberLikeType.Integer:
            result = RangeNotation.CreateRangeWithStepSize((int)a, (int)b, (int)c).Array;
            // The notation lists start, limit and step in that order; the defaults give
            // "0..20..3".
            notation = $"{(int)a}..{(int)b}..{(int)c}";
            break;
          case NumberLikeType.IntegerX:
            result = RangeNotation.CreateRangeWithStepSize((BigInteger)a, (BigInteger)b, (BigInteger)c).Array;
            notation = $"{(BigInteger)a}..{(BigInteger)b}..{(BigInteger)c}";
            break;
          case NumberLikeType.Decimal:
            result = RangeNotation.CreateRangeWithStepSize((double)a, (double)b, (double)c).Array;
            notation = $"{(double)a}..{(double)b}..{(double)c}";
            break;
          case NumberLikeType.Angle:
            // The unit is chosen across all three inputs, so the limit's unit counts as much as
            // the start's and the step's. Grads and seximal angles are ranged in degrees.
            switch (Angle.MostCommonKind(new Angle[] { (Angle)a, (Angle)b, (Angle)c })) {
              case AngleKind.Degree:
              case AngleKind.Grade:
              case AngleKind.Seximal:
                result = RangeFromLimits.AnglesFromDegrees(RangeNotation.CreateRangeWithStepSize(((Angle)a).Degrees, ((Angle)b).Degrees, ((Angle)c).Degrees));
                break;
              case AngleKind.Radian:
                result = RangeFromLimits.AnglesFromRadians(RangeNotation.CreateRangeWithStepSize(((Angle)a).Radians, ((Angle)b).Radians, ((Angle)c).Radians));
                break;
              case AngleKind.Turn:
                result = RangeFromLimits.AnglesFromTurns(RangeNotation.CreateRangeWithStepSize(((Angle)a).Turns, ((Angle)b).Turns, ((Angle)c).Turns));
                break;
              default:
                throw new InvalidOperationException("Unknown angle type.");
            }
            notation = "Range notation is not defined for angle sequences.";
            break;
          case NumberLikeType.Complex:
            // Each part gets its own start, limit and step taken from the matching part of the
            // three complex inputs. The two part sequences are then combined by
            // RangeFromLimits.ComplexNumbers.
            result = RangeFromLimits.ComplexNumbers(
              RangeNotation.CreateRangeWithStepSize(((System.Numerics.Complex)a).Real, ((System.Numerics.Complex)b).Real, ((System.Numerics.Complex)c).Real),
              RangeNotation.CreateRangeWithStepSize(((System.Numerics.Complex)a).Imaginary, ((System.Numerics.Complex)b).Imaginary, ((System.Numerics.Complex)c).Imaginary));
            notation = "Range notation is not defined for complex sequences.";
            break;
          default: {
            // An error is added, yet the outputs still receive an empty array and a placeholder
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
