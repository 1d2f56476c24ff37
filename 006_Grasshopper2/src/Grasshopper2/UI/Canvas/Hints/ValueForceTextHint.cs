/*
 * Floating hint for value objects explaining that double quotes force text. It adds no logic.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class ValueForceTextHint : Hint<ValueObject> {

  public ValueForceTextHint()
   : base("Surround a value with¶double quotes to force¶text interpretation.",
          Kind.Floating) { }
}
