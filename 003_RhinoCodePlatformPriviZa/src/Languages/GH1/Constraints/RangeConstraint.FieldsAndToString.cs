using Rhino.Runtime.Code.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Text;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints
{
  /// <summary>
  /// Abstract class representing a range constraint for parameters.
  /// </summary>
  /// <typeparam name="TParam">The type of the parameter.</typeparam>
  /// <typeparam name="TGoo">The type of the Grasshopper data.</typeparam>
  /// <typeparam name="TValue">The type of the value being constrained.</typeparam>
  public abstract class RangeConstraint<TParam, TGoo, TValue> :
    ParamConstraint
    where TParam : IGH_Param, new()
    where TGoo : IGH_Goo, new()
    where TValue : IComparable<TValue>
  {
    /// <summary>
    /// Start and end are the active limits checked by IsWithinRange, both inclusive.
    /// </summary>
    protected TValue m_start;
    protected TValue m_end;

    /// <summary>
    /// Min and max are the widest possible limits, used only to print "Any" when the range is
    /// unrestricted.
    /// </summary>
    protected TValue m_min;
    protected TValue m_max;

    /// <summary>
    /// Custom constructor required for serialization.
    /// Do not use unless you really know what you are doing!
    /// </summary>
    protected RangeConstraint() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="RangeConstraint{TParam, TGoo, TValue}"/> class.
    /// </summary>
    /// <param name="min">The minimum value of the range.</param>
    /// <param name="max">The maximum value of the range.</param>
    protected RangeConstraint(
      TValue min,
      TValue max)
    {
      m_min = min;
      m_max = max;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RangeConstraint{TParam, TGoo, TValue}"/> class.
    /// </summary>
    /// <param name="start">The starting value of the range.</param>
    /// <param name="end">The ending value of the range.</param>
    /// <param name="min">The minimum value of the range.</param>
    /// <param name="max">The maximum value of the range.</param>
    protected RangeConstraint(
      TValue start,
      TValue end,
      TValue min,
      TValue max)
    {
      m_start = start;
      m_end = end;
      m_min = min;
      m_max = max;
    }


    /// <summary>
    /// Creation never fails; the parameter type only needs a public parameterless constructor.
    /// </summary>
    public override bool TryCreateParameter(out IGH_Param param)
    {
      param = new TParam();
      return true;
    }

    protected override bool TryCreateGoo(object value, out IGH_Goo goo)
    {
      goo = null;
      // A null value counts as unset and is accepted with a null goo.
      if (value == null)
        return true;

      // If the value is a goo of the target type, the value is within range, and it's valid parameters
      if (typeof(TGoo).IsAssignableFrom(value.GetType()) &&
        IsWithinRange((TValue)((IGH_Goo)value).ScriptVariable()))
      {
        // A goo already of the target type is reused as it is, not copied.
        goo = (IGH_Goo) value;
        return true;
      }
      // If the value is of the target type, and it's within range, use it as is
      if (value is TValue valueValue && 
        IsWithinRange(valueValue))
      {
        // Requires TGoo to have a public constructor taking a TValue, otherwise this throws at run
        // time.
        goo = (TGoo)Activator.CreateInstance(typeof(TGoo), valueValue);
        return true;
      }

      // Otherwise try cast the value as the target goo type and check if it's within range.
      var valueGoo = new TGoo();
      // Last resort: a goo that cannot cast or that lands out of range is rejected.
      if (valueGoo.CastFrom(value) &&
        IsWithinRange(valueGoo))
      {
        goo = valueGoo;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Determines if the specified Grasshopper data goo is within the defined range.
    /// </summary>
    /// <param name="goo">The Grasshopper data goo to evaluate.</param>
    /// <returns>True if the value is within the range; otherwise, false.</returns>
    protected bool IsWithinRange(TGoo goo)
    {
      // A script value of another type never counts as in range.
      if (goo.ScriptVariable() is TValue value)
      {
        return IsWithinRange(value);
      }
      return false;
    }

    /// <summary>
    /// Determines if the specified value is within the defined range.
    /// </summary>
    /// <param name="value">The value to evaluate.</param>
    /// <returns>True if the value is within the range; otherwise, false.</returns>
    protected bool IsWithinRange(TValue value)
    {
      // Both ends are inclusive, so with start 1 and end 5 the values 1 and 5 pass and 6 fails.
      return value.CompareTo(m_start) >= 0 &&
        value.CompareTo(m_end) <= 0;
    }

    /// <summary>
    /// Returns a string representation of the current range constraint.
    /// </summary>
    /// <returns>A string representing the range.</returns>
    public override string ToString()
    {
      var sb = new StringBuilder("Range: ");
      // Prints "Range: Any" only when both ends equal the type limits, for example int.MinValue to
      // int.MaxValue.
      if (m_start.Equals(m_min) && m_end.Equals(m_max))
      {
        sb.Append("Any");
      }
      else
      {
        sb.Append(m_start.ToString());
        sb.Append(" To ");
        sb.Append(m_end.ToString());
      }
      return sb.ToString();
    }
  }
}
