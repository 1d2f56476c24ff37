/*
 * Base for constraints that accept TValue values inside a range, creating TParam parameters and
 * TGoo wrappers. TryCreateGoo treats null as success with no goo. It then tries, in order, an
 * existing TGoo whose script value is in range, a raw TValue wrapped through TGoo's one-argument
 * constructor, and any value TGoo can cast from that lands in range.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

public abstract partial class RangeConstraint<TParam, TGoo, TValue> : ParamConstraint
    where TParam : IGH_Param, new()
    where TGoo : IGH_Goo, new()
    where TValue : IComparable<TValue>
{
  protected RangeConstraint() { }

  protected RangeConstraint(TValue min, TValue max)
  {
    m_min = min;
    m_max = max;
  }

  protected RangeConstraint(TValue start, TValue end, TValue min, TValue max)
  {
    m_start = start;
    m_end = end;
    m_min = min;
    m_max = max;
  }

  public override bool TryCreateParameter(out IGH_Param param)
  {
    param = new TParam();
    return true;
  }

  protected override bool TryCreateGoo(object? value, out IGH_Goo? goo)
  {
    goo = default;

    if (value is null)
      return true;

    // is this a value belonging to our goo
    if (typeof(TGoo).IsAssignableFrom(value.GetType()))
    {
      // The cast to TValue throws if this goo's script value is of another type.
      if (IsWithinRange((TValue)((IGH_Goo)value).ScriptVariable()))
      {
        goo = (IGH_Goo)value;
        return true;
      }
    }

    if (value is TValue t)
    {
      if (IsWithinRange(t))
      {
        // Needs TGoo to have a public constructor taking TValue; Activator throws otherwise.
        goo = (TGoo)Activator.CreateInstance(typeof(TGoo), t)!;
        return true;
      }
    }

    var typedGoo = new TGoo();
    if (typedGoo.CastFrom(value))
      if (IsWithinRange(typedGoo))
      {
        goo = typedGoo;
        return true;
      }

    return false;
  }

  protected bool IsWithinRange(TGoo goo)
  {
    // A goo whose script value is not a TValue counts as out of range.
    if (goo.ScriptVariable() is TValue value)
      return IsWithinRange(value);

    return false;
  }
}
