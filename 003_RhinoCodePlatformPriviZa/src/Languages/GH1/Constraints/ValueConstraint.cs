/*
 * Base for constraints that accept only TValue values from a fixed list, creating TParam
 * parameters and TGoo wrappers. TryCreateGoo treats null as success with no goo. It then tries, in
 * order, an existing TGoo, a raw TValue wrapped through TGoo's one-argument constructor, and any
 * value TGoo can cast from, keeping the first whose value is in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

public abstract partial class ValueConstraint<TParam, TGoo, TValue> : ParamConstraint
    where TParam : IGH_Param, new()
    where TGoo : IGH_Goo, new()
    where TValue : IEquatable<TValue>
{
  protected ValueConstraint() { }

  protected ValueConstraint(IEnumerable<TValue> values)
  {
    // ToArray copies the sequence, so later changes to the source do not affect the constraint.
    m_values = values.ToArray();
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
      if (IsAnyOfValues((TValue)((IGH_Goo)value).ScriptVariable()))
      {
        goo = (IGH_Goo)value;
        return true;
      }
    }

    if (value is TValue t)
    {
      if (IsAnyOfValues(t))
      {
        // Needs TGoo to have a public constructor taking TValue; Activator throws otherwise.
        goo = (TGoo)Activator.CreateInstance(typeof(TGoo), t)!;
        return true;
      }
    }

    var typedGoo = new TGoo();
    if (typedGoo.CastFrom(value))
      if (IsAnyOfValues(typedGoo))
      {
        goo = typedGoo;
        return true;
      }

    return false;
  }

  protected bool IsAnyOfValues(TGoo goo)
  {
    // A goo whose script value is not a TValue is rejected.
    if (goo.ScriptVariable() is TValue value)
      return IsAnyOfValues(value);

    return false;
  }

  protected bool IsAnyOfValues(TValue? value)
  {
    // Linear scan with Equals: for values {1, 2, 3}, 2 passes and 4 fails. An empty list accepts
    // nothing.
    return m_values.Any(v => value.Equals(v));
  }
}
