/*
 * Splits a number sequence into runs of finite values for drawing in a graph. Infinities and
 * flagged nulls become NaN, each NaN ends the current run, and every non-empty run becomes a
 * QuickGraphElement that knows the index it starts at. While scanning, the constructor tracks the
 * smallest and largest finite value over all runs. Draw hands each element the same context, pen
 * and mapping.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Parameters.Special
{
  internal sealed class QuickGraphSequence
  {
    public QuickGraphSequence(Color colour, double[] values, bool[] nulls= null)
    {
      // An empty or missing value array is rejected outright, so every sequence has a MaximumIndex
      // of at least zero.
      if (values.IsNullOrEmpty())
        throw new ArgumentException("Values array may not be empty.");

      NullsToNaNs(values, nulls);

      MinimumValue= Double.PositiveInfinity;
      MaximumValue= Double.NegativeInfinity;
      // This is the last input position, gaps included: five values give 4 even when the fifth is
      // NaN.
      MaximumIndex= values.Length - 1;

      Colour= colour;

      var elements      = new List<QuickGraphElement>();
      var elementValues = new List<double>(values.Length);
      int elementIndex  = 0;

      // Example: {1, NaN, 2, 3} gives one element starting at 0 holding {1} and one starting at 2
      // holding {2, 3}.
      for (int i= 0; i < values.Length; i++)
      {
        if (Double.IsNaN(values[i]))
        {
          CloseElement(ref elements, ref elementValues, ref elementIndex);
          continue;
        }

        if (elementIndex < 0)
          elementIndex= i;

        double value= values[i];

        elementValues.Add(value);
        MinimumValue = Math.Min(MinimumValue, value);
        MaximumValue = Math.Max(MaximumValue, value);
      }

      CloseElement(ref elements, ref elementValues, ref elementIndex);

      // If every value was a gap, the bounds are still +∞ and −∞, so both become NaN to mark a
      // sequence with no range.
      if (MinimumValue > MaximumValue)
      {
        MinimumValue= Double.NaN;
        MaximumValue= Double.NaN;
      }

      _elements= elements.ToArray();
    }

    /// <summary>
    /// Rewrites the caller's array in place, so infinities and nulls turn into NaN gaps in the
    /// array that was passed in too.
    /// </summary>
    private static void NullsToNaNs(double[] values, bool[] nulls)
    {
      for (int i= 0; i < values.Length; i++)
      {
        if (Double.IsInfinity(values[i]))
          values[i]= Double.NaN;
      }

      if (nulls.IsNullOrEmpty())
        return;
      
      // The lengths are checked only when a non-empty null array is given; a null or empty one
      // leaves only the infinities as gaps.
      if (values.Length != nulls.Length)
        throw new ArgumentException("Value and null arrays must have the same length.");
      
      for (int i= 0; i < nulls.Length; i++)
      {
        if (nulls[i]) values[i]= Double.NaN;
      }
    }

    public double MinimumValue { get; }

    public double MaximumValue { get; }

    public int MaximumIndex { get; }

    public Color Colour { get; }
    
    public void Draw(Context context, Pen edge, QuickGraphMapping mapping)
    {
      foreach (QuickGraphElement element in _elements)
      {
        element.Draw(context, edge, mapping);
      }
    }

    /// <summary>
    /// Setting the index back to -1 lets the next finite value record its own position as the start
    /// of the next run.
    /// </summary>
    private static void CloseElement(ref List<QuickGraphElement> elements, ref List<double> elementValues, ref int elementIndex)
    {
      if (elementValues.Count > 0)
      {
        elements.Add(new QuickGraphElement(elementIndex, elementValues.ToArray()));
        elementValues.Clear();
      }

      elementIndex= -1;
    }
    
    private readonly QuickGraphElement[] _elements;
  }
}
