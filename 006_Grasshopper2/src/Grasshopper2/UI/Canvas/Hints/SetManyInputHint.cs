/*
 * Input-kind hint with almost the same text. It applies to parameters with no inputs whose type
 * reimplements PickManyItems relative to AbstractParameter, and exceptions mean no hint.
 */
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using System;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class SetManyInputHint : Hint<IParameter> {

  public SetManyInputHint()
   : base("Double click this¶parameter to set¶multiple values", Kind.Input) { }

  public override bool Applies(IParameter obj) {

    if (!base.Applies(obj)) return false;

    if (obj.Inputs.Count > 0) return false;

    try {
      return obj.GetType().IsReimplemented(typeof(AbstractParameter), "PickManyItems");
    } catch {
      return false;
    }
  }
}
