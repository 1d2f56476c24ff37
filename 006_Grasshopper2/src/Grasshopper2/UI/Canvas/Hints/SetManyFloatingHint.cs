/*
 * Floating hint about double-click input. It applies only to parameters with no inputs whose type
 * reimplements PickManyItems, and any reflection error counts as not applicable.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class SetManyFloatingHint : Hint<IParameter> {

  public SetManyFloatingHint()
   : base("Double click this¶parameter to set¶multiple values.", Kind.Floating) { }

  public override bool Applies(IParameter obj) {

    if (!base.Applies(obj)) return false;

    if (obj.Inputs.Count > 0) return false;

    try { 
      return obj.GetType().IsReimplemented("PickManyItems");
    } catch {
      return false;
    }
  }
}
