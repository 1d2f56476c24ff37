/*
 * Reports the smallest ascending interval that spans a collection of numbers. It accepts a single
 * item, a twig or a whole tree, depending on how the input is currently accessed.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MathsComponents.Intervals
{
  [IoId("00000000-C83F-4BE9-86AF-3C5E0BB47CA5")]
  [Author("ObleDor")]
  public sealed class NumericBounds : Component
  {
    public NumericBounds() : base(new Nomen("Numeric Bounds",
      "Find the bounds for a collection of numbers.",
      "Vector", "Interval", 0, Rank.Normal))
    { }

    public NumericBounds(IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // AccessVariability lets the access mode change, so Process reads the current mode rather
      // than assuming twig access.
      inputs.AddNumber("Numbers", "Nm", "Collection of numbers.", Access.Twig)
        .AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Bounds", "Bn", "Numeric bounds.");
    }

    protected override void Process(IDataAccess access)
    {
      switch (access.AccessIn(0))
      {
        case Access.Item:
          {
            // A single number gives the zero-length interval [n, n].
            if (access.GetItem(0, out double number))
              access.SetItem(0, new Interval(number, number));
            break;
          }
        case Access.Twig:
          {
            if (access.GetTwig(0, out Twig<double> numbers))
            {
              // The seeds are the extreme doubles, so the first real number replaces both.
              var min = double.MaxValue;
              var max = double.MinValue;
              var count = 0;
              // Null items are skipped, so 3, null, -2, 7 gives the bounds [-2, 7].
              foreach (var number in numbers.NonNullItems)
              {
                count++;
                min = Math.Min(min, number);
                max = Math.Max(max, number);
              }
              // An empty or all-null list would otherwise output [MaxValue, MinValue]; instead
              // nothing is set.
              if (count > 0)
                access.SetItem(0, new Interval(min, max));
            }
            break;
          }
        case Access.Tree:
          {
            if (access.GetTree(0, out Tree<double> numbers))
            {
              var min = double.MaxValue;
              var max = double.MinValue;
              var count = 0;
              // Same scan as the twig case, run over the tree's non-null items.
              foreach (var number in numbers.NonNullItems)
              {
                count++;
                min = Math.Min(min, number);
                max = Math.Max(max, number);
              }
              if (count > 0)
                access.SetItem(0, new Interval(min, max));
            }
            break;
          }
        default:
          // Any other access mode stops processing with an exception.
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
