/*
 * Floating hint for value objects pointing to the interpreter switches in the menu. It adds no
 * logic.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class ValueInterpeterHint : Hint<ValueObject> {

  public ValueInterpeterHint()
   : base("Disable any unwanted value¶interpreters via the menu.",
          Kind.Floating) { }
}
