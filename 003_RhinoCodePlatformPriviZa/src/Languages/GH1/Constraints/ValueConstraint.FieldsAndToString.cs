using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Runtime.Code.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints
{
  /// <summary>
  /// Abstract class representing a value constraint for parameters.
  /// </summary>
  /// <typeparam name="TParam">The type of the parameter.</typeparam>
  /// <typeparam name="TGoo">The type of the Grasshopper goo.</typeparam>
  /// <typeparam name="TValue">The type of value being constrained.</typeparam>
  public abstract class ValueConstraint<TParam, TGoo, TValue> :
    ParamConstraint
    where TParam : IGH_Param, new()
    where TGoo : IGH_Goo, new()
    where TValue : IEquatable<TValue>
  {
    /// <summary>
    /// Array of valid values for the constraint.
    /// </summary>
    protected TValue[] m_values;

    /// <summary>
    /// Custom constructor required for serialization.
    /// Do not use unless you really know what you are doing!
    /// </summary>
    protected ValueConstraint() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ValueConstraint{TParam, TGoo, TValue}"/> class.
    /// </summary>
    /// <param name="values">The collection of valid values.</param>
    protected ValueConstraint(IEnumerable<TValue> values)
    {
      // Copied into an array so later changes to the source sequence do not affect the constraint.
      m_values = values.ToArray();
    }

    /// <summary>
    /// Tries to create a parameter of the specified type.
    /// </summary>
    /// <param name="param">When the method returns, contains the created parameter.</param>
    /// <returns>True if the parameter is created successfully; otherwise, false.</returns>
    public override bool TryCreateParameter(out IGH_Param param)
    {
      param = new TParam();
      return true;
    }

    /// <summary>
    /// Tries to create a goo object for the given value.
    /// </summary>
    /// <param name="value">The value to create the goo object for.</param>
    /// <param name="goo">When the method returns, contains the created goo object.</param>
    /// <returns>True if the goo object is created successfully; otherwise, false.</returns>
    protected override bool TryCreateGoo(object value, out IGH_Goo goo)
    {
      goo = null;
      // Null counts as unset and is accepted with a null goo.
      if (value == null)
        return true;

      if (typeof(TGoo).IsAssignableFrom(value.GetType()) &&
        IsAnyOfValues((TValue)((IGH_Goo)value).ScriptVariable()))
      {
        // An accepted goo of the target type is returned without a copy.
        goo = (IGH_Goo) value;
        return true;
      }
      if (value is TValue valueValue && 
        IsAnyOfValues(valueValue))
      {
        // Needs a public TGoo constructor taking TValue, or this throws at run time.
        goo = (TGoo)Activator.CreateInstance(typeof(TGoo), valueValue);
        return true;
      }
      var valueGoo = new TGoo();
      // Fallback cast; the value must still match one of the allowed values.
      if (valueGoo.CastFrom(value) &&
        IsAnyOfValues(valueGoo))
      {
        goo = valueGoo;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Determines if the specified Grasshopper data goo is among the valid values.
    /// </summary>
    /// <param name="goo">The Grasshopper data goo to check.</param>
    /// <returns>True if the value is among the valid values; otherwise, false.</returns>
    protected bool IsAnyOfValues(TGoo goo)
    {
      // A script value of another type never matches an allowed value.
      if (goo.ScriptVariable() is TValue value)
      {
        return IsAnyOfValues(value);
      }
      return false;
    }

    /// <summary>
    /// Determines if the specified value is among the valid values.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>True if the value is among the valid values; otherwise, false.</returns>
    protected bool IsAnyOfValues(TValue value)
    {
      // An empty value list rejects every non-null value; duplicates make no difference.
      return m_values.Any(
        v => v.Equals(value));
    }

    /// <summary>
    /// Returns a string representation of the current value constraint.
    /// </summary>
    /// <returns>A string representing the valid values.</returns>
    public override string ToString()
    {
      var sb = new StringBuilder("Values: ");
      // A separator is added after every item except the last, so 1, 2 and 3 print as "Values: 1,
      // 2, 3".
      for (int i = 0; i < m_values.Length; i++)
      {
        var value = m_values[i];
        sb.Append(value.ToString());
        if (i < m_values.Length - 1)
        {
          sb.Append(", ");
        }
      }
      return sb.ToString();
    }
  }
}
