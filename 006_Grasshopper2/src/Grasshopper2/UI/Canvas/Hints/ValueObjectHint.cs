/*
 * Floating hint for value objects listing the kinds of text they can interpret. It adds no logic.
 */
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace Grasshopper2.UI.Canvas.Hints;

internal sealed class ValueObjectHint : Hint<ValueObject> {

  public ValueObjectHint()
   : base("Enter any text which looks¶like a number, point, colour,¶boolean, interval, function, etc.",
          Kind.Floating) { }
}
