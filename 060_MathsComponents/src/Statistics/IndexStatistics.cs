/*
 * Reports the input positions of the smallest number, the largest, the one closest to the mean,
 * and the median in a twig. Process gathers every non-null, non-NaN value, paired with its
 * position, into NumberIndex values. It sorts them by value unless they are already in order, then
 * reads the minimum, maximum and lower median straight off the sorted list. The mean is computed
 * only when no infinity is present. Otherwise the infinite end of the sorted list stands in for
 * it, or -1 is written when both infinities appear. Each index is output paired with the metadata
 * stored at that position in the input.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;

namespace MathsComponents.Statistics {

  [IoId("00000000-3f25-4f63-85c9-8b7de22c4ea5")]
  [Author("ObleDor")]
  public sealed class IndexStatistics : Component {

    public IndexStatistics() : base(new Grasshopper2.UI.Nomen("Index Statistics", "Get the indices of numbers within a list that have statistical significance.", "Maths", "Statistics", 2, Grasshopper2.UI.Rank.Important)) { }

    public IndexStatistics(global::GrasshopperIO.IReader reader) : base(reader) { }

    protected sealed override void AddInputs(Grasshopper2.Components.InputAdder inputs) {
      // With these defaults the outputs are: minimum index 1 and maximum index 0. The mean is 19.5
      // / 8 = 2.4375, whose closest value is 2 at index 7. The median is at sorted position 3,
      // which is value 1.3 at index 4.
      inputs.AddNumber("Numbers", "Nm", "Collection of numbers.", Grasshopper2.Parameters.Access.Twig, Grasshopper2.Parameters.Requirement.MayBeMissing).Set(new double[] { 10, 1, 1.1, 1.2, 1.3, 1.4, 1.5, 2 });
    }

    protected sealed override void AddOutputs(Grasshopper2.Components.OutputAdder outputs) {
      outputs.AddInteger("Minimum", "Mn", "Index of the smallest number in the list.", Grasshopper2.Parameters.Access.Item);
      outputs.AddInteger("Maximum", "Mx", "Index of the largest number in the list.", Grasshopper2.Parameters.Access.Item);
      outputs.AddInteger("Mean", "Me", "Index of the number closest to the mean.", Grasshopper2.Parameters.Access.Item);
      outputs.AddInteger("Median", "Md", "Index of the median.", Grasshopper2.Parameters.Access.Item);
    }

    protected sealed override void Process(IDataAccess access) {

      _ = access.GetTwig(0, out Twig<double> numbers);

      List<NumberIndex> sorted = new List<NumberIndex>(numbers.ItemCount);
      bool positive_infinity = false;
      bool negative_infinity = false;

      // Seeding with negative infinity means the first value can never clear the flag. The flag
      // stays true only while values never decrease, which lets the sort be skipped.
      double last = double.NegativeInfinity;
      bool ascending = true;

      for (int i = 0; i < numbers.LeafCount; i++) {
        if (!numbers.NullAt(i)) {
          double number = numbers.ItemAt(i);
          if (!double.IsNaN(number)) {

            sorted.Add(new NumberIndex(i, number));
            // Equal neighbours do not clear the flag. This is consistent with CompareTo, because
            // equal values met in input order already have rising indices, which is the order the
            // tie-break produces.
            if (number < last)
              ascending = false;
            if (double.IsPositiveInfinity(number))
              positive_infinity = true;
            if (double.IsNegativeInfinity(number))
              negative_infinity = true;
            last = number;
          }
        }
      }

      // At least one proper number required.
      if (sorted.Count == 0) {
        // Returning here leaves all four outputs unset.
        access.AddError("Insufficient Numbers", "At least one valid number is required.");
        return;
      }

      // Sorting.
      if (!ascending)
        sorted.Sort();

      // Extremes.
      int last_index = sorted.Count - 1;

      // sorted[0] is the smallest value, and among equal smallest values it is the one with the
      // lowest input index.
      access.SetPear(0, Garden.Pear(sorted[0].I, numbers.MetaAt(sorted[0].I)));
      access.SetPear(1, Garden.Pear(sorted[last_index].I, numbers.MetaAt(sorted[last_index].I)));


      // Central tendency.
      if (positive_infinity && negative_infinity) {

        // Mean not valid with both +infinity and -infinity in collection.
        access.AddWarning("Undefined Mean", "Collections with both negative and positive infinities do not have means.");
        // The -1 is written with SetItem, so unlike the other outputs it carries no metadata.
        access.SetItem(2, -1);

      } else if (negative_infinity) {

        // There is a -infinity, but no +infinity in collection.
        access.SetPear(2, Garden.Pear(sorted[0].I, numbers.MetaAt(sorted[0].I)));

      } else if (positive_infinity) {

        // There is a +infinity, but no -infinity in collection.
        access.SetPear(2, Garden.Pear(sorted[last_index].I, numbers.MetaAt(sorted[last_index].I)));

      } else {
        // Regular number. Mean is guaranteed to be proper.

        double mean = 0.0;
        // Each value is scaled by 1/n before it is added, so the running total stays within the
        // largest magnitude present and finite values near double.MaxValue do not overflow the
        // sum.
        double weight = 1.0 / sorted.Count;

        for (int i = 0; i < sorted.Count; i++)
          mean += weight * sorted[i].N;

        double closest_difference = Math.Abs(mean - sorted[0].N);
        int closest_index = sorted[0].I;

        for (int i = 1; i < sorted.Count; i++) {

          double difference = Math.Abs(mean - sorted[i].N);

          // Equal distances go to the lower input index. For example, with input [3, 1] the mean
          // is 2: index 1 is found first with distance 1, then index 0 ties at distance 1 and wins
          // because 0 < 1.
          if (difference < closest_difference || (difference == closest_difference && sorted[i].I < closest_index)) {
            closest_difference = difference;
            closest_index = sorted[i].I;
          }
        }

        access.SetPear(2, Garden.Pear(closest_index, numbers.MetaAt(closest_index)));
      }

      // Middles.
      int median = (sorted.Count - 1) / 2;
      // (n - 1) / 2 takes the lower of the two middle values when the count is even; for n = 8 it
      // picks sorted position 3.
      access.SetPear(3, Garden.Pear(sorted[median].I, numbers.MetaAt(sorted[median].I)));
    }

    /// <summary>
    /// Pairs an input position with its value, so that after sorting the outputs can still point
    /// back to input positions and their metadata.
    /// </summary>
    private readonly struct NumberIndex : IComparable<NumberIndex> {
      public readonly int I;
      public readonly double N;
      public NumberIndex(int index, double number) {
        I = index;
        N = number;
      }
      public int CompareTo(NumberIndex other) {
        if (N.Equals(other.N))
          return I.CompareTo(other.I); // If two numbers are equal, use index to make a deterministic sort.
        return N.CompareTo(other.N);
      }
    }
  }
}
