/*
 * Marks a property with a numeric range, swapping bounds given in reverse, which PropertyAccessor
 * attaches to its TypeProperty.
 */
using System;
using Grasshopper.UI;

namespace Grasshopper.Types
{
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class PropertyNumericRangeAttribute : Attribute
  {
    public PropertyNumericRangeAttribute(double lower, double upper, int decimals)
    {
      Maths.Sort(ref lower, ref upper);
      this.Range = new UiNumber(decimals, (decimal)lower, (decimal)lower, (decimal)upper);
    }

    public UiNumber Range { get; }
  }
}
