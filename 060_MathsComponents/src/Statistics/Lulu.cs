/*
 * Smooths a number twig with LULU passes named by a pattern string. Process turns the twig into an
 * array and applies one pass per pattern character, in order. L removes peaks and U removes pits,
 * over windows set by the radius, and each pass reads the whole result of the previous one. The
 * filtered values are written back with the input's metadata and null arrays, so positions line up
 * with the input.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathsComponents.Statistics {
  [IoId("00000000-BC41-479F-BE48-876491A4AAAE")]
  [Author("ObleDor")]
  public sealed class Lulu : Component {

    public Lulu() : base(new Nomen("Lulu", "Smooth down the outliers in a sequence with a Lulu algorithm.", "Maths", "Statistics", 4, Rank.Important)) { }

    public Lulu(global::GrasshopperIO.IReader reader) : base(reader) { }

    protected sealed override void AddInputs(InputAdder inputs) {
      _ = inputs.AddNumber("Numbers", "Nm", "Numbers to filter.", Access.Twig, Requirement.MayBeMissing);
      _ = inputs.AddInteger("Radius", "Rd", "Filter width.", new UiInteger(1, 1, 10), Access.Item, Requirement.MayBeMissing);
      _ = inputs.AddText("Pattern", "Pt", "Filter pattern.", Access.Item, Requirement.MayBeMissing).Set(new string[] { "LULU" });
      if (inputs[2] is TextParameter pattern) {
        pattern.Presets.Add("Lower", "Lower or 'L'.", "L");
        pattern.Presets.Add("Upper", "Upper or 'U'.", "U");
        pattern.Presets.Add("LowerUpper", "First lower then upper or 'LU'.", "LU");
        pattern.Presets.Add("UpperLower", "First upper then lower or 'UL'.", "UL");
        pattern.Presets.Add("LULU", "Lower-upper-lower-upper filter.", "LULU");
        pattern.Presets.Add("ULUL", "Upper-lower-upper-lower filter.", "ULUL");
      }
    }

    protected sealed override void AddOutputs(OutputAdder outputs) {
      outputs.AddNumber("Sequence", "Sq", "Filtered sequence.", Access.Twig);
    }

    protected sealed override void Process(IDataAccess access) {

      _ = access.GetTwig(0, out Twig<double> twig);
      _ = access.GetItem(1, out int width);
      _ = access.GetItem(2, out string pattern);

      access.RectifyNonNegative(ref width, "width");

      // A zero radius passes the input through unchanged; the pattern is not even checked.
      if (width == 0) {
        access.SetTwig(0, twig);
        return;
      }

      double[] array = twig.ToNullAwareArray();

      // Letters are applied left to right and case does not matter, so "lu" runs an L pass and
      // then a U pass.
      foreach (char c in pattern) {

        switch (c) {
          case 'L':
          case 'l': {
            // Results go into a new array, so every element in a pass is computed from the
            // previous pass's values rather than from values already changed in this one.
            double[] temp = new double[array.Length];
            for (int i = 0; i < array.Length; i++)
              temp[i] = L(array, i, width);
            array = temp;
          }
          break;
          case 'U':
          case 'u': {
            double[] temp = new double[array.Length];
            for (int i = 0; i < array.Length; i++)
              temp[i] = U(array, i, width);
            array = temp;
          }
          break;
          default: {
            // An unknown character adds an error but does not stop the loop, so the valid letters
            // around it still run.
            access.AddError("Invalid pattern notation.", "Only 'L' and 'U' characters are allowed in the pattern.");
          }
          break;
        }
      }

      access.SetTwig(0, array, twig.ToMetaArray(ToArrayMethod.Always), twig.ToNullArray(ToArrayMethod.Always));
    }

    /// <summary>
    /// Returns the largest of the minima of every window of width + 1 entries that contains the
    /// index. For example, [1, 5, 1] with width 1 at index 1 has windows {1, 5} and {5, 1}, both
    /// with minimum 1, so the peak becomes 1.
    /// </summary>
    private static double L(double[] array, int index, int width) {

      // NaN entries stay NaN, and NaN neighbours are skipped below, so gaps are neither filled nor
      // spread.
      if (double.IsNaN(array[index]))
        return double.NaN;

      int min_index = 0;
      int max_index = array.Length - 1;

      double[] results = new double[width + 1];

      for (int i = 0; i <= width; i++) {

        double result = double.PositiveInfinity;

        for (int j = -width; j <= 0; j++) {
          // The window runs from index + i - width to index + i, so it always contains the index
          // itself; out-of-range positions are clipped to the ends, so edges reuse the first or
          // last value.
          int k = (index + i + j).Clip(min_index, max_index);
          double n = array[k];
          if (!double.IsNaN(n))
            result = Math.Min(result, n);
        }

        results[i] = result;
      }

      return results.Highest();
    }

    /// <summary>
    /// Mirrors L: takes the smallest of the window maxima, so [5, 1, 5] with width 1 gives 5 at
    /// index 1 and the pit is filled.
    /// </summary>
    private static double U(double[] array, int index, int width) {

      if (double.IsNaN(array[index]))
        return double.NaN;

      int min_index = 0;
      int max_index = array.Length - 1;

      double[] results = new double[width + 1];

      for (int i = 0; i <= width; i++) {

        double result = double.NegativeInfinity;

        for (int j = -width; j <= 0; j++) {
          // Each window holds the index itself, which is not NaN, so the negative-infinity seed is
          // always replaced.
          int k = (index + i + j).Clip(min_index, max_index);
          double n = array[k];
          if (!double.IsNaN(n))
            result = Math.Max(result, n);
        }

        results[i] = result;
      }

      return results.Lowest();
    }
  }
}
